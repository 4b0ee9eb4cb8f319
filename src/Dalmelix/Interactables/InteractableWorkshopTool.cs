/*
 * Lets a held tool work on world objects it is aimed at. While the tool is held, a coroutine
 * re-casts the view ray every frame and keeps the closest usable IToolInteractable in
 * m_Interactable, moving hover exit and enter calls when the target changes. Use forwards the
 * pressed button to that target and raises Used when the target accepts. Subclasses such as
 * ShovelTool read m_Interactable and _dropCooldown directly. Letting go of the tool stops the scan
 * and un-hovers the target.
 */
using System.Collections;
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Held tool that, while equipped, keeps the nearest usable IToolInteractable under the view
    /// ray hovered and uses it while the button is held (primary = Use, secondary = AltUse).
    /// </summary>
    public abstract class InteractableWorkshopTool : WorkshopTool, IUseInputHandler
    {
        [Header("Tool Interaction")]
        [SerializeField] private float m_HitDistance = 2f;
        [SerializeField] private LayerMask m_HitMask = ~0;
        [SerializeField] private QueryTriggerInteraction m_HitTriggers = QueryTriggerInteraction.Collide;
        [SerializeField] private float m_InteractionMultiplier = 1f;

        protected IToolInteractable m_Interactable;
        /// <summary>
        /// Each use consumes this cooldown, and CanBeDropped waits for it to be ready, so the tool
        /// cannot be dropped in the same moment it is used.
        /// </summary>
        protected Cooldown _dropCooldown = new Cooldown(0.1f);

        private Coroutine _scanCoroutine;

        public ActionBlockHandler UseBlocker { get; } = new ActionBlockHandler();
        public float InteractionMultiplier => m_InteractionMultiplier;

        public event UnityAction<IToolInteractable> Used;

        public virtual bool Use(UsePhase usePhase, UseAction useAction)
        {
            if (!IsEquipped || UseBlocker.IsBlocked)
                return false;

            if (m_Interactable == null)
                return false;

            // Any of these phases counts as using, so a held button calls the target's Use on
            // every frame it is reported.
            if (usePhase == UsePhase.Start || usePhase == UsePhase.Started || usePhase == UsePhase.Hold || usePhase == UsePhase.Performed)
            {
                // Primary becomes Use and Secondary becomes AltUse; any other action is passed on
                // unchanged.
                var action = useAction == UseAction.Secondary ? UseAction.AltUse : useAction == UseAction.Primary ? UseAction.Use : useAction;
                if (m_Interactable.Use(this, action))
                    Used?.Invoke(m_Interactable);

                _dropCooldown.Consume();
                // Returns true even when the target refused the use, so the input still counts as
                // handled.
                return true;
            }

            return false;
        }

        public override bool CanBeDropped() => _dropCooldown.IsReady && base.CanBeDropped();

        protected override void OnGrabbed(IHoldingModule holder)
        {
            base.OnGrabbed(holder);
            _scanCoroutine = StartCoroutine(ScanEnumerator());
        }

        protected override void OnGrabbedStopped()
        {
            base.OnGrabbedStopped();
            // The scan is stopped before the hover is cleared, so a later frame cannot hover a
            // target again after release.
            this.TryStopCoroutine(ref _scanCoroutine);

            if (m_Interactable != null)
                DisableHover();
            m_Interactable = null;
        }

        protected virtual void EnableHover()
        {
            m_Interactable?.OnHoverEnter(this);
        }

        protected virtual void DisableHover()
        {
            m_Interactable?.OnHoverExit(this);
        }

        private IToolInteractable FindTarget()
        {
            int hits = 0;
            var view = Character.ViewTransform;
            // The character's own colliders are excluded, so the ray does not stop on the player's
            // body.
            RaycastHit[] hitsInfo = PhysicsUtils.RaycastAllNonAlloc(new Ray(view.position, view.forward),
                m_HitDistance, ref hits, m_HitMask, Character.Colliders, m_HitTriggers);

            IToolInteractable found = null;
            float distance = float.MaxValue;
            for (int i = 0; i < hits; i++)
            {
                var interactable = hitsInfo[i].collider.GetComponentInParent<IToolInteractable>();
                // Targets that refuse this tool are skipped. This lets a usable object behind an
                // unusable one still be picked.
                if (interactable == null || !interactable.CanBeUsed(this))
                    continue;

                // Distance is measured to the hit point. With hits at 1.2 and 0.8 units, the 0.8
                // one wins.
                float d = Vector3.Distance(hitsInfo[i].point, view.position);
                if (d < distance)
                {
                    distance = d;
                    found = interactable;
                }
            }

            return found;
        }

        private IEnumerator ScanEnumerator()
        {
            while (true)
            {
                var target = Character != null ? FindTarget() : null;
                // Hover calls are made only when the target actually changes, not on every frame.
                if (!ReferenceEquals(target, m_Interactable))
                {
                    // The old target is un-hovered before m_Interactable is replaced, because
                    // DisableHover and EnableHover act on whatever m_Interactable holds.
                    if (m_Interactable != null)
                        DisableHover();

                    m_Interactable = target;

                    if (m_Interactable != null)
                        EnableHover();
                }

                // The scan waits one frame before running again.
                yield return null;
            }
        }
    }
}
