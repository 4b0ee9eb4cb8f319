// Stand-in for the PG vehicle controller package: vehicles hold their engine, wheel and pose state; a running engine moves the body by the control input.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PG
{
    public interface IVehicleControl
    {
        float Acceleration { get; }
        float BrakeReverse { get; }
        float Horizontal { get; }
        float Pitch { get; }
        bool HandBrake { get; }
        bool Boost { get; }
        Vector2 ViewDelta { get; }
    }

    public abstract class VehicleController : MonoBehaviour
    {
        [SerializeField] private Rigidbody _rb;
        [SerializeField] private Wheel[] _wheels = new Wheel[0];
        [SerializeField] private float _startEngineDellay = 0.5f;
        [SerializeField] private float _maxSpeed = 10f;
        [SerializeField] private float _steerSpeed = 60f;

        public Rigidbody RB
        {
            get
            {
                if (!_rb)
                    _rb = GetComponent<Rigidbody>();
                return _rb;
            }
        }

        public IEnumerable<Wheel> Wheels => _wheels;
        public float StartEngineDellay => _startEngineDellay;
        public IVehicleControl VehicleControl { get; set; }
        public bool EngineIsOn { get; private set; }
        // A moving body stands on the ground when a solid collider of something else lies right under one of its own.
        public bool VehicleIsGrounded => !RB || !RB.isKinematic && GetComponentsInChildren<Collider>().Any(c => !c.isTrigger && c.enabled &&
            Physics.OverlapBox(c.bounds.center - new Vector3(0f, c.bounds.extents.y + 0.01f, 0f), new Vector3(c.bounds.extents.x, 0.005f, c.bounds.extents.z),
                Quaternion.identity, Physics.AllLayers, QueryTriggerInteraction.Ignore).Any(other => other.GetComponentInParent<Rigidbody>() != RB));

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void StartEngine() => EngineIsOn = true;

        public void StopEngine() => EngineIsOn = false;

        // Throttle minus brake drives along the body's forward at up to _maxSpeed (the body's velocity, which the physics step
        // moves it by; the fall keeps its own); the handbrake holds it; steering turns while moving.
        private void Update()
        {
            if (!RB || RB.isKinematic)
                return;

            float throttle = EngineIsOn && VehicleControl != null && !VehicleControl.HandBrake ? VehicleControl.Acceleration - VehicleControl.BrakeReverse : 0f;
            if (throttle != 0f)
                transform.Rotate(0f, VehicleControl.Horizontal * _steerSpeed * Mathf.Sign(throttle) * Time.deltaTime, 0f);

            RB.linearVelocity = transform.forward * (throttle * _maxSpeed) + Vector3.up * RB.linearVelocity.y;
        }
    }

    public class CarController : VehicleController { }

    public class BikeController : VehicleController { }

    public class Wheel : MonoBehaviour
    {
        [SerializeField] private WheelCollider _wheelCollider;
        [SerializeField] private Transform _wheelView;

        public WheelCollider WheelCollider => _wheelCollider;
        public Transform WheelView => _wheelView;

        public void SetState(bool state)
        {
            if (_wheelCollider)
                _wheelCollider.enabled = state;
        }
    }

    public class VehicleDamageController : MonoBehaviour { }

    public class CameraController : MonoBehaviour
    {
        public VehicleController Target { get; private set; }
        public int CameraIndex { get; private set; }
        public bool FirstPerson { get; private set; }
        public float SensitivityMultiplier { get; private set; } = 1f;

        public void Initialize(VehicleController vehicle)
        {
            Target = vehicle;
            CameraIndex = 0;
            FirstPerson = false;
        }

        public void Uninitialize() => Target = null;

        public void SetNextCamera()
        {
            CameraIndex++;
            FirstPerson = false;
        }

        public void ForceFirstPersonCamera() => FirstPerson = true;

        public void SetSensitivityMultiplier(float multiplier) => SensitivityMultiplier = multiplier;
    }
}
