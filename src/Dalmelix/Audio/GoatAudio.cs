/*
 * Plays a goat sound at random intervals, when the goat is grabbed, and when a car it sits in
 * brakes or swerves hard. Update schedules the timed sound from the last play time plus a delay
 * drawn from _screamDelay. Every sound goes through PlayScreamAudio, which resets that time, so
 * any sound pushes the next timed one back. When the grabbable is inserted into a slot under a Car
 * that has a Rigidbody, a coroutine watches the car's velocity each frame. It runs until the slot
 * is removed or the component is disabled.
 */
using System.Collections;
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class GoatAudio : MonoBehaviour
    {
        [SerializeField] private Grabbable _grabbable;
        [SerializeField] private AudioReference _goatAudio;
        [SerializeField] private Vector2 _screamDelay;

        private float _lastScreamTime;
        private float _randomScreamDelay;
        private Coroutine _drivingScreamCoroutine;

        /// <summary>
        /// Grab and driving sounds need at least one second since the last sound. The timed sound
        /// in Update ignores this check.
        /// </summary>
        private bool CanScream => Time.timeSinceLevelLoad - _lastScreamTime > 1f;

        private void OnEnable()
        {
            _grabbable.OnGrabbed += OnGrabbed;
            _grabbable.SlotInserted += OnSlotInserted;
            _grabbable.SlotRemoved += OnSlotRemoved;
        }

        private void OnDisable()
        {
            _grabbable.OnGrabbed -= OnGrabbed;
            _grabbable.SlotInserted -= OnSlotInserted;
            _grabbable.SlotRemoved -= OnSlotRemoved;

            StopAllCoroutines();
        }

        private void Start()
        {
            // The first timed sound is measured from the moment Start runs.
            _lastScreamTime = Time.timeSinceLevelLoad;
            _randomScreamDelay = _screamDelay.RandomInRange();
        }

        private void Update()
        {
            // Example: with the last sound at 10 s and a drawn delay of 4 s, the sound plays on
            // the first frame after 14 s, and a new delay is drawn for the next one.
            if (Time.timeSinceLevelLoad > _lastScreamTime + _randomScreamDelay)
            {
                _randomScreamDelay = _screamDelay.RandomInRange();
                PlayScreamAudio();
            }
        }

        private void OnGrabbed()
        {
            if (CanScream)
            {
                PlayScreamAudio();
            }
        }

        private void OnSlotInserted()
        {
            // Only a slot under a Car starts the driving watcher. Slots anywhere else are ignored.
            var car = _grabbable.Slot.gameObject.GetComponentInParent<Vehicles.Car>();
            if (car == null)
            {
                return;
            }

            if (car.TryGetComponent(out Rigidbody carRigidBody))
            {
                // Stored so OnSlotRemoved can stop exactly this coroutine.
                _drivingScreamCoroutine = StartCoroutine(CheckForDrivingScreamEnumerator(carRigidBody));
            }
        }

        private void OnSlotRemoved()
        {
            if (_drivingScreamCoroutine != null)
            {
                StopCoroutine(_drivingScreamCoroutine);
                _drivingScreamCoroutine = null;
            }
        }

        private IEnumerator CheckForDrivingScreamEnumerator(Rigidbody carRigidBody)
        {
            var speedThreshold = 10f;
            var angularSpeedThreshold = 30f;
            var afterScreamDelay = new WaitForSeconds(3f);

            var velocity = carRigidBody.linearVelocity;

            while (true)
            {
                yield return null;

                var currentVelocity = carRigidBody.linearVelocity;
                // This is the change in velocity per second over the last frame, not the car's
                // speed. A change of 0.3 m/s over a 0.02 s frame gives 15, which is above the
                // threshold of 10.
                var speed = (currentVelocity - velocity).magnitude / Time.deltaTime;

                // Braking case: the car is slower than it was last frame, and the change is large.
                if (velocity.sqrMagnitude > currentVelocity.sqrMagnitude && speed > speedThreshold && CanScream)
                {
                    PlayScreamAudio();
                    // After waiting, velocity is sampled again, so the next delta covers one frame
                    // only.
                    yield return afterScreamDelay;
                    velocity = carRigidBody.linearVelocity;
                    continue;
                }

                // Degrees per second that the velocity direction turned since last frame. For
                // example, 1 degree over a 0.02 s frame gives 50, which is over the threshold of
                // 30.
                var angularSpeed = Vector3.Angle(velocity, currentVelocity) / Time.deltaTime;
                if (speed > speedThreshold && angularSpeed > angularSpeedThreshold && CanScream)
                {
                    PlayScreamAudio();
                    yield return afterScreamDelay;
                    // Resampled after the wait, so the next turn check does not compare against a
                    // velocity from before the pause.
                    currentVelocity = carRigidBody.linearVelocity;
                }

                velocity = currentVelocity;
            }
        }


        private void PlayScreamAudio()
        {
            _lastScreamTime = Time.timeSinceLevelLoad;
            _goatAudio.Play(transform.position, false);
        }

        private void Reset()
        {
            _grabbable = GetComponent<Grabbable>();
        }
    }
}
