/*
 * Gives a holder one-shot sounds for mounting and demounting, plus a looping sound while it is
 * being tightened or loosened. Each Moved event reports an amount, and comparing it with the
 * previous amount picks a direction. A coroutine plays the matching loop, swaps clips when the
 * direction flips, and stops once no Moved event has arrived for 0.1 s. All sounds are skipped
 * unless the holder reports WasUsed.
 */
using System.Collections;
using Dalmelix.Interactables;
using KBCore.Refs;
using MELRALIX.Audio;
using UnityEngine;

namespace Dalmelix.Audio
{
    public class HolderAudio : MonoBehaviour
    {
        [SerializeField] private ToggableAudioReference m_LooseningAudio;
        [SerializeField] private ToggableAudioReference m_TighteningAudio;
        [SerializeField] private ToggableAudioReference m_MountedAudio;
        [SerializeField] private ToggableAudioReference m_DemountedAudio;

        private IHolder m_Holder;

        private Direction m_TargetDirection;
        private float m_LastUpdate;
        private Coroutine m_AudioCoroutine;
        private Direction m_CurrentDirection;
        private AudioPlayer m_MountingAudio;
        /// <summary>
        /// Negative until the first amount is seen. That first event only records a baseline and
        /// plays nothing.
        /// </summary>
        private float m_Previous = -1f;

        private void Awake()
        {
            m_Holder = GetComponent<IHolder>();
        }

        private void OnEnable()
        {
            m_Holder.Mounted += OnMounted;
            m_Holder.Demounted += OnDemonted;
            m_Holder.Moved += HandleMounting;
        }

        private void OnDisable()
        {
            m_Holder.Mounted -= OnMounted;
            m_Holder.Demounted -= OnDemonted;
            m_Holder.Moved -= HandleMounting;

            StopAllCoroutines();

            if (m_MountingAudio != null)
            {
                m_MountingAudio.Stop();
            }

            m_MountingAudio = null;
            m_AudioCoroutine = null;
        }

        private void HandleMounting(float amount)
        {
            if (m_Holder.WasUsed == false)
            {
                return;
            }

            // The loop needs both slots enabled, because the direction can switch between them at
            // any time.
            if (m_TighteningAudio.Enabled == false || m_LooseningAudio.Enabled == false)
            {
                return;
            }

            if (m_Previous < 0)
            {
                m_Previous = amount;
                return;
            }

            // An unchanged amount counts as loosening: an amount of 0.5 after 0.5 picks Loosening.
            m_TargetDirection = amount > m_Previous ? Direction.Tightening : Direction.Loosening;
            m_Previous = amount;
            // Refreshes the keep-alive time that the coroutine checks.
            m_LastUpdate = Time.time;

            // Only one coroutine runs at a time. Later events just update the target direction and
            // time for it to read.
            if (m_AudioCoroutine == null)
            {
                m_AudioCoroutine = StartCoroutine(MovingAudioEnumerator());
            }
        }

        private IEnumerator MovingAudioEnumerator()
        {
            if (m_MountingAudio != null)
            {
                m_MountingAudio.Stop();
            }

            m_MountingAudio = (m_TargetDirection == Direction.Tightening ? m_TighteningAudio : m_LooseningAudio)
                .Value.Play(transform.position, true);

            m_CurrentDirection = m_TargetDirection;

            // Loops while the last Moved event is less than 0.1 s old. For example, a last event
            // at 5.00 s keeps it alive until about 5.10 s.
            while (Mathf.Abs(m_LastUpdate - Time.time) < 0.1f)
            {
                yield return null;
                // On a direction flip, the current loop stops and the other clip starts.
                if (m_TargetDirection != m_CurrentDirection)
                {
                    m_MountingAudio.Stop();

                    m_MountingAudio = (m_TargetDirection == Direction.Tightening
                            ? m_TighteningAudio
                            : m_LooseningAudio)
                        .Value.Play(transform.position, true);

                    m_CurrentDirection = m_TargetDirection;
                }
            }

            m_MountingAudio.Stop();
            m_MountingAudio = null;

            // Cleared last, so the next Moved event starts a new coroutine.
            m_AudioCoroutine = null;
        }

        private void OnMounted()
        {
            if (m_Holder.WasUsed == false)
            {
                return;
            }

            if (m_MountedAudio.Enabled)
            {
                m_MountedAudio.Value.Play(transform.position, false);
            }
        }

        private void OnDemonted()
        {
            if (m_Holder.WasUsed == false)
            {
                return;
            }

            if (m_DemountedAudio.Enabled)
            {
                m_DemountedAudio.Value.Play(transform.position, false);
            }
        }

        private enum Direction
        {
            Loosening,
            Tightening
        }
    }
}
