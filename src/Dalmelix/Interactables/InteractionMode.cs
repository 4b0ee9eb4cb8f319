/*
 * Picks continuous or discrete interaction; Continuous is 0, the default value.
 */
namespace Dalmelix.Interactables
{
    public enum InteractionMode
    {
        Continuous,
        Discrete
    }
}
