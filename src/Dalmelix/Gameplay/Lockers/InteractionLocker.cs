/*
 * Locker that sets InteractionEnabled on every listed interactable to the given state, or to its
 * opposite when inverse is set.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.Lockers
{
    [AddComponentMenu("Lockers/Interaction Locker")]
    public class InteractionLocker : IStateLocker
    {
        [SerializeField] private PolymindGames.Interactable[] _interactables;
        [SerializeField] private bool _inverse = default;
        
        public override void Set(bool state)
        {
            foreach (Interactable interactable in _interactables)
            {
                // Example: with inverse off, Set(true) enables interaction.
                interactable.InteractionEnabled = _inverse ? !state : state;
            }
        }
        
    }
}
