/*
 * Contract for one rule that decides whether a character may use an interactable.
 */
using PolymindGames;

namespace Dalmelix.Interactables
{
    public interface IInteractableFilter
    {
        bool IsValid(IInteractable interactable, ICharacter character);
    }
}
