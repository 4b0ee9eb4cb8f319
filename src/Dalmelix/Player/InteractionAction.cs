/*
 * Input actions: primary, secondary and drop.
 */
namespace Dalmelix.Player
{
    public enum InteractionAction
    {
        Primary,
        Secondary,
        Drop
    }
}
