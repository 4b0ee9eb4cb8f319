/*
 * Declares an action run on a target; the in modifier makes the interface contravariant in TType.
 */
namespace MELRALIX.Utilities.Actions
{
    public interface ITargetAction<in TType>
    {
        void Execute(TType target);
    }
}
