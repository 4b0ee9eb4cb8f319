using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Snapper of a fluid vessel: besides following use hits, it can bring the vessel's pouring
    /// point to a given transform (the character's pouring or drinking point).
    /// </summary>
    public class FluidContainersSnapper : PositionToolSnapper
    {
        private FluidContainerTool _tool;

        private Transform PouringPoint
        {
            get
            {
                if (_tool == null)
                    _tool = GetComponent<FluidContainerTool>();

                return _tool != null && _tool.PouringPoint != null ? _tool.PouringPoint : _toolView;
            }
        }

        public void SetUsing(Transform target)
        {
            if (target == null)
                return;

            CalculateHitPositionAndRotation(target, out _hitPosition, out _hitRotation);
            _isUsing = true;
        }

        public void ResetUsing() => OnUsingFinished();

        public void CalculateHitPositionAndRotation(Transform target, out Vector3 hitPosition, out Quaternion hitRotation)
        {
            CalculateHitPositionAndRotation(target.position, target.rotation, out hitPosition, out hitRotation);
        }

        /// <summary>
        /// The pose of the tool view that puts the pouring point at the given position and rotation.
        /// </summary>
        public void CalculateHitPositionAndRotation(Vector3 position, Quaternion rotation, out Vector3 hitPosition, out Quaternion hitRotation)
        {
            var point = PouringPoint;
            var localRotation = Quaternion.Inverse(_toolView.rotation) * point.rotation;
            var localOffset = Quaternion.Inverse(_toolView.rotation) * (point.position - _toolView.position);

            hitRotation = rotation * Quaternion.Inverse(localRotation);
            hitPosition = position - hitRotation * localOffset;
        }
    }
}
