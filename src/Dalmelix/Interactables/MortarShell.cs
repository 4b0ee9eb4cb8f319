/*
 * Models a shell that wears down when it is knocked hard and explodes once when worn out.
 * OnCollisionEnter turns impact speed above a threshold into damage. Damage lowers the durability
 * and explodes the shell at zero. Exploding switches off both the live and the grabbable flags.
 * LoadState restores these flags and the durability without raising any event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// An unexploded shell: every hard knock wears its durability, and when that runs out while it
    /// is live it explodes once.
    /// </summary>
    public class MortarShell : Grabbable
    {
        [Header("Shell")]
        [SerializeField] private ToolDurability _durability = new();
        [SerializeField] private bool _isActive = true;
        [SerializeField] private bool _isGrabbable = true;
        /// <summary>
        /// Impacts slower than this do no damage. Faster ones deal (speed minus this) times
        /// _damagePerVelocity.
        /// </summary>
        [SerializeField] private float _damageVelocity = 2f;
        [SerializeField] private float _damagePerVelocity = 5f;

        public UnityEvent OnDamaged = new();
        public UnityEvent OnExplosion = new();

        public bool IsActive => _isActive;
        public bool IsGrabbable => _isGrabbable;

        /// <summary>
        /// Remaining durability from 1 (intact) to 0 (exploded).
        /// </summary>
        public float Duration => _durability.TotalDurability > 0f ? _durability.Durability / _durability.TotalDurability : 0f;

        /// <summary>
        /// Turning _isGrabbable off, for example by exploding, blocks grabbing whatever the base
        /// class allows.
        /// </summary>
        public override bool CanBeGrabbed => _isGrabbable && base.CanBeGrabbed;

        public void Damage(float amount)
        {
            // A spent shell ignores damage, so Explode cannot run a second time. A zero amount,
            // from an impact exactly at the threshold, is ignored as well.
            if (!_isActive || amount <= 0f)
                return;

            _durability.Consume(amount);
            OnDamaged?.Invoke();

            if (!_durability.Has)
                Explode();
        }

        public void LoadState(bool interactionEnabled, bool isActive, bool isGrabbable, ToolDurability durability)
        {
            InteractionEnabled = interactionEnabled;
            _isActive = isActive;
            _isGrabbable = isGrabbable;

            // A null durability keeps the current one.
            if (durability != null)
                _durability = durability;
        }

        private void Explode()
        {
            _isActive = false;
            _isGrabbable = false;
            OnExplosion?.Invoke();
        }

        private void OnCollisionEnter(Collision collision)
        {
            float velocity = collision.relativeVelocity.magnitude;
            // With the defaults, a 4 m/s impact deals (4 − 2) × 5 = 10 damage.
            if (velocity >= _damageVelocity)
                Damage((velocity - _damageVelocity) * _damagePerVelocity);
        }
    }
}
