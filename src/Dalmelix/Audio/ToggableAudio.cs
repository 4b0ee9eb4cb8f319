/*
 * Sounds for a toggle interactable: a one-shot on each state change, plus an optional loop while
 * the state is on. With split audio off, the enabled clip plays for both on and off changes. With
 * split audio on, turning on plays the enabled clip and turning off plays the disabled clip. The
 * loop is stopped when the state goes off or the component is disabled.
 */
using Dalmelix.Interactables;
using KBCore.Refs;
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class ToggableAudio : MonoBehaviour
    {
        [SerializeField] private ToggleInteractable m_Interactable;

        [SerializeField] private bool m_SplitAudio;

        [SerializeField] private ToggableAudioReference m_EnabledAudio;

        [SerializeField] private ToggableAudioReference m_DisabledAudio;

        [SerializeField] private ToggableAudioReference m_ActiveAudio;

        private AudioPlayer m_ActivePlayer;

        private void OnEnable()
        {
            m_Interactable.StateChanged += StateChanged;
        }

        private void OnDisable()
        {
            m_Interactable.StateChanged -= StateChanged;

            if (m_ActivePlayer != null)
            {
                m_ActivePlayer.Stop();
            }
        }

        private void StateChanged(bool state)
        {
            // Without split audio, the disabled slot is never used.
            if (m_SplitAudio == false)
            {
                if (m_EnabledAudio.Enabled)
                {
                    m_EnabledAudio.Value.Play(transform.position, false);
                }
            }
            else
            {
                if (state && m_EnabledAudio.Enabled)
                {
                    m_EnabledAudio.Value.Play(transform.position, false);
                }
                else if (state == false && m_DisabledAudio.Enabled)
                {
                    m_DisabledAudio.Value.Play(transform.position, false);
                }
            }

            if (m_ActiveAudio.Enabled && state)
            {
                // Played on this object's transform rather than at a fixed position, and stored so
                // it can be stopped when the state turns off.
                m_ActivePlayer = m_ActiveAudio.Value.Play(gameObject.transform, true);
            }

            if (state == false && m_ActivePlayer != null)
            {
                m_ActivePlayer.Stop();
                m_ActivePlayer = null;
            }
        }

        private void Reset()
        {
            if (!m_Interactable)
            {
                m_Interactable = GetComponent<ToggleInteractable>();
            }
        }
    }
}
