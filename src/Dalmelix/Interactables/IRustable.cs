/*
 * Component with a settable rusted flag, a RustChanged event carrying a bool, a rust-removal
 * transform, and hover callbacks for tools.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IRustable : IBehaviour
    {
        event UnityAction<bool> RustChanged;
        bool IsRusted { get; set; }
        Transform RustRemoveTransform { get; }
        void OnHoverEnter(WorkshopTool tool);
        void OnHoverExit(WorkshopTool tool);
    }
}
