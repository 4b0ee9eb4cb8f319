/*
 * Bug report form opened through Show with a close callback that Setup stores and Hide invokes.
 * Each Show clears both inputs and picks the Trello list for the selected locale. Accept posts a
 * card through the TrelloPoster coroutine, hides the form's panel and opens a confirm panel that
 * is handed this menu's Show and Hide.
 */
using System.Collections.Generic;
using Trello;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

namespace Dalmelix.UI
{
    public class BugReportUI : UIStaticMenu<BugReportUI, UnityAction>
    {
        /// <summary>
        /// A code's position in this list is its index into the poster's TrelloCardListOptions, so
        /// "pl" picks option 0 and "en" picks option 1.
        /// </summary>
        private readonly List<string> LOCALE_INDEX = new(){"pl", "en"};
        [SerializeField] private TMPro.TMP_InputField _titleInput = null!;
        [SerializeField] private TMPro.TMP_InputField _descriptionInput = null!;
        [SerializeField] private MELRALIX.UI.ExtendedButton _cancelButton = null!;
        [SerializeField] private MELRALIX.UI.ExtendedButton _acceptButton = null!;
        [SerializeField] private UIConfirmPanel _confirmPanel = null!;

        [Header("Config")]
        [SerializeField] private TrelloPoster _poster = null!;
        [SerializeField] private int _minimalTitleCharacters = 10;
        [SerializeField] private int _minimalDescriptionCharacters = 10;

        private string _listId = string.Empty;
        private UnityAction _closed = null;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removing before adding keeps a single copy of each listener when the object is
            // enabled again. Both inputs share one handler because it reads both fields.
            _titleInput.onValueChanged.RemoveListener(OnDescriptionChanged);
            _descriptionInput.onValueChanged.RemoveListener(OnDescriptionChanged);
            _cancelButton.onClick.RemoveListener(Hide);
            _acceptButton.onClick.RemoveListener(OnAccept);
            _titleInput.onValueChanged.AddListener(OnDescriptionChanged);
            _descriptionInput.onValueChanged.AddListener(OnDescriptionChanged);
            _cancelButton.onClick.AddListener(Hide);
            _acceptButton.onClick.AddListener(OnAccept);   
        }

        protected override void Setup(UnityAction onClosed)
        {
            _closed = onClosed;
        }

        public override void Show()
        {
            // Any confirm panel left open from a previous send is hidden before the form is reset.
            _confirmPanel.Hide();
            _titleInput.text = string.Empty;
            _descriptionInput.text = string.Empty;

            var currentLocale = LocalizationSettings.SelectedLocale;
            var localeIndex = LOCALE_INDEX.IndexOf(currentLocale.Identifier.Code);
            
            // A locale code not in LOCALE_INDEX gives -1 and uses the last option; for example
            // "de" selects TrelloCardListOptions[^1].
            _listId = localeIndex < 0 ? _poster.TrelloCardListOptions[^1].Id : _poster.TrelloCardListOptions[localeIndex].Id;
            
            // An empty list id falls back to the last list option's id.
            if(string.IsNullOrEmpty(_listId))
                _listId = _poster.TrelloCardListOptions[^1].Id;
            
            base.Show();
        }

        private void OnAccept()
        {
            // Accept is enabled only when both fields exceed their minimums, so the card goes out
            // before the confirm panel below opens.
            Send();
            m_Panel.Show(false); 
            _confirmPanel.Show(new UIConfirmPanel.Config(Show, Hide, autoHide: true));
        }

        public override void Hide()
        {
            // The callback runs first, so the caller can act before the confirm panel and this
            // menu close; DemoPanelUI re-shows its own panel here.
            _closed?.Invoke();
            
            if(_confirmPanel.IsActive)
                _confirmPanel.Hide();

            base.Hide();
        }
        
        /// <summary>
        /// Requires each field to exceed its minimum, as Send does.
        /// </summary>
        private void OnDescriptionChanged(string description) => _acceptButton.interactable =
            _titleInput.text.Length > _minimalTitleCharacters && _descriptionInput.text.Length > _minimalDescriptionCharacters;

        private void Send()
        {
            // This is the same length rule as the accept button. With a minimum of 10, a
            // 10-character title is rejected and an 11-character one passes.
            if (_titleInput.text.Length > _minimalTitleCharacters && _descriptionInput.text.Length > _minimalDescriptionCharacters)
            {
                StartCoroutine(_poster.PostCard(new TrelloCard(
                    _titleInput.text,
                    _descriptionInput.text,
                    "bottom",
                    _listId)));
            }
        }
    }
}
