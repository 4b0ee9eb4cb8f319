/*
 * Drives the dismantle quest HUD: a progress bar, a percent label, stage markers and a countdown.
 * Show rebuilds one marker per configured stage, resets the timer to the config's duration and
 * starts a repeating Countdown. UpdateProgress recolours markers against the current progress.
 * When the timer reaches zero, the callback passed to Show fires once. Static calls are ignored
 * while no instance is attached, and the instance is cleared only by the one that registered
 * itself.
 */
using UnityEngine.Events;
using Dalmelix.Quests.Conditions;
using PolymindGames.UISystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MELRALIX.UI;
using UnityEngine.Localization;
using MELRALIX.Core;

namespace Dalmelix.UI
{
    public class DismantleUI : PlayerUIBehaviour
    {
        /// <summary>
        /// Runtime record that pairs a spawned marker with its label and the stage data used to
        /// place and recolour it.
        /// </summary>
        private class StageConfig
        {
            public RectTransform Rect;
            public TMP_Text Text;
            public DismantleQuestConfig.DismantlingStage Config;
        }

        /// <summary>
        /// Seconds between Countdown ticks. Countdown always subtracts exactly 1, so the timer only
        /// tracks real seconds while this stays 1.
        /// </summary>
        private const float RefreshRate = 1f;
        private static DismantleUI _instance;

        [SerializeField] private Canvas _canvas;
        [SerializeField] private PanelUI _panel;

        [SerializeField] private TMP_Text _time;
        [SerializeField] private TMP_Text _progress;
        [SerializeField] private Image _progressBar;

        [SerializeField] private RectTransform _stagesContent;
        [SerializeField] private RectTransform _stagePrefab;

        [SerializeField] private Color _defaultColor = Color.white;
        [SerializeField] private Color _stageReachedColor = Color.white;

        [SerializeField] private LocalizedString _moneyFormat;

        /// <summary>
        /// Markers from the last Show. They are destroyed and rebuilt on every Show.
        /// </summary>
        private List<StageConfig> _stages = new List<StageConfig>();

        /// <summary>
        /// Replaced on every Show, not added to, so only the latest caller is notified.
        /// </summary>
        public event UnityAction OnTimerCompleted;

        private DismantleQuestConfig _config;

        [SerializeField] private FillColorConfig _timerConfig;

        /// <summary>
        /// Remaining seconds. It is set from the config's duration and clamped at 0 by Countdown.
        /// </summary>
        private float _timer;
        private bool _isTimerActive;

        public static void Show(DismantleQuestConfig config, UnityAction onTimerCompleted)
        {
            if (_instance != null)
            {
                _instance.ShowInternal(config, onTimerCompleted);
            }
        }
        public static void Hide()
        {
            if (_instance != null)
            {
                _instance.HideInternal();
            }
        }

        public static void UpdateProgress(float progress)
        {
            if (_instance != null)
            {
                _instance.UpdateProgressInternal(progress);
            }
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

        private void ShowInternal(DismantleQuestConfig config, UnityAction onTimerCompleted)
        {
            // Removes the previous quest's markers so stages don't pile up across repeated Shows.
            foreach (var item in _stages)
            {
                Destroy(item.Rect.gameObject);
            }

            _stages.Clear();

            _config = config;
            OnTimerCompleted = onTimerCompleted;

            for (int i = 0; i < _config.Stages.Count; i++)
            {
                var stage = _config.Stages[i];

                var stageRect = Instantiate(_stagePrefab, _stagesContent);
                var stageText = stageRect.GetComponentInChildren<TMP_Text>();
                stageText.color = _defaultColor;

                StageConfig stageConfig = new StageConfig
                {
                    Rect = stageRect,
                    Text = stageText,
                    Config = stage
                };

                _stages.Add(stageConfig);

                // Stage progress is a normalized 0..1 value, so it positions the marker along the
                // bar at the same point where the fill will reach it.
                stageConfig.Rect.SetNormalizedAnchorPosition(stageConfig.Config.Progress);
                // The money amount is run through the localized format and prefixed with "+", for
                // example "+" followed by the formatted 50.
                stageConfig.Text.text = "+" + _moneyFormat.GetLocalizedString(stageConfig.Config.Money);
            }

            _timer = config.Duration;
            _time.text = StringFormater.FormatToMinutes(_timer);

            // Stops any countdown left from an earlier Show so two repeating timers never run
            // together.
            CancelInvoke(nameof(Countdown));
            // The first tick comes one second after Show, then one every RefreshRate seconds.
            InvokeRepeating(nameof(Countdown), 1, RefreshRate);

            // Resets the bar and turns every marker back to the default colour for the new quest.
            UpdateProgressInternal(0);
            _panel.Show(true);
        }
        private void HideInternal()
        {
            // Cancels every Invoke on this component, which stops the countdown, so a hidden panel
            // never reaches the completion callback.
            CancelInvoke();
            _panel.Show(false);
        }

        /// <summary>
        /// A marker counts as reached once progress is at or past its stage value. Example:
        /// progress 0.456 fills the bar to 0.456 and shows "45%" (floor of 45.6), colours a 0.4
        /// stage as reached, and leaves a 0.5 stage in the default colour.
        /// </summary>
        private void UpdateProgressInternal(float progress)
        {
            _progressBar.fillAmount = progress;
            _progress.text = Mathf.FloorToInt(progress * 100).ToString() + "%";

            foreach (var stage in _stages)
            {
                if (stage.Config.Progress <= progress)
                {
                    stage.Text.color = _stageReachedColor;
                }
                else
                {
                    stage.Text.color = _defaultColor;
                }
            }
        }

        private void Countdown()
        {
            // While the canvas is disabled the tick returns early, so the timer pauses instead of
            // running down unseen.
            if (_canvas.enabled == false) return;

            _timer -= 1f;
            // Clamps at 0 so the time label never shows a negative value.
            _timer = Mathf.Max(0, _timer);

            _time.text = StringFormater.FormatToMinutes(_timer);

            // The clamp makes the timer exactly 0 here. CancelInvoke below stops later ticks, so
            // the callback fires only once per Show.
            if (Mathf.Approximately(_timer, 0))
            {
                CancelInvoke();
                OnTimerCompleted?.Invoke();
            }
        }
    }
}
