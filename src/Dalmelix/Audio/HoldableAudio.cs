/*
 * Plays one-shot sounds for a holdable object: on pickup, on drop, and on collisions hard enough
 * to cross a threshold. Each sound slot is a ToggableAudioReference whose Enabled flag gates
 * playback. Subclasses extend OnEnable and OnDisable to add tool-specific sounds while keeping
 * these subscriptions.
 */
using Dalmelix.Player;
using KBCore.Refs;
using MELRALIX.Audio;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Audio
{
    public class HoldableAudio : MonoBehaviour
    {
        [SerializeField] private Holdable m_Holdable;
        /// <summary>
        /// Compared with the squared relative velocity, so the default of 9 means a relative speed
        /// above 3.
        /// </summary>
        [SerializeField] private float m_CollisionThreshold = 9f;

        [Space]
        [SerializeField] private ToggableAudioReference m_PickupAudio;

        [SerializeField] private ToggableAudioReference m_DropAudio;
        [SerializeField] private ToggableAudioReference m_CollisionAudio;

        /// <summary>
        /// Limits collision handling to once per 0.1 s window.
        /// </summary>
        private Cooldown m_HoldableAudioCooldown = new Cooldown(0.1f);

        public Holdable Holdable => m_Holdable;

        protected virtual void OnEnable()
        {
            m_Holdable.StartHolding += OnPickup;
            m_Holdable.StopHolding += OnDrop;
        }

        protected virtual void OnDisable()
        {
            m_Holdable.StartHolding -= OnPickup;
            m_Holdable.StopHolding -= OnDrop;
        }

        private void OnCollisionEnter(Collision other)
        {
            if (m_HoldableAudioCooldown.IsReady == false)
            {
                return;
            }

            // The cooldown is consumed before the enabled and speed checks. Any contact, even a
            // soft one or one with collision audio off, starts a new 0.1 s window.
            m_HoldableAudioCooldown.Consume();

            if (m_CollisionAudio.Enabled == false)
            {
                return;
            }

            if (other.relativeVelocity.sqrMagnitude > m_CollisionThreshold)
            {
                m_CollisionAudio.Value.Play(transform.position, false);
            }
        }

        private void OnPickup()
        {
            if (m_PickupAudio.Enabled)
            {
                m_PickupAudio.Value.Play(transform.position, false);
            }
        }

        private void OnDrop()
        {
            if (m_DropAudio.Enabled)
            {
                m_DropAudio.Value.Play(transform.position, false);
            }
        }
    }
}
