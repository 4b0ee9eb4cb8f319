/*
 * Locker that sets InteractionEnabled on every listed grabbable to the given state, or to its
 * opposite when inverse is set.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.Lockers
{
    [AddComponentMenu("Lockers/Grabbing Locker")]
    public class GrabbingLocker : IStateLocker
    {
        [SerializeField] private Grabbable[] _grabbables;
        [SerializeField] private bool _inverse = default;
        
        public override void Set(bool state)
        {
            foreach (Grabbable grabbable in _grabbables)
            {
                // Example: with inverse on, Set(false) enables grabbing.
                grabbable.InteractionEnabled = _inverse ? !state : state;
            }
        }
        
    }
}
