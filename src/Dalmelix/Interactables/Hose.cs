/*
 * Drives a wall-mounted hose that can be carried while attached to the wall by a rope. Each frame
 * the rope length follows the distance from the wall point, while it is held a coroutine drops it
 * once it strays too far, and on release a coroutine slides the kinematic body back to the wall
 * point. Using it plays the water particles and consumes the drop cooldown that CanBeDropped
 * checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalmelix.Player;
using PolymindGames;

namespace Dalmelix.Interactables
{
    public class Hose : DecalsPaintingTool
    {
        [SerializeField] private ParticleSystem _waterParticles;
        [SerializeField] private Transform _attachPoint;
        [SerializeField] private Transform _onWallPoint;
        
        /// <summary>
        /// _minimalLength and _maximalLength clamp the rope length; _maximalLength also sets the
        /// distance past which the hose is dropped.
        /// </summary>
        [SerializeField] private float _minimalLength = 4f;
        [SerializeField] private float _maximalLength = 8f;
        /// <summary>
        /// Extra rope added while equipped, scaled by distance up to _maximalLength.
        /// </summary>
        [SerializeField] private float _additionalLength = 1f;

        [SerializeField] private GogoGaga.OptimizedRopesAndCables.Rope _rope;
        
        /// <summary>
        /// Holds either the length check or the pull-back coroutine; each new start first stops the
        /// one running.
        /// </summary>
        private Coroutine _distanceValidationCoroutine;
        
        protected override void Awake() {
            base.Awake();
            if (Rigidbody)
            {
                // Kinematic from the start, so the hose stays on its wall mount without physics
                // moving it.
                Rigidbody.isKinematic = true;
            }
        }

        private void Start()
        {
            transform.position = _onWallPoint.position;
            transform.rotation = _onWallPoint.rotation;
            if (Rigidbody)
            {
                Rigidbody.position = _onWallPoint.position;
                Rigidbody.rotation = _onWallPoint.rotation;
            }
        }

        public override void HandleUseStart()
        {
            _waterParticles.Play();
            // Starting use consumes _dropCooldown, so CanBeDropped refuses a normal drop until it
            // is ready again, unless the hose is over length.
            _dropCooldown.Consume();
        }

        protected override void OnGrabbed(IHoldingModule holder)
        {
            base.OnGrabbed(holder);
            this.TryStopCoroutine(ref _distanceValidationCoroutine);
            _distanceValidationCoroutine = StartCoroutine(ValidateLengthEnumerator());
        }

        protected override void OnGrabbedStopped()
        {
            base.OnGrabbedStopped();
            HandleUseFinished();
            this.TryStopCoroutine(ref _distanceValidationCoroutine);
            
            // Kinematic and without gravity so that only the MovePosition and MoveRotation calls
            // in the pull-back coroutine move the body.
            Rigidbody.isKinematic = true;
            Rigidbody.useGravity = false;
            
            _distanceValidationCoroutine = StartCoroutine(PullToOriginEnumerator());
        }
        
        private IEnumerator PullToOriginEnumerator()
        {
            float progress = 0f;
            Vector3 initialPosition = Rigidbody.position; 
            Quaternion initialRotation = Rigidbody.rotation; 
            while (progress < 1f)
            {
                // At 3 per second the return takes about a third of a second, about 20 frames at
                // 60 fps; Lerp clamps progress above 1, so the last step lands exactly on the wall
                // point.
                progress += 3f * Time.deltaTime;
                Rigidbody.MovePosition(Vector3.Lerp(initialPosition, _onWallPoint.position, progress));
                Rigidbody.MoveRotation(Quaternion.Lerp(initialRotation, _onWallPoint.rotation, progress));
                
                yield return null;
            }
        }

        public override void HandleUseFinished()
        {
            _waterParticles.Stop();
        }

        public override bool CanBeDropped()
        {
            return _dropCooldown.IsReady || ShouldBeDropped;
        }

        private void Update()
        {
            // Example with 4, 8 and 1 as limits: at distance 6 the clamp gives 6, and when
            // equipped InverseLerp gives 0.75, so the rope is 6.75; at distance 10 it is 8 plus 1,
            // giving 9.
            float distance = (_onWallPoint.position - transform.position).magnitude;
            
            float ropeLength = Mathf.Clamp(distance, _minimalLength, _maximalLength);
            if (IsEquipped) {
                ropeLength += Mathf.Lerp(0f, _additionalLength, Mathf.InverseLerp(0f, _maximalLength, distance));
            }
            
            _rope.ropeLength = ropeLength;
        }

        private IEnumerator ValidateLengthEnumerator()
        {
            // A half-second grace after grabbing before the length check begins.
            yield return new WaitForSeconds(0.5f);
            
            // Loops until TryStopCoroutine stops it in OnGrabbed or OnGrabbedStopped; each frame
            // an over-long hose stops its water and is dropped.
            while (true)
            {
                yield return null;
                if (ShouldBeDropped)
                {
                    if (Character.TryGetModule(out IHoldingModule module))
                    {
                        HandleUseFinished();
                        module.Drop();
                    }
                }
            }
        }
        
        /// <summary>
        /// Measured from _attachPoint, not the _onWallPoint used for rope length, and squared to
        /// avoid a square root; with 8 as maximum the limit is 64.
        /// </summary>
        private bool ShouldBeDropped => (_attachPoint.position - transform.position).sqrMagnitude > _maximalLength * _maximalLength;
    }
}
