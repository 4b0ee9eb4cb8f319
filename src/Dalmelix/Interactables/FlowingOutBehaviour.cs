/*
 * Drains a fluid container while the toggle is open. Start subscribes to StateChanged and applies
 * the current state. Opening starts a coroutine that, each frame, removes m_FlowingSpeed times
 * deltaTime. When a container is connected, the removed fluid is scaled by a game multiplier and
 * added to it; otherwise it is dropped. Closing or disabling stops the coroutine and the
 * particles. Interaction is blocked while the car is possessed or no container is assigned.
 */
using System.Collections;
using Dalmelix.Fluids;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// A drain (plug, valve) on a fluid container: while open and not empty it flows out at a
    /// fixed speed into the connected FluidContainerTool, or onto the ground when none is held under it.
    /// </summary>
    public class FlowingOutBehaviour : ToggleInteractable, IFlowingOutBehaviour
    {
        [Header("Flowing")]
        [SerializeField] private Transform m_FlowingOutPoint;
        /// <summary>
        /// Units per second: 1 with a 0.02 s frame removes 0.02 each frame.
        /// </summary>
        [SerializeField] private float m_FlowingSpeed = 1f;
        [SerializeField] private ParticleSystem m_FlowingParticles;

        private Coroutine m_FlowingCoroutine;
        private bool m_IsCarPossessed;

        public IFluidContainer FluidContainer { get; set; }
        public bool IsFlowing { get; private set; }
        public bool HasConnectedContainer => ConnectedContainer != null;
        public FluidContainerTool ConnectedContainer { get; private set; }
        public Transform FlowingOutPoint => m_FlowingOutPoint != null ? m_FlowingOutPoint : transform;

        public override bool IsInteractionEnabled(PolymindGames.ICharacter character)
        {
            return !m_IsCarPossessed && FluidContainer != null && base.IsInteractionEnabled(character);
        }

        public void ConnectContainer(FluidContainerTool container)
        {
            ConnectedContainer = container;
        }

        public void MarkCarPossessed(bool isPossessed)
        {
            m_IsCarPossessed = isPossessed;
            // Interactability has changed, so hover listeners are asked to refresh.
            RequestHoverStateUpdate();
        }

        protected override void Start()
        {
            base.Start();
            StateChanged += OnStateChanged;
            // Applies the state present at start, so a toggle that is already open begins flowing
            // at once.
            OnStateChanged(IsActive);
        }

        private void OnDisable()
        {
            this.TryStopCoroutine(ref m_FlowingCoroutine);
            // The open state itself is kept; this class restarts the coroutine only from
            // OnStateChanged.
            SetFlowing(false);
        }

        private void OnStateChanged(bool isOpen)
        {
            // Stopping first keeps two coroutines from draining at the same time.
            this.TryStopCoroutine(ref m_FlowingCoroutine);

            // StartCoroutine needs an active, enabled component, so the flow is started only then.
            if (isOpen && isActiveAndEnabled)
                m_FlowingCoroutine = StartCoroutine(FlowingEnumerator());
            else
                SetFlowing(false);
        }

        private IEnumerator FlowingEnumerator()
        {
            while (true)
            {
                // Re-checked every frame, so the flow pauses when the container is empty and
                // resumes if it is refilled while open.
                bool canFlow = FluidContainer != null && !FluidContainer.IsEmpty;
                if (canFlow != IsFlowing)
                    SetFlowing(canFlow);

                if (IsFlowing)
                {
                    Fluid removed = FluidContainer.Remove(m_FlowingSpeed * Time.deltaTime);

                    if (ConnectedContainer != null)
                    {
                        // Only the fluid that reaches a connected container is scaled; the amount
                        // taken from the source is not.
                        removed.Multiply(Game.Instance.Database.Settings.Drugs.FluidsAmountMultiplier);
                        ConnectedContainer.Container.Add(removed);
                    }

                    // The amount changes every frame, so hover info is refreshed.
                    RequestHoverStateUpdate();
                }

                yield return null;
            }
        }

        private void SetFlowing(bool isFlowing)
        {
            IsFlowing = isFlowing;

            if (m_FlowingParticles == null)
                return;

            if (isFlowing) m_FlowingParticles.Play();
            else m_FlowingParticles.Stop();
        }
    }
}
