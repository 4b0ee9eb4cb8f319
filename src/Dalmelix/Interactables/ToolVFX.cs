/*
 * Places a particle effect at the spot the tool hits while it is used. The IUsingEvents are taken
 * from the parent chain. On each TargetHit the particles move to the hit point, face along the
 * surface normal and start playing if they are not already. A miss, the end of use or disabling
 * the component stops them. Set replaces the particle instance owned by this component.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Particles a tool shows at the surface it hits while used (sparks of a grinder disc); Set
    /// picks the particles prefab, null for none.
    /// </summary>
    public class ToolVFX : MonoBehaviour
    {
        private IUsingEvents _events;
        private ParticleSystem _particles;

        private void OnEnable()
        {
            if (_events == null)
                _events = GetComponentInParent<IUsingEvents>();

            if (_events == null)
                return;

            _events.TargetHit += OnTargetHit;
            _events.UsingFinished += Stop;
        }

        private void OnDisable()
        {
            if (_events != null)
            {
                _events.TargetHit -= OnTargetHit;
                _events.UsingFinished -= Stop;
            }

            Stop();
        }

        public void Set(ParticleSystem particlesPrefab)
        {
            // The previous instance is destroyed, so only one particle instance exists at a time.
            if (_particles != null)
                Destroy(_particles.gameObject);

            // The new instance is parented to this transform and stopped right away, so it plays
            // only on the next hit.
            _particles = particlesPrefab != null ? Instantiate(particlesPrefab, transform) : null;
            Stop();
        }

        private void OnTargetHit(bool hasHit, RaycastHit hit)
        {
            if (_particles == null)
                return;

            if (!hasHit)
            {
                Stop();
                return;
            }

            // LookRotation points the particle system's forward axis along the surface normal, so
            // emission leaves the surface.
            _particles.transform.SetPositionAndRotation(hit.point, Quaternion.LookRotation(hit.normal));
            // Play is called only when stopped, so hits on later frames do not restart the effect.
            if (!_particles.isPlaying)
                _particles.Play();
        }

        private void Stop()
        {
            if (_particles != null)
                _particles.Stop();
        }
    }
}
