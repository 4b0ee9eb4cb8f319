/*
 * Contract for an NPC behaviour the player can interact with. It exposes a priority and a title,
 * lists its InteractionData entries, and receives hover, enabled-check and interact calls, each
 * with the acting character.
 */
using System.Collections.Generic;
using PolymindGames;

namespace Dalmelix.Gameplay.NPC
{
    public interface IInteractableNpcBehaviour
    {
        int Priority { get; }
        string Title { get; }
        
        IEnumerable<InteractionData> GetInteractions();
        void OnHoverStart(ICharacter character);
        void OnHoverEnd(ICharacter character);
        bool IsInteractionEnabled(ICharacter character);
        void OnInteract(ICharacter character);
    }
}
