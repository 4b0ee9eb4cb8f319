/*
 * Short-lived popup for a completed quest, reached through one static instance that registers on
 * attachment; Show does nothing until an instance exists. ShowInternal fills the title and money
 * text and requests a show. OnShow opens the panel, raises Showed, plays the jingle and schedules
 * OnHide after _visibleDuration. OnHide clears the quest, closes the panel and raises Hided.
 */
using Dalmelix.Jobs;
using Dalmelix.Quests;
using MELRALIX.Audio;
using MELRALIX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    public class QuestCompletedUI : BasePanelUI
    {
        /// <summary>
        /// Raised with the player returned by the appear sound, so listeners receive that jingle's
        /// player.
        /// </summary>
        public static event UnityAction<AudioPlayer> JinglePlayed;

        /// <summary>
        /// True only when an instance exists, its panel is hidden, and its group is either absent
        /// or has its view enabled.
        /// </summary>
        public static bool IsReadyToShow
        {
            get
            {
                return s_Instance != null && 
                       s_Instance._panel.IsVisible == false && 
                       (s_Instance.Group == null || s_Instance.Group.IsViewEnabled);
            }
        }

        public static bool IsVisible
        {
            get
            {
                return s_Instance != null && s_Instance._panel.IsVisible;
            }
        }

        private static QuestCompletedUI s_Instance;
        
        [SerializeField]
        private AudioReference _appearAudio;

        [SerializeField]
        private LocalizedString _moneyFormat;

        [SerializeField]
        private TMPro.TMP_Text _questTitleText;
        
        [SerializeField]
        private TMPro.TMP_Text _salaryText;

        [SerializeField]
        private float _visibleDuration = 2f;

        [SerializeField]
        private PolymindGames.UISystem.PanelUI _panel;
        
        private Quest _quest;
        
        public static void Show(Quest quest)
        {
            if (!s_Instance) return;
            s_Instance.ShowInternal(quest);
        }

        protected override void OnAttachment()
        {
            s_Instance = this;
        }

        protected override void OnDetachment()
        {
            // Only the registered instance clears the static field, so an older instance that
            // detaches cannot unset a newer one.
            if (s_Instance == this)
            {
                s_Instance = null;
            }

            // The handlers are dropped so that a detached panel keeps no subscribers.
            Showed = null;
            Hided = null;
        }

        private void ShowInternal(Quest quest)
        {
            _quest = quest;

            _questTitleText.text = quest.Title;
            // The salary line is filled only for money salaries; any other kind clears it.
            if (quest.Salary.TryGet(out MoneySalary salary))
            {
                _salaryText.text = _moneyFormat.GetLocalizedString(salary.LastAppliedAmount);
            }
            else
            {
                _salaryText.text = string.Empty;
            }

            RequestShow();
        }

        protected override void OnShow()
        {
            base.OnShow();
            _panel.Show(true);

            Showed?.Invoke();
            
            // Hiding runs on a fixed timer; it does not wait for input or for the clip to end.
            this.InvokeAction(_visibleDuration, OnHide);
            AudioPlayer player = _appearAudio.Play();
            JinglePlayed?.Invoke(player);
        }

        protected override void OnLocaleChanged()
        {
            // Only the title is refreshed; the salary text keeps the string formatted when the
            // popup was shown.
            if (!_panel.IsVisible)
            {
                return;
            }

            if (_quest != null)
            {
                _questTitleText.text = _quest.Title;
            }
        }

        protected override void OnHide()
        {
            base.OnHide();
            
            _quest = null;
            _panel.Show(false);
            
            Hided?.Invoke();
        }
    }
}
