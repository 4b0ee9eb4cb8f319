/*
 * Spins a part of the tool while the tool is in use. OnEnable subscribes to the IUsingEvents on
 * the same GameObject, and those events switch _isUsing. Each frame, Update ramps
 * NormalizedRotationSpeed toward 1 over _spinUpTime while in use, and back toward 0 over
 * _spinDownTime otherwise. It then rotates _rotatingPart by that fraction of _maxSpeed. Disabling
 * the component unsubscribes and stops the spin at once.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Spinning part of a tool (grinder disc): spins up while the tool is used, spins down after,
    /// and turns the rotating transform at the current speed.
    /// </summary>
    public class ToolRotator : MonoBehaviour
    {
        [SerializeField] private Transform _rotatingPart;
        [SerializeField] private Vector3 _axis = Vector3.forward;
        /// <summary>
        /// Degrees per second at full speed. The default of 1440 is four turns per second.
        /// </summary>
        [SerializeField] private float _maxSpeed = 1440f;
        [SerializeField] private float _spinUpTime = 0.5f;
        [SerializeField] private float _spinDownTime = 1.5f;

        private IUsingEvents _events;
        private bool _isUsing;

        public float NormalizedRotationSpeed { get; private set; }

        private void OnEnable()
        {
            // The lookup result is cached, so re-enabling the component does not search again.
            if (_events == null)
                _events = GetComponent<IUsingEvents>();

            if (_events == null)
                return;

            _events.UsingStart += OnUsingStart;
            _events.UsingFinished += OnUsingFinished;
        }

        private void OnDisable()
        {
            if (_events != null)
            {
                _events.UsingStart -= OnUsingStart;
                _events.UsingFinished -= OnUsingFinished;
            }

            _isUsing = false;
            // Disabling resets the speed to 0, so after re-enabling the part starts from rest.
            NormalizedRotationSpeed = 0f;
        }

        private void Update()
        {
            // With _spinUpTime at 0.5, each second of use adds 2 to the speed fraction, so full
            // speed comes after 0.5 s. With the default spin-down of 1.5 s, the part slows to rest
            // in 1.5 s. Max guards against zero times.
            float step = _isUsing
                ? Time.deltaTime / Mathf.Max(0.0001f, _spinUpTime)
                : -Time.deltaTime / Mathf.Max(0.0001f, _spinDownTime);

            NormalizedRotationSpeed = Mathf.Clamp01(NormalizedRotationSpeed + step);

            // The part is not rotated at all once the speed has reached 0.
            if (_rotatingPart != null && NormalizedRotationSpeed > 0f)
                _rotatingPart.Rotate(_axis, NormalizedRotationSpeed * _maxSpeed * Time.deltaTime, Space.Self);
        }

        private void OnUsingStart() => _isUsing = true;
        private void OnUsingFinished() => _isUsing = false;
    }
}
