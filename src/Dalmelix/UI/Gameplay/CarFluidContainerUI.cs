/*
 * Shows a panel comparing the held fluid container with a car's fluid container while a
 * FluidContainerTool reports that container info should be visible. OnAttachment subscribes to the
 * tool's static OnShowContainerInfo event. OnShowContainerInfo opens or closes the panel and
 * records the car container. While open, a coroutine re-runs Setup on both container views every
 * frame, and the car container's hover-state event refreshes the interaction hints. Every hide
 * path resets m_IsVisible, m_CarContainer, the hover subscription and the coroutine together, so
 * these four stay in step.
 */
using Dalmelix.Interactables;
using Dalmelix.Player;
using Dalmelix.Stations;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.UISystem;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Dalmelix.UI.Gameplay
{
    public class CarFluidContainerUI : PlayerUIBehaviour
    {
        [SerializeField] private PanelUI m_Panel;
        [SerializeField] private FluidContainerUI m_PouringInContainer;
        [SerializeField] private FluidContainerUI m_PourableContainer;
        [SerializeField] InteractionsInfoDisplayUI m_InteractionsDisplay;

        /// <summary>
        /// The car container on display. It is non-null only while the panel is visible, and its
        /// HoverableStateChanged event is subscribed for exactly that span.
        /// </summary>
        CarFluidContainer m_CarContainer;
        Coroutine m_UpdateDataCoroutine;

        IHoldingModule m_HoldingModule;

        bool m_IsVisible;
        private float m_LastUpdate;

        protected override void OnAttachment()
        {
            m_HoldingModule = Player.GetModule<IHoldingModule>();
            FluidContainerTool.OnShowContainerInfo += OnShowContainerInfo;
        }

        protected override void OnDetachment()
        {
            // Detaching while shown closes the panel and unhooks the container event, so the
            // container no longer calls into this detached UI.
            if (m_IsVisible)
            {
                m_Panel.Show(false);
                if (m_CarContainer != null)
                    m_CarContainer.HoverableStateChanged -= UpdateContainerInput;
                m_CarContainer = null;
                m_IsVisible = false;
            }
            this.TryStopCoroutine(ref m_UpdateDataCoroutine);

            base.OnDetachment();
            FluidContainerTool.OnShowContainerInfo -= OnShowContainerInfo;
        }

        private void OnShowContainerInfo(bool show, FluidContainerTool fluidContainerTool, IPourInContainer pourInContainer)
        {
            var carFluidContainer = pourInContainer as CarFluidContainer;

            // A show request for anything that is not a CarFluidContainer, including null, is
            // treated here as a hide request for this panel.
            if (show && carFluidContainer == null)
            {
                if (m_IsVisible)
                {
                    m_Panel.Show(false);
                    m_CarContainer.HoverableStateChanged -= UpdateContainerInput;
                    m_CarContainer = null;

                    m_IsVisible = false;
                    this.TryStopCoroutine(ref m_UpdateDataCoroutine);
                }
                return;
            }


            // Repeated events with the same visibility and the same container are dropped, which
            // keeps the hover handler from being subscribed twice.
            if (show == m_IsVisible && m_CarContainer == carFluidContainer)
                return;

            // A show event for a different car container while already visible matches neither
            // branch, so the panel keeps the first container until it is hidden.
            if (!show && m_IsVisible)
            {
                m_Panel.Show(false);
                m_CarContainer.HoverableStateChanged -= UpdateContainerInput;
                m_CarContainer = null;
                m_IsVisible = false;
                this.TryStopCoroutine(ref m_UpdateDataCoroutine);
            }
            else if (show && !m_IsVisible)
            {
                m_CarContainer = carFluidContainer;
                m_CarContainer.HoverableStateChanged += UpdateContainerInput;

                m_IsVisible = true;

                var holded = m_HoldingModule.Holding;

                // If the held object is not a FluidContainerTool, the cast passes null to Setup.
                m_PourableContainer.Setup(holded as FluidContainerTool);
                m_PouringInContainer.Setup(m_CarContainer);

                m_LastUpdate = Time.time;

                // The panel is shown only when no update coroutine is running. This relies on
                // every hide path having cleared the handle through TryStopCoroutine.
                if (m_UpdateDataCoroutine == null)
                {
                    m_Panel.Show(true);
                    m_UpdateDataCoroutine = StartCoroutine(UpdateDataEnumerator());
                }

                m_InteractionsDisplay.Show(carFluidContainer);
            }


        }

        /// <summary>
        /// Runs until it is stopped by a hide or a detach. The held-container view is only
        /// refreshed while something is held, and the car view only while a container is set.
        /// </summary>
        IEnumerator UpdateDataEnumerator()
        {
            while (true)
            {
                if (m_HoldingModule != null && m_HoldingModule.IsHolding)
                {
                    var holded = m_HoldingModule.Holding;

                    m_PourableContainer.Setup(holded as FluidContainerTool);
                }

                if (m_CarContainer != null)
                {
                    m_PouringInContainer.Setup(m_CarContainer);
                }

                yield return null;
            }

        }

        /// <summary>
        /// Handler for the car container's HoverableStateChanged event. It rebuilds the hint rows
        /// from the container's current interactions.
        /// </summary>
        void UpdateContainerInput()
        {
            m_InteractionsDisplay.Show(m_CarContainer);
        }
    }
}
