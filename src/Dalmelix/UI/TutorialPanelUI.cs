/*
 * Shows tutorial hints through static calls that go to the attached instance. Show sets a
 * localized message, opens the panel with the action prompt hidden, and plays a sound.
 * ShowPressKey later fades that prompt in. On a locale change the message text is read again, but
 * only while the panel is visible.
 */
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.CameraSystem;
using PolymindGames.UISystem;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    public class TutorialPanelUI : PlayerUIBehaviour
    {
        private static TutorialPanelUI s_Instance;

        [SerializeField] private TMP_Text m_Message;
        [SerializeField] private PanelUI m_Panel;

        [Space]
        [SerializeField] private TMP_Text m_ActionLabel;
        
        [SerializeField] private CanvasGroup m_ActionCanvasGroup;
        [SerializeField] private AudioReference m_ApearAudio;

        /// <summary>
        /// Kept so OnLocaleChanged can read the same entry again in the new language.
        /// </summary>
        private LocalizedString m_LocalizedMessage;

        public static void Show(LocalizedString message)
        {
            if (s_Instance == null)
                return;

            s_Instance.ShowInternal(message);
        }
        public static void ShowPressKey()
        {
            if (s_Instance == null)
                return;

            s_Instance.ShowPressPanel();
        }
        public static void Hide()
        {
            if (s_Instance == null)
                return;

            s_Instance.SetView(false);
        }
       
        protected override void OnAttachment()
        {
            s_Instance = this;
        }
        protected override void OnDetachment()
        {
            if (s_Instance == this)
                s_Instance = null;
        }

        private void ShowInternal(LocalizedString message)
        {
            // s_Instance is the instance this is running on, since only the static Show calls this
            // method.
            s_Instance.SetMessage(message);
            s_Instance.SetView(true);

            m_ApearAudio.Play();
        }

        private void SetMessage(LocalizedString message)
        {
            m_LocalizedMessage = message;
            m_Message.text = m_LocalizedMessage.GetLocalizedString();
        }
        private void SetView(bool isVisible)
        {
            // Each new message hides the action prompt until ShowPressKey fades it in. Hiding
            // leaves alpha unchanged.
            if (isVisible)
                m_ActionCanvasGroup.alpha = 0;

            m_Panel.Show(isVisible);
        }
        private void ShowPressPanel()
        {
            // Fades in over 0.3 s from whatever alpha the prompt has. It has no effect on the
            // panel's visibility.
            m_ActionCanvasGroup.DOFade(1, 0.3f);
        }

        protected override void OnLocaleChanged()
        {
            // A hidden panel is skipped. The next Show reads the text fresh through SetMessage
            // anyway.
            if (!m_Panel.IsVisible)
                return;

            if (m_LocalizedMessage != null)
            {
                m_Message.text = m_LocalizedMessage.GetLocalizedString();
            }
        }
    }
}
