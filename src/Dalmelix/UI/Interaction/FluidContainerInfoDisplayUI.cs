/*
 * Shows fluid details when the player hovers a fluid container tool, a car fluid container, a
 * flowing-out or pour-in point, or a fluid hose. The main panel describes the hovered object. The
 * additional panel is used for a second container: the one the player is holding when hovering a
 * car fluid container, or the connected container of a flowing-out source. After the panels are
 * filled, the hoverable is passed to the shared interactions display.
 */
using TMPro;
using UnityEngine;
using Dalmelix.Interactables;
using PolymindGames.UISystem;
using Dalmelix.Vehicles;
using PolymindGames;
using Dalmelix.Player;

namespace Dalmelix.UI.Interaction
{
    public class FluidContainerInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [field: SerializeField] public int Priority { get; private set; }

        [Space, SerializeField] private PanelUI m_MainPanel;
        [SerializeField] private FluidContainerUI m_MainContainer;

        [Space, SerializeField] private PanelUI m_AdditionalPanel;
        [SerializeField] private FluidContainerUI m_AdditionalContainer;

        [Space, SerializeField] private InteractionsInfoDisplayUI m_InteractonDisplay;

        /// <summary>
        /// Hides both panels, because ShowInfo opens only the main one and the additional one is
        /// toggled inside UpdateInfo.
        /// </summary>
        public void HideInfo()
        {
            m_MainPanel.Show(false);
            m_AdditionalPanel.Show(false);
        }

        public bool IsValid(IHoverable hoverable)
        {
            return hoverable is FluidContainerTool ||
                   hoverable is CarFluidContainer ||
                   hoverable is FlowingOutBehaviour ||
                   hoverable is PourInBehaviour ||
                   hoverable is FluidsHoseTool;
        }

        public void SetInteractionProgress(float interactProgress)
        {
        }

        public void ShowInfo(IHoverable hoverable)
        {
            m_MainPanel.Show(true);
        }

        public void UpdateInfo(IHoverable hoverable)
        {
            // Types are tested in this order, and the first match decides which panels are filled.
            if (hoverable is FluidContainerTool container)
            {
                m_MainContainer.Setup(container);
            }
            else if (hoverable is CarFluidContainer carContainer)
            {
                m_MainContainer.Setup(carContainer);

                // Only a held FluidContainerTool is shown as the second container; holding
                // anything else, or nothing, hides the additional panel.
                if (PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holding) && holding.IsHolding && holding.Holding is FluidContainerTool additionalContainer)
                {
                    m_AdditionalContainer.Setup(additionalContainer);
                    m_AdditionalPanel.Show(true);
                }
                else
                {
                    m_AdditionalPanel.Show(false);
                }
            }
            else if (hoverable is IFlowingOutBehaviour flowingOut)
            {
                // A hose is shown through the car fluid container in its slot, while a plain
                // flowing-out behaviour is shown directly.
                if (flowingOut is FlowingOutBehaviour behaviour)
                {
                    m_MainContainer.Setup(behaviour);
                }
                else if (flowingOut is FluidsHoseTool hose)
                {
                    m_MainContainer.Setup(hose.Slot as CarFluidContainer);
                }

                if (flowingOut.HasConnectedContainer)
                {
                    m_AdditionalContainer.Setup(flowingOut.ConnectedContainer);
                    m_AdditionalPanel.Show(true);
                }
                else
                {
                    m_AdditionalPanel.Show(false);
                }
            }
            else if (hoverable is PourInBehaviour pourInBehaviour)
            {
                m_MainContainer.Setup(pourInBehaviour);
            }

            m_InteractonDisplay.Show(hoverable);
        }
    }
}
