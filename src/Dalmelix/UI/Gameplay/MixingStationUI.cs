/*
 * Shows the held fluid container next to a mixing station's container while the station raises its
 * static OnShowMixingStationInfo event. OnFluidsMixing opens or closes the panel and keeps the
 * station in m_Station. While open, a coroutine watches both fluid amounts and rebuilds the two
 * container views only when either amount changes.
 */
using Dalmelix.Interactables;
using Dalmelix.Player;
using Dalmelix.Stations;
using Dalmelix.UI.Interaction;
using PolymindGames;
using PolymindGames.UISystem;
using System.Collections;
using UnityEngine;

namespace Dalmelix.UI.Gameplay
{
    public class MixingStationUI : PlayerUIBehaviour
    {
        [SerializeField] private PanelUI m_Panel;
        [SerializeField] private FluidContainerUI m_PouringInContainer;
        [SerializeField] private FluidContainerUI m_PourableContainer;
        [SerializeField] InteractionsInfoDisplayUI m_InteractionsDisplay;

        IHoldingModule m_HoldingModule;
        Coroutine m_UpdateDataCoroutine;

        float m_LastUpdate;

        FluidsMixingStation m_Station;

        #region Initialization
        protected override void OnAttachment()
        {
            m_HoldingModule = Player.GetModule<IHoldingModule>();
            FluidsMixingStation.OnShowMixingStationInfo += OnFluidsMixing;
        }


        /// <summary>
        /// Detachment only removes the event handler. The panel and the coroutine are left as they
        /// are.
        /// </summary>
        protected override void OnDetachment()
        {
            FluidsMixingStation.OnShowMixingStationInfo -= OnFluidsMixing;
        }

        #endregion


        bool m_IsVisible;

        private void OnFluidsMixing(FluidsMixingStation fluidsStation, bool show)
        {
            // Duplicate events for the same visibility and the same station are ignored.
            if (show == m_IsVisible && m_Station == fluidsStation)
                return;

            if (!show && m_IsVisible)
            {
                m_Panel.Show(false);
                m_Station = null;
                m_IsVisible = false;
                this.TryStopCoroutine(ref m_UpdateDataCoroutine);
            }
            else if(show && !m_IsVisible)
            {
                m_Station = fluidsStation;

                m_IsVisible = true;

                var holded = m_HoldingModule.Holding;

                m_PourableContainer.Setup(holded as FluidContainerTool);
                m_PouringInContainer.Setup(m_Station.FluidContainer);

                m_LastUpdate = Time.time;

                if (m_UpdateDataCoroutine == null)
                {
                    m_Panel.Show(true);
                    m_UpdateDataCoroutine = StartCoroutine(UpdateDataEnumerator());
                }

                // The hint rows come from the station's own interactions rather than from a
                // hoverable.
                m_InteractionsDisplay.Show(fluidsStation.GetInteractions());
            }


        }

        IEnumerator UpdateDataEnumerator()
        {
            // The first comparison happens one frame after the panel opens.
            yield return null;

            // Both amounts start at -1, so the first comparison differs from any non-negative
            // amount and forces a refresh.
            float stationAmount = -1;
            float holdingAmount = -1 ;


            while (true)
            {
                if (m_HoldingModule.IsHolding)
                {
                    var holding = m_HoldingModule.Holding as FluidContainerTool;
                    
                    // This uses Unity's object truth test, which is false when the cast gave null
                    // or the tool was destroyed.
                    if(holding)
                    {
                        // Example: the stored amounts are station 2.0 and held 0.5. Pouring drops
                        // the held amount to 0.4, the comparison fails, and both views are rebuilt
                        // and both amounts stored again.
                        if(!Mathf.Approximately(stationAmount, m_Station.FluidContainer.Container.Amount) ||
                            !Mathf.Approximately(holdingAmount, holding.Container.Amount))
                        {
                            m_PourableContainer.Setup(holding);
                            m_PouringInContainer.Setup(m_Station.FluidContainer);

                            stationAmount = m_Station.FluidContainer.Container.Amount;
                            holdingAmount = holding.Container.Amount;
                        }
                    }
                }

                
                yield return null;
            }
        }



    }
}
