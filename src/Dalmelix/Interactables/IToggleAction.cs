/*
 * Toggle action given a parent GameObject through Initialize, then switched on or off, with
 * activation and deactivation callbacks.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IToggleAction
    {
        void Initialize(GameObject parent);
        void Set(bool enabled);
        void OnActivated();
        void OnDeactivated();
    }
}
