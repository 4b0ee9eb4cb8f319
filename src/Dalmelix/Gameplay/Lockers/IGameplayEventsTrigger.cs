/*
 * Declares one parameterless Trigger call; each implementer decides what that call sets off.
 */
namespace Dalmelix.Gameplay.Lockers
{
    public interface IGameplayEventsTrigger
    {
        void Trigger();
    }
}
