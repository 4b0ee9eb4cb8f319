/*
 * Drains fluid from a car fluid container while the hose sits in that container's slot, optionally
 * feeding it into a connected workshop container. Inserting into a CarFluidContainer slot picks
 * that container, switches the HoseView to the matching car model and tints the particles, then
 * starts a coroutine that runs every frame until the hose is removed. The coroutine flips
 * IsFlowing when the container's emptiness changes, raising FlowingStateChanged only on those
 * changes, and removes a time-scaled amount of fluid each frame. HoseView owns the visual variants
 * and keeps one of them shown at a time.
 */
using Dalmelix.Vehicles;
using Dalmelix.Player;
using MELRALIX;
using Dalmelix.Fluids;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using Sirenix.OdinInspector;

namespace Dalmelix.Interactables
{
    public class FluidsHoseTool : WorkshopTool, IFlowingOutBehaviour, IBehaviour
    {
        /// <summary>
        /// Raised with true when flow starts, and with false when it stops or the hose is removed.
        /// </summary>
        public event UnityAction<bool> FlowingStateChanged;

        /// <summary>
        /// Seconds waited after insertion before the first flow check.
        /// </summary>
        [SerializeField]
        private float m_FlowingDelay = 0.25f;
        [SerializeField]
        private HoseView m_View;

        [Header("Data")]
        [SerializeField]
        private float m_FlowingSpeed;

        private Coroutine m_FlowingCoroutine;
        private IFluidContainer m_FluidContainer;

        protected override void Awake()
        {
            base.Awake();
            m_View.SetDefault();
        }

        public bool IsFlowing { get; private set; }

        public Transform FlowingOutPoint
        {
            get
            {
                return m_View.GetActiveFlowingOutPoint();
            }
        }

        public bool HasConnectedContainer => ConnectedContainer != null;
        public FluidContainerTool ConnectedContainer { get; private set; }
        private DrugsConfiguration DrugsConfig => Game.Instance.Database.Settings.Drugs;

        public void ConnectContainer(FluidContainerTool container)
        {
            ConnectedContainer = container;
        }

        private IEnumerator FlowingEnumerator()
        {
            // The delay runs once per insertion, not between frames.
            yield return new WaitForSeconds(m_FlowingDelay);

            while (true)
            {
                // State changes only on transitions, so the particle and event calls fire once per
                // change rather than every frame.
                if (m_FluidContainer.IsEmpty && IsFlowing)
                {
                    IsFlowing = false;
                    m_View.SetFlowingParticles(false);
                    FlowingStateChanged?.Invoke(false);
                }
                else if (!m_FluidContainer.IsEmpty && !IsFlowing)
                {
                    IsFlowing = true;
                    m_View.SetFlowingParticles(true);
                    FlowingStateChanged?.Invoke(true);
                }

                if (IsFlowing)
                {
                    // The amount scales with frame time: a speed of 2 at 60 fps removes about
                    // 0.033 per frame, or 2 per second.
                    var removedFluid = m_FluidContainer.Remove(m_FlowingSpeed * Time.deltaTime);

                    // With no connected container, the removed fluid is simply discarded.
                    if (ConnectedContainer != null)
                    {
                        // The transferred amount is scaled by the game-wide multiplier, so with a
                        // multiplier of 2, draining 1 unit adds 2 units to the connected
                        // container.
                        removedFluid.Multiply(DrugsConfig.FluidsAmountMultiplier);
                        ConnectedContainer.Container.Add(removedFluid);
                    }

                    RequestHoverStateUpdate();
                }

                yield return null;
            }
        }

        protected override void OnInsertedInSlot(IHoldableSlot slot)
        {
            if (slot is CarFluidContainer container)
            {
                m_FluidContainer = container.Container;
                m_View.SetView(container.Car.Identifier, container.Identifier);
                m_View.SetFlowingParticlesColor(container.Container.Fluid.Color);
            }
            else
            {
                m_FluidContainer = null;
                m_View.SetView(null, null);
            }

            // Only a car slot sets the container; a non-car slot clears it, so nothing is drained
            // there.
            if (m_FluidContainer != null)
            {
                m_FlowingCoroutine = StartCoroutine(FlowingEnumerator());
            }
        }

        protected override void OnRemovedFromSlot(IHoldableSlot slot)
        {
            // Resets the flow state and stops the coroutine so a later insertion starts a fresh
            // one; listeners are told flow has stopped even if it was not flowing.
            IsFlowing = false;
            m_View.SetDefault();
            this.TryStopCoroutine(ref m_FlowingCoroutine);
            m_View.SetFlowingParticles(false);
            FlowingStateChanged?.Invoke(false);
        }
    }

    /// <summary>
    /// Picks and shows one visual variant of the hose: a default model when it is not inserted, or
    /// a car-specific model matched by car and fluid identifiers, with a generic car model as
    /// fallback. The chosen car variant supplies the flow particles and the outflow point.
    /// </summary>
    [Serializable]
    public class HoseView
    {
        [SerializeField]
        private GameObject _defaultView;
        [SerializeField, Space]
        private Instance _defaultCarView;
        [SerializeField]
        private List<Instance> _carViews = new();

        /// <summary>
        /// The last car variant chosen by SetView; SetDefault does not change it.
        /// </summary>
        private Instance _activeView;

        public Transform FlowingOutPoint => _activeView?.FlowingOutPoint;

        public void SetDefault()
        {
            ReturnAll();

            _defaultView.SetActive(true);
        }

        public void SetView(CarIdentifier car, CarFluidIdentifier fluid)
        {
            ReturnAll();

            // A variant matches only when both identifiers are equal; otherwise the generic car
            // view is used.
            _activeView = _carViews.Find(x => x.Car.Equals(car) && x.Fluid.Equals(fluid)) ?? _defaultCarView;
            _activeView.View.SetActive(true);
        }

        public void SetFlowingParticles(bool flow)
        {
            if (_activeView == null)
                return;

            // The true argument also plays or stops child particle systems.
            if (flow)
                _activeView.FlowingParticles.Play(true);
            else
                _activeView.FlowingParticles.Stop(true);
        }

        public void SetFlowingParticlesColor(Color color)
        {
            if (_activeView == null)
                return;

            var main = _activeView.FlowingParticles.main;
            var startColor = main.startColor;
            // Only the RGB channels of the fluid colour are taken, so the particles keep their
            // configured alpha; startColor is a struct copy, which is why it is assigned back to
            // the module.
            startColor.color = new Color(color.r, color.g, color.b, startColor.color.a);
            main.startColor = startColor;
        }

        public Transform GetActiveFlowingOutPoint()
        {
            return _activeView?.FlowingOutPoint;
        }

        #region Private Methods

        /// <summary>
        /// Hides every variant before another is shown, and stops the particles of the car-specific
        /// variants.
        /// </summary>
        private void ReturnAll()
        {
            _defaultView.SetActive(false);
            _defaultCarView.View.SetActive(false);

            foreach (var carView in _carViews)
            {
                carView.View.SetActive(false);
                carView.FlowingParticles.Stop();
            }
        }

        #endregion

        /// <summary>
        /// One car-specific hose model, with its own outflow point and particles.
        /// </summary>
        [Serializable]
        internal class Instance
        {
            public CarIdentifier Car;
            public CarFluidIdentifier Fluid;
            public GameObject View;
            public Transform FlowingOutPoint;
            public ParticleSystem FlowingParticles;
        }
    }
}
