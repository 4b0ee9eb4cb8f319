/*
 * Runs one tutorial at a time. `SpawnTutorial` shows the message, optionally blurs, and sets up
 * the condition, which adds a condition behaviour component to this GameObject. That component
 * later calls `OnConditionFulfilled`, which hides the panel, undoes blur and key input state,
 * raises `OnTutorialCompleted`, then clears the current tutorial. Key-press conditions use
 * `SetTutorialKeyPress`, which enables the key action and routes presses out through
 * `OnTutorialKeyPressed`.
 */
using Dalmelix.Managers;
using Dalmelix.UI;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Dalmelix.Tutorials
{
    public class TutorialsManager : MonoBehaviour, ITutorialsManager
    {
        [SerializeField]
        private InputActionReference m_Key;

        [SerializeField]
        private InputContextGroup m_ContextGroup;

        [Header("Audio")]
        [SerializeField]
        private MELRALIX.Audio.AudioReference m_TutorialApearAudio;

        private TutorialData m_Tutorial;
        private ITutorialCondition m_Condition;
        private bool m_KeyRegistered;

        public event UnityAction<TutorialData> OnTutorialCompleted;
        public event UnityAction OnTutorialKeyPressed;

        public TutorialData CurrentTutorial => m_Tutorial;

        public void Setup()
        {
        }

        public void SpawnTutorial(TutorialData tutorial)
        {
            // Overwrites any current tutorial. A report from the replaced condition fails the
            // reference check in `OnConditionFulfilled` and is ignored.
            m_Tutorial = tutorial;
            TutorialPanelUI.Show(m_Tutorial.Message);
            if (m_Tutorial.Pause)
            {
                BlurUI.EnableBlur();
            }
            m_Condition = m_Tutorial.Condition;
            // For a key-press condition, this call reenters `SetTutorialKeyPress` before the audio
            // plays.
            m_Condition.Setup(this);
            m_TutorialApearAudio.Play();
        }

        public void OnConditionFulfilled(ITutorialCondition condition)
        {
            // Reference comparison ties a report to the exact condition instance held by the
            // current tutorial data.
            if (m_Condition == condition)
            {
                TutorialPanelUI.Hide();

                if (m_Tutorial.Pause)
                {
                    BlurUI.DisableBlur();
                }

                // Undoes `SetTutorialKeyPress` in reverse order: the escape callback was pushed
                // last, so it is popped first, then the context is popped.
                if (m_KeyRegistered)
                {
                    InputManager.PopEscapeCallback(HandleEscapeKey);
                    InputManager.PopContext(m_ContextGroup);
                    InputHelper.TryDisable(m_Key);
                    InputHelper.UnregisterPerfomed(m_Key, OnKeyPressed);
                    m_KeyRegistered = false;
                }

                // Fields are cleared after the event, unless a handler spawned a new tutorial, so
                // handlers can still read CurrentTutorial while it fires.
                OnTutorialCompleted?.Invoke(m_Tutorial);
                if (m_Condition == condition)
                {
                    m_Condition = null;
                    m_Tutorial = null;
                }
            }
        }

        public void SetTutorialKeyPress()
        {
            // Repeated calls are ignored until fulfilment clears the flag, so the key action,
            // context and escape callback are registered once.
            if (m_KeyRegistered)
            {
                return;
            }

            m_KeyRegistered = true;

            InputHelper.Enable(m_Key);
            InputHelper.RegisterPerformed(m_Key, OnKeyPressed);
            InputManager.PushContext(m_ContextGroup);
            InputManager.PushEscapeCallback(HandleEscapeKey);
            TutorialPanelUI.ShowPressKey();
        }

        private void OnKeyPressed(InputAction.CallbackContext context)
        {
            OnTutorialKeyPressed?.Invoke();
        }

        public void SpawnConditionBehaviour<T>(ITutorialCondition condition) where T : ITutorialConditionBehaviour
        {
            // Each spawned condition gets a new component on this GameObject, and the component
            // destroys itself once it reports.
            var component = gameObject.AddComponent<T>();
            component.Setup(condition);
        }

        public void HandleEscapeKey()
        {
            // Handling escape does nothing but push this same callback again.
            InputManager.PushEscapeCallback(HandleEscapeKey);
        }
    }
}
