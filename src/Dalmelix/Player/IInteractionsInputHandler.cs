/*
 * Character module where input handlers register per InteractionAction with a priority, and
 * unregister without one.
 */
using PolymindGames;

namespace Dalmelix.Player
{
    public interface IInteractionsInputHandler : ICharacterModule
    {
        void Register(InteractionAction action, int priority, IInputHandler handler);
        void Unregister(InteractionAction action, IInputHandler handler);
    }
}
