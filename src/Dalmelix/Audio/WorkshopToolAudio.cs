/*
 * Drives the sounds of a usable workshop tool: pickup, collision, a no-duration cue, and two loops
 * that run while the tool is in use. UsingStart launches one coordinating coroutine. That
 * coroutine starts a sub-coroutine for the using loop and another for the snapped loop. It then
 * waits until use has finished and the rotator, if used, has stopped, and stops both. The tool,
 * snapper and rotator are looked up on the same GameObject in Awake. Other code can swap or turn
 * off the using and snap clips through SetUsingAudio and SetSnapAudio.
 */
using System.Collections;
using Dalmelix.Interactables;
using KBCore.Refs;
using MELRALIX.Audio;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Audio
{
    public class WorkshopToolAudio : MonoBehaviour
    {
        /// <summary>
        /// Compared with the squared relative velocity, so the default of 9 means a relative speed
        /// above 3.
        /// </summary>
        [SerializeField] private float m_CollisionThreshold = 9f;

        [SerializeField] private ToggableAudioReference m_PickupAudio;
        [SerializeField] private ToggableAudioReference m_UsingAudio;
        [SerializeField] private ToggableAudioReference m_SnappedAudio;
        [SerializeField] private ToggableAudioReference m_EmptyUseAudio;
        [SerializeField] private ToggableAudioReference m_NoDurationAudio;
        [SerializeField] private ToggableAudioReference m_CollisionAudio;

        /// <summary>
        /// When on, the rotator's speed shapes the using loop, and the coordinating coroutine keeps
        /// running while the rotator still spins.
        /// </summary>
        [Space] [SerializeField] private bool m_UseRotator = true;

        /// <summary>
        /// Low-pass cutoff range: x at rest, y at full rotation speed.
        /// </summary>
        [SerializeField] private Vector2 m_UsingAudioFrequency;

        /// <summary>
        /// Handle of the coordinating coroutine. It is null when no use audio is running, which
        /// lets OnUsingStarted start only one.
        /// </summary>
        private Coroutine m_AudioEnumerator;
        private AudioPlayer m_HittingAudioPlayer;
        /// <summary>
        /// Set by UsingStart and cleared by UsingFinished. The coordinating coroutine polls this
        /// flag.
        /// </summary>
        private bool m_IsUsing;
        private ToolRotator m_ToolRotator;
        private IToolSnapper m_ToolSnapper;
        private AudioPlayer m_UsingAudioPlayer;

        public UsableWorkshopTool WorkshopTool { get; private set; }

        private void Awake()
        {
            WorkshopTool = GetComponent<UsableWorkshopTool>();
            m_ToolSnapper = GetComponent<IToolSnapper>();
            if (m_UseRotator)
            {
                m_ToolRotator = GetComponent<ToolRotator>();
            }
        }

        protected virtual void OnEnable()
        {
            WorkshopTool.StartHolding += OnGrab;
            WorkshopTool.UsingStart += OnUsingStarted;
            WorkshopTool.UsingFinished += OnUsingFinished;
        }

        protected virtual void OnDisable()
        {
            WorkshopTool.StartHolding -= OnGrab;
            WorkshopTool.UsingStart -= OnUsingStarted;
            WorkshopTool.UsingFinished -= OnUsingFinished;

            if (m_HittingAudioPlayer != null)
            {
                m_HittingAudioPlayer.Stop();
            }

            if (m_UsingAudioPlayer != null)
            {
                m_UsingAudioPlayer.Stop();
            }

            m_HittingAudioPlayer = null;
            m_UsingAudioPlayer = null;

            StopAllCoroutines();
            m_AudioEnumerator = null;
        }

        private void OnCollisionEnter(Collision other)
        {
            if (m_CollisionAudio.Enabled == false)
            {
                return;
            }

            if (other.relativeVelocity.sqrMagnitude > m_CollisionThreshold)
            {
                m_CollisionAudio.Value.Play(transform.position, false);
            }
        }

        public void SetUsingAudio(AudioReference audio)
        {
            // A null clip turns the slot off, so AudioEnumerator will not start the using loop
            // next time.
            m_UsingAudio.Enable(audio != null);
            m_UsingAudio.Set(audio);
        }

        public void SetSnapAudio(AudioReference audio)
        {
            m_SnappedAudio.Enable(audio != null);
            m_SnappedAudio.Set(audio);
        }

        /// <summary>
        /// Stops only the snapped loop. The coroutines keep running, and the hitting coroutine
        /// restarts the loop on its next frame if the tool is still snapped.
        /// </summary>
        public void StopAudio()
        {
            if (m_HittingAudioPlayer != null)
            {
                m_HittingAudioPlayer.Stop();
            }

            m_HittingAudioPlayer = null;
        }

        public void PlayOnNoDuration()
        {
            if (m_NoDurationAudio.Enabled)
            {
                m_NoDurationAudio.Value.Play(transform, false);
            }
        }

        private void OnGrab()
        {
            if (m_PickupAudio.Enabled)
            {
                m_PickupAudio.Value.Play(transform, false);
            }
        }

        private void OnUsingStarted()
        {
            m_IsUsing = true;
            // A new start while the coroutine is still winding down only sets the flag again. That
            // keeps the running coroutine alive.
            if (m_AudioEnumerator == null)
            {
                m_AudioEnumerator = StartCoroutine(AudioEnumerator());
            }
        }

        private void OnUsingFinished()
        {
            // Only clears the flag. The audio stops on a later frame, when the coroutine sees the
            // change.
            m_IsUsing = false;
        }

        private IEnumerator AudioEnumerator()
        {
            Coroutine usingEnumerator = null;
            Coroutine hittingEnumerator = null;

            // Sub-coroutines start only for slots that are enabled at the moment use begins.
            if (m_UsingAudio.Enabled)
            {
                usingEnumerator = StartCoroutine(UsingAudioEnumerator());
            }

            if (m_SnappedAudio.Enabled)
            {
                hittingEnumerator = StartCoroutine(HittingAudioEnumerator());
            }

            // Keeps both loops alive after use ends, while the rotator spins down.
            while (m_IsUsing || IsRotating())
            {
                yield return null;
            }

            // Checked against the current enable state and the started coroutine, so a loop is
            // still cleaned up if SetUsingAudio or SetSnapAudio turned the slot off during use.
            if (m_UsingAudio.Enabled || usingEnumerator != null)
            {
                if (usingEnumerator != null)
                {
                    StopCoroutine(usingEnumerator);
                    if (m_UsingAudioPlayer != null)
                    {
                        
                        m_UsingAudioPlayer.Stop();
                        m_UsingAudioPlayer = null;
                    }
                }
            }

            if (m_SnappedAudio.Enabled || hittingEnumerator != null)
            {
                if (hittingEnumerator != null)
                {
                    StopCoroutine(hittingEnumerator);
                }

                if (m_HittingAudioPlayer != null)
                {
                   
                    m_HittingAudioPlayer.Stop();
                    m_HittingAudioPlayer = null;
                }
            }

            m_AudioEnumerator = null;
        }

        private bool IsRotating()
        {
            // False when the rotator is off or missing, so the wait then depends only on
            // m_IsUsing.
            return m_UseRotator && m_ToolRotator != null && m_ToolRotator.NormalizedRotationSpeed > 0f;
        }

        private IEnumerator UsingAudioEnumerator()
        {
            m_UsingAudioPlayer = null;

            while (true)
            {
                if (m_UseRotator)
                {
                    // The loop is stopped while the rotator is still and restarted once it moves
                    // again.
                    if (Mathf.Approximately(0f, m_ToolRotator.NormalizedRotationSpeed))
                    {
                        if (m_UsingAudioPlayer != null)
                        {
                            m_UsingAudioPlayer.Stop();
                            m_UsingAudioPlayer = null;
                        }
                    }
                    else
                    {
                        if (m_UsingAudioPlayer == null)
                        {
                            m_UsingAudioPlayer = m_UsingAudio.Value.Play(transform, true);
                        }

                        // Cutoff is lerped across the frequency range by rotation speed. For
                        // example, a range of 500 to 5000 with speed 0.5 gives 2750.
                        m_UsingAudioPlayer.SetCutoffFrequency(Mathf.Lerp(m_UsingAudioFrequency.x,
                            m_UsingAudioFrequency.y, m_ToolRotator.NormalizedRotationSpeed));
                        // Volume follows rotation speed and is scaled by Time.timeScale, so the
                        // loop is silent when timeScale is 0.
                        m_UsingAudioPlayer.SetVolume(m_ToolRotator.NormalizedRotationSpeed * Time.timeScale);
                    }
                }
                else
                {
                    // Without the rotator, the loop plays at constant settings once it starts.
                    if (m_UsingAudioPlayer == null)
                    {
                        m_UsingAudioPlayer = m_UsingAudio.Value.Play(transform, true);
                    }
                }

                yield return null;
            }
        }

        private IEnumerator HittingAudioEnumerator()
        {
            m_HittingAudioPlayer = null;

            while (true)
            {
                if (m_SnappedAudio == null)
                {
                    yield break;
                }

                // Starts the loop when the tool snaps and stops it when it unsnaps, checking once
                // per frame.
                if (m_ToolSnapper.IsSnapped && m_HittingAudioPlayer == null)
                {
                    m_HittingAudioPlayer = m_SnappedAudio.Value.Play(transform, true);
                }
                else if (m_ToolSnapper.IsSnapped == false && m_HittingAudioPlayer != null)
                {
                    m_HittingAudioPlayer.Stop();
                    m_HittingAudioPlayer = null;
                    
                }

                yield return null;
            }
        }
    }
}
