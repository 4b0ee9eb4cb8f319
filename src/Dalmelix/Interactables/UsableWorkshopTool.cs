/*
 * Turns primary-button use phases into a raycast-driven use cycle shared with subclasses through
 * virtual hooks. A start sets the using flag and consumes the drop cooldown, each hold casts a ray
 * from the character's view and reports through TargetHit plus HandleHit or HandleHitMiss, and any
 * other phase ends the cycle. The using flag and cooldown keep the tool from being dropped
 * mid-use, and losing the grab ends a running cycle.
 */
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Held tool used with the primary button along the view ray: press starts the use, every held
    /// frame reports a valid hit (HandleHit) or a miss (HandleHitMiss), release finishes it.
    /// </summary>
    public abstract class UsableWorkshopTool : WorkshopTool, IUseInputHandler, IUsingEvents
    {
        [Header("Using")]
        [SerializeField] private float m_HitDistance = 2f;
        [SerializeField] private LayerMask m_HitMask = ~0;
        [SerializeField] private QueryTriggerInteraction m_HitTriggers = QueryTriggerInteraction.Ignore;

        /// <summary>
        /// Consumed on every use start, so CanBeDropped stays false until the cooldown is ready
        /// again, even after a quick press and release.
        /// </summary>
        protected Cooldown _dropCooldown = new Cooldown(0.1f);

        private bool _isUsing;

        public ActionBlockHandler UseBlocker { get; } = new ActionBlockHandler();
        public bool IsUsing => _isUsing;

        public event UnityAction<bool, RaycastHit> TargetHit;
        public event UnityAction UsingStart;
        public event UnityAction UsingFinished;

        public virtual bool Use(UsePhase usePhase, UseAction useAction)
        {
            // These refusals return false and leave the using flag untouched, so a release
            // arriving while blocked does not end a running cycle.
            if (!IsEquipped || UseBlocker.IsBlocked)
                return false;

            if (useAction != UseAction.Primary)
                return false;

            // Both start phases are accepted; a second start without a release re-runs
            // HandleUseStart and UsingStart.
            if (usePhase == UsePhase.Start || usePhase == UsePhase.Started)
            {
                _isUsing = true;
                _dropCooldown.Consume();
                HandleUseStart();
                UsingStart?.Invoke();
            }
            else if (usePhase == UsePhase.Hold || usePhase == UsePhase.Performed)
            {
                // A hold with no started cycle, such as when the press came while blocked, is
                // ignored but still reports true.
                if (!_isUsing)
                    return true;

                // A miss covers no character, no ray hit, or a hit that CanBeUsed rejects;
                // listeners then receive false with a default hit.
                if (TryRaycast(out var hit) && CanBeUsed(hit))
                {
                    TargetHit?.Invoke(true, hit);
                    HandleHit(hit);
                }
                else
                {
                    TargetHit?.Invoke(false, default);
                    HandleHitMiss();
                }
            }
            else if (_isUsing)
            {
                // Any other phase, such as a release, ends only a running cycle; otherwise nothing
                // happens and true is returned.
                _isUsing = false;
                HandleUseFinished();
                UsingFinished?.Invoke();
            }

            return true;
        }

        public override bool CanBeDropped() => _dropCooldown.IsReady && !_isUsing && base.CanBeDropped();

        public virtual bool CanBeUsed(RaycastHit hit) => hit.collider != null;
        public virtual void HandleHit(RaycastHit hit) { }
        public virtual void HandleHitMiss() { }
        public virtual void HandleUseStart() { }
        public virtual void HandleUseFinished() { }

        protected override void OnGrabbedStopped()
        {
            base.OnGrabbedStopped();

            // Mirrors the release branch, so the finish hooks fire once when the tool is let go
            // mid-use.
            if (_isUsing)
            {
                _isUsing = false;
                HandleUseFinished();
                UsingFinished?.Invoke();
            }
        }

        private bool TryRaycast(out RaycastHit hit)
        {
            hit = default;
            if (Character == null)
                return false;

            var view = Character.ViewTransform;
            // The ray runs from the view position along view forward up to m_HitDistance, skipping
            // the character's own colliders and, by default, triggers.
            return PhysicsUtils.RaycastNonAlloc(new Ray(view.position, view.forward), m_HitDistance, out hit,
                m_HitMask, Character.Colliders, m_HitTriggers);
        }
    }
}
