/*
 * A list entry for either a job or a quest. It colours itself from QuestLabelConfig according to
 * its selected and completed state, and shows tracked and completed marks. Selection runs through
 * a private static event: Select raises it, every enabled label receives it, only the sender marks
 * itself selected and runs its callback, and every other enabled label clears its selection. Quest
 * labels also follow the quests manager's tracked-quest changes from Setup until they are
 * disabled.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.Quests;

namespace Dalmelix.UI.Quests
{
    public class DetailsLabelUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Image m_Background;
        [SerializeField] private Image m_CompleteMark;
        [SerializeField] private Image m_TrackingMark;
        [SerializeField] private TMP_Text m_Title;
        [SerializeField] private QuestMarkIconUI m_QuestMark;
        [SerializeField] private QuestMarkIconUI m_QuestMarkCompleted;

        [Header("Config")]
        [SerializeField] private QuestLabelConfig m_Config;

        /// <summary>
        /// Static, so one invocation reaches every enabled label at once.
        /// </summary>
        private static event Action<DetailsLabelUI> OnLabelSelected;

        private Action m_OnSelected;
        private Dalmelix.Quests.IQuestsManager m_QuestsManager;
        private bool _isTracked;
        private bool _isCompleted;

        public bool IsSelected { get; private set; }
        public Job Job { get; private set; }
        public Quest Quest { get; private set; }
        
        private void Awake()
        {
            // Both marks stay hidden until Setup and UpdateView decide them.
            m_CompleteMark.enabled = false;
            m_TrackingMark.enabled = false;
        }

        private void OnEnable()
        {
            OnLabelSelected += LabelSelected;
        }

        private void OnDisable()
        {
            // A disabled label ignores selection broadcasts and tracked-quest changes. The manager
            // reference is cleared, so the next quest Setup fetches it again.
            OnLabelSelected -= LabelSelected;

            if (m_QuestsManager != null)
            {
                m_QuestsManager.TrackedQuestChanged -= OnTrackedQuestChanged;
            }

            m_QuestsManager = null;
        }

        public void Setup(Job job, Action onSelected)
        {
            Job = job;
            Quest = null;
            _isTracked = false;
            _isCompleted = false;
            m_OnSelected = onSelected;

            m_Title.text = Job.Title;
            
            // Job labels keep both quest marks hidden; UpdateView agrees because Quest is null.
            m_QuestMark.gameObject.SetActive(false);
            m_QuestMarkCompleted.gameObject.SetActive(false);

            UpdateView();
        }

        public void Setup(Quest quest, Action onSelected, bool tracked, bool completed)
        {
            Job = null;
            Quest = quest;
            _isTracked = tracked;
            _isCompleted = completed;
            m_OnSelected = onSelected;
            
            m_Title.text = Quest.Title;
            m_QuestMark.Set(quest);
            m_QuestMarkCompleted.Set(quest);

            UpdateView();

            GameplayManager.GetManager(out m_QuestsManager);
            // Removing before adding means repeated Setup calls on the same label leave a single
            // handler.
            m_QuestsManager.TrackedQuestChanged -= OnTrackedQuestChanged;
            m_QuestsManager.TrackedQuestChanged += OnTrackedQuestChanged;
        }

        public void Select(bool force = false)
        {
            // Selecting an already selected label does nothing unless force is set, which
            // re-broadcasts and runs the callback again.
            if(IsSelected && !force)
            {
                return;
            }

            OnLabelSelected?.Invoke(this);
        }

        private void LabelSelected(DetailsLabelUI selected)
        {
            // Every enabled label runs this, so selecting one label deselects all the others.
            IsSelected = selected == this;
            UpdateView();

            if (IsSelected)
            {
                m_OnSelected?.Invoke();
            }
        }

        private void UpdateView()
        {
            // The selected colours take precedence over the completed colours.
            if (IsSelected)
            {
                m_Background.color = m_Config.Selected.Background;
                m_Title.color = m_Config.Selected.Label;
            }
            else if (_isCompleted)
            {
                m_Background.color = m_Config.Completed.Background;
                m_Title.color = m_Config.Completed.Label;
            }
            else
            {
                m_Background.color = m_Config.Default.Background;
                m_Title.color = m_Config.Default.Label;
            }

            if (m_TrackingMark)
            {
                m_TrackingMark.enabled = _isTracked;
            }

            if (m_CompleteMark)
            {
                m_CompleteMark.enabled = _isCompleted;
            }

            // Quest is tested with Unity's object truth test. A completed quest that is not
            // selected shows the completed mark; when selected it shows the regular mark instead.
            m_QuestMark.gameObject.SetActive(Quest && (IsSelected || !_isCompleted));
            m_QuestMarkCompleted.gameObject.SetActive(Quest && !IsSelected && _isCompleted);
        }

        private void OnTrackedQuestChanged(QuestProgressData questProgress)
        {
            // Null means no quest is tracked, so this label can only lose its tracked mark.
            if (questProgress == null)
            {
                if (_isTracked)
                {
                    _isTracked = false;
                    UpdateView();
                }
                return; // If no quest is tracked, return.
            }

            // Example: when this label's quest becomes tracked, tracked is true, which differs
            // from the stored false, so the mark is enabled and the view redrawn.
            var tracked = questProgress.Quest == (UniqueScriptableObject)Quest;

            if(_isTracked == tracked)
            {
                return;
            }

            _isTracked = tracked;
            UpdateView();
        }
    }
}
