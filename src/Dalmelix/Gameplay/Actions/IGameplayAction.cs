/*
 * Declares one parameterless Invoke call with no result, which every gameplay action type
 * implements.
 */
namespace Dalmelix.Gameplay.Actions
{
    public interface IGameplayAction
    {
        void Invoke();
    }
}
