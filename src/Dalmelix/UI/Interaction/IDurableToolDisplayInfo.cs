/*
 * Values for display: current durability and its maximum, both floats.
 */
namespace Dalmelix.UI.Interaction
{
    public interface IDurableToolDisplayInfo
    {
        float Durability { get; }
        float MaximalDurability { get; }
    }
}
