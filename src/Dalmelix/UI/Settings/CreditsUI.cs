/*
 * Shows a credits screen built once from a CreditsData asset, scrolls it, then plays a logo finish
 * and may close itself. Awake instantiates the rows under _content. Show resets the scroll, logo
 * and fade, starts ScrollEnumerator and, if skipping is allowed, arms the close input after a
 * delay. Hide undoes each of these and returns to the main menu. The config stored by Setup
 * decides skipping, auto-close and background.
 */
using DG.Tweening;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Dalmelix.UI.Settings
{
    /// <summary>
    /// A default-constructed value has all three flags false, unlike Default, which allows
    /// skipping, stays open and shows the background.
    /// </summary>
    public struct CreditsConfig
    {
        public bool AllowSkip;
        public bool AutoClose;
        public bool ShowBackground;

        public static CreditsConfig Default => new CreditsConfig(true, false, true);

        public CreditsConfig(bool allowSkip, bool autoClose, bool showBackground)
        {
            AllowSkip = allowSkip;
            AutoClose = autoClose;
            ShowBackground = showBackground;
        }
    }

    public class CreditsUI : UIStaticMenu<CreditsUI, CreditsConfig>
    {
        [SerializeField] private ScrollRect _scrollRect = null;
        [SerializeField] private RectTransform _content = null;
        [SerializeField] private RectTransform _logoRect = null;
        [SerializeField] private float _scrollSpeed = 1;

        [SerializeField] private Image _background = null;
        [SerializeField] private CanvasGroup _creditsCanvasGroup = null;

        [SerializeField] private GameObject _titlePrefab = null;    
        [SerializeField] private GameObject _textboxPrefab = null;
        [SerializeField] private GameObject _separatorPrefab = null;

        [SerializeField] private CreditsData _data = null;

        [SerializeField] private LocalizedControlUI _interactionUI = null;
        [SerializeField] private InteractionData _closeInteraction = null;

        /// <summary>
        /// Read by Show and ScrollEnumerator at the moment they run.
        /// </summary>
        private CreditsConfig _config;
        /// <summary>
        /// Captured once so each Show can undo the logo tween that ScrollEnumerator plays.
        /// </summary>
        private Vector2 _defaultLogoPosition;

        /// <summary>
        /// Rows are built here once per object, not on each Show, so repeated showings reuse the
        /// same content.
        /// </summary>
        private void Awake()
        {
            foreach (var group in _data.Groups)
                PrepareGroup(group);

            _defaultLogoPosition = _logoRect.anchoredPosition;
            _interactionUI.Set(_closeInteraction.InputAction);
        }

        protected override void Setup(CreditsConfig config) 
        {
            _config = config;
        }

        /// <summary>
        /// Appends a title row, one text row per instance and a separator to _content, in that
        /// order. A prefab without a LocalizeStringEvent keeps its own text.
        /// </summary>
        private void PrepareGroup(CreditsData.Group group)
        {
            var titleObj = Instantiate(_titlePrefab, _content);

            if (titleObj.TryGetComponent(out UnityEngine.Localization.Components.LocalizeStringEvent localizeTitle))
                localizeTitle.StringReference = group.Title;

            foreach (var instance in group.Instances)
            {
                var textObj = Instantiate(_textboxPrefab, _content);

                if (textObj.TryGetComponent(out UnityEngine.Localization.Components.LocalizeStringEvent localizeString))
                    localizeString.StringReference = instance;
            }

            Instantiate(_separatorPrefab, _content);
        }

        public override void Show()
        {
            base.Show();

            // Should be reset always on show.
            _scrollRect.verticalNormalizedPosition = 1;

            // Start the scrolls.
            StartCoroutine(ScrollEnumerator());

            _logoRect.anchoredPosition = _defaultLogoPosition;
            _logoRect.localScale = Vector3.one;

            _background.enabled = _config.ShowBackground;
            _creditsCanvasGroup.alpha = 1;

            // A press within the first half second after Show doesn't close the credits. Hide
            // cancels this pending call, so the key is never registered after closing.
            if (_config.AllowSkip)
                Invoke(nameof(RegisterCloseKey), 0.5f);
        }

        public override void Hide()
        {
            base.Hide();
            CancelInvoke(nameof(RegisterCloseKey));
            InputHelper.UnregisterPerfomed(_closeInteraction.InputAction, OnClosePressed);
            StopAllCoroutines();
            MainMenuUI.ShowPanel();
        }

        private void RegisterCloseKey() => InputHelper.RegisterPerformed(_closeInteraction.InputAction, OnClosePressed);
        private void OnClosePressed(InputAction.CallbackContext ctx)
        {
            InputHelper.UnregisterPerfomed(_closeInteraction.InputAction, OnClosePressed);
            Hide();
        }

        private IEnumerator ScrollEnumerator()
        {
            float contentHeight = _scrollRect.content.rect.height;
            float viewportHeight = _scrollRect.viewport.rect.height;
            // Converts content units per second into normalized position per second. With content
            // 3000, viewport 1000 and speed 100, the step is 0.05 per second, so a full scroll
            // takes 20 seconds.
            float normalizedScrollSpeed = _scrollSpeed / (contentHeight - viewportHeight);

            // Scroll only if the text doesn't fit.
            if(contentHeight > viewportHeight)
            {
                float normalizedPosition = _scrollRect.verticalNormalizedPosition;

                // Clamp01 lets the position reach exactly 0, which ends the loop. The yield comes
                // first, so the first step happens on the next frame.
                while(!Mathf.Approximately(0, normalizedPosition))
                {
                    yield return null;
                    normalizedPosition = Mathf.Clamp01(normalizedPosition - normalizedScrollSpeed * Time.deltaTime);
                    _scrollRect.verticalNormalizedPosition = normalizedPosition;
                }
            }
            else
            {
                // Content that fits the viewport has nothing to scroll, so a fixed 3 second hold
                // takes the scroll's place.
                yield return new WaitForSeconds(3);
            }

            // After we're done scrolling!
            yield return new WaitForSeconds(1);

            // The credits fade in 0.25 s while the logo moves to y 0 and grows to 1.8 over 2 s.
            // With AutoClose, Hide follows 1 + 4 + 1 = 6 s after scrolling ends.
            _creditsCanvasGroup.DOFade(0, 0.25f);
            _logoRect.DOAnchorPosY(0, 2);
            _logoRect.DOScale(1.8f, 2);

            yield return new WaitForSeconds(4);

            if(_config.AutoClose)
            {
                yield return new WaitForSeconds(1);
                Hide();
            }
        }
    }
}
