/*
 * Invokes a serialized UnityEvent when a collision's relative speed reaches a threshold, which
 * defaults to 100. It compares the plain magnitude, not the squared one, and a speed equal to the
 * threshold counts.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay
{
    public class CollisionThresholdHandler : MonoBehaviour
    {
        [SerializeField] private float _velocityThreshold = 100f;
        [SerializeField] private UnityEvent OnCollision = new();

        private void OnCollisionEnter(Collision other)
        {
            if (other.relativeVelocity.magnitude >= _velocityThreshold)
            {
                OnCollision.Invoke();
            }
        }
    }
}
