/*
 * Holds a copy of a Rigidbody's physical settings so they can be written back to the same or
 * another body later. Update reads mass, damping, gravity, interpolation, collision detection and
 * constraints from a source, and Apply writes the same values onto a target. Velocity, position
 * and other runtime state are not recorded.
 */
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class RigidbodySerializer
    {
        private float _mass;
        private float _drag;
        private float _angularDrag;
        private bool _useGravity;
        private RigidbodyInterpolation _interpolation;
        private CollisionDetectionMode _collisionDetectionMode;
        private RigidbodyConstraints _constraints;

        /// <summary>
        /// Defaults: gravity on, with no damping, interpolation or constraints. Mass stays 0 until
        /// Update or the other constructor fills it.
        /// </summary>
        public RigidbodySerializer()
        {
            _mass = 0;
            _drag = 0;
            _angularDrag = 0;
            _useGravity = true;
            _interpolation = RigidbodyInterpolation.None;
            _collisionDetectionMode = CollisionDetectionMode.Discrete;
            _constraints = RigidbodyConstraints.None;
        }

        public RigidbodySerializer(Rigidbody rgBody)
        {
            Update(rgBody);
        }

        public void Update(Rigidbody source)
        {
            _mass = source.mass;
            // The drag fields hold Unity's linearDamping and angularDamping values.
            _drag = source.linearDamping;
            _angularDrag = source.angularDamping;
            _useGravity = source.useGravity;
            _interpolation = source.interpolation;
            _collisionDetectionMode = source.collisionDetectionMode;
            _constraints = source.constraints;
        }
        public void Apply(Rigidbody target)
        {
            target.mass = _mass;
            target.linearDamping = _drag;
            target.angularDamping = _angularDrag;
            target.useGravity = _useGravity;
            target.interpolation = _interpolation;
            target.constraints = _constraints;
            target.collisionDetectionMode = _collisionDetectionMode;
        }
    }
}
