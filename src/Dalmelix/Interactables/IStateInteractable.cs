/*
 * Two-state interactable: read IsActive, change it with SetState, and observe StateChanged.
 */
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IStateInteractable
    {
        bool IsActive { get; }
        event UnityAction<bool> StateChanged;
        void SetState(bool isActive);
    }
}
