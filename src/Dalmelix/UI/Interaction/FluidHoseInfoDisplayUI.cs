/*
 * Routes the hover display of a fluid hose to one of two other displays: the tools display while
 * the hose is outside a slot, and the fluid container display once it sits in a slot.
 */
using MELRALIX;
using PolymindGames;
using PolymindGames.UISystem;
using UnityEngine;
using Dalmelix.Interactables;

namespace Dalmelix.UI.Interaction
{
    public class FluidHoseInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [field: SerializeField] public int Priority { get; private set; }

        [SerializeField] private ToolsInfoDisplayUI _toolsUI;
        [SerializeField] private FluidContainerInfoDisplayUI _fluidsUI;

        public bool IsValid(IHoverable hoverable)
        {
            return hoverable is FluidsHoseTool;
        }

        public void ShowInfo(IHoverable hoverable)
        {
            if (hoverable is FluidsHoseTool hose)
            {
                if (!hose.IsInSlot)
                    _toolsUI.ShowInfo(hoverable);
                else
                    _fluidsUI.ShowInfo(hoverable);
            }
        }

        public void UpdateInfo(IHoverable hoverable)
        {
            if (hoverable is FluidsHoseTool hose)
            {
                if (!hose.IsInSlot)
                    _toolsUI.UpdateInfo(hoverable);
                else
                    _fluidsUI.UpdateInfo(hoverable);
            }
        }

        public void SetInteractionProgress(float interactProgress)
        {
        }

        public void HideInfo()
        {
            // Both are hidden because the hose may have moved into or out of a slot after it was
            // shown, so either display could be open.
            _toolsUI.HideInfo();
            _fluidsUI.HideInfo();
        }
    }
}
