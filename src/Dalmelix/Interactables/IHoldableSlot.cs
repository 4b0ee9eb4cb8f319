/*
 * Component slot that is told about tool removal through OnToolRemoved.
 */
namespace Dalmelix.Interactables
{
    public interface IHoldableSlot : IBehaviour
    {
        void OnToolRemoved();
    }
}
