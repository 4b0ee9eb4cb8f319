/*
 * Displays one Speech at a time through a static instance. The instance is set on attachment and
 * cleared on detachment only if it still points here. ShowInternal fills in the message, author
 * and call icon, binds the skip prompt to the dialogues manager's skip input, and opens the panel.
 * The stored speech lets OnLocaleChanged re-read its texts while the panel is visible.
 */
using PolymindGames.UISystem;
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Speeches
{
    public class DialoguePanelUI : PlayerUIBehaviour
    {
        private static DialoguePanelUI _instance;

        [SerializeField] private TMP_Text _messageText;
        [SerializeField] private TMP_Text _authorText;
        [SerializeField] private Image _callIcon;
        [SerializeField] private LocalizedControlUI _skipButton;
        [SerializeField] private PanelUI _panel;

        private Speech _speech;

        public static void Show(Speech speech)
        {
            if (_instance == null)
                return;

            _instance.ShowInternal(speech);
        }

        public static void Hide()
        {
            if (_instance == null)
                return;

            _instance.HideInternal();
        }

        private void ShowInternal(Speech speech)
        {
            _speech = speech;

            _messageText.text = _speech.Message;

            // If no dialogues manager is registered, the skip prompt keeps its previous binding.
            if (GameplayManager.TryGetManager(out IDialoguesManager dialoguesManager))
                _skipButton.Set(dialoguesManager.SkipInput);

            // In both branches, the call icon's final state is decided by IsCellphoneSpeech just
            // below.
            if (_speech.Author)
            {
                _authorText.gameObject.SetActive(true);
                _authorText.text = _speech.Author.Name;
            }
            else
            {
                _authorText.gameObject.SetActive(false);
                _callIcon.gameObject.SetActive(false);
            }

            _callIcon.gameObject.SetActive(_speech.IsCellphoneSpeech);

            _panel.Show(true);
        }

        private void HideInternal()
        {
            // Hiding an already hidden panel is skipped.
            if (!_panel.IsVisible)
                return;

            _panel.Show(false);
        }

        protected override void OnAttachment()
        {
            _instance = this;
        }

        protected override void OnDetachment()
        {
            if (_instance == this)
                _instance = null;
        }

        protected override void OnLocaleChanged()
        {
            // While the panel is hidden nothing is refreshed; the next Show reads the texts fresh
            // anyway.
            if (_panel.IsVisible == false)
                return;

            if (_speech != null)
            {
                if (_speech.Author)
                    _authorText.text = _speech.Author.Name;

                _messageText.text = _speech.Message;
            }
        }
    }
}
