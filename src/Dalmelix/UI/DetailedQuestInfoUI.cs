/*
 * Quest detail panel that lists a quest's stages as pooled checkable rows. Setup first releases
 * the previous rows, then fills title, description, salary and icon. It shows the tracking button
 * only for an unfinished quest and disables it when that quest is already tracked. Rows come from
 * an ObjectPool built in Awake: new rows are created inactive under the stages holder, taking one
 * activates it, moves it last and records it in m_ActiveCheckables, and releasing one deactivates
 * and unrecords it. HidePanel returns all of them.
 */
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.UI.Gameplay;
using MELRALIX.UI;
using PolymindGames.UISystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class DetailedQuestInfoUI : PanelUI
    {
        [SerializeField] private SalaryUI m_Salary = null!;
        [SerializeField] private TMP_Text m_Title = null!;
        [SerializeField] private TMP_Text m_Description = null!;
        [SerializeField] private ExtendedButton m_TrackingButton = null!;
        [SerializeField] private TMP_Text m_TrackedButtonText = null!;
        [SerializeField] private Image m_Icon = null!;
        [SerializeField] private RectTransform m_QuestStagesHolder = null!;
        
        [Space]
        [SerializeField] private CheckableTextUI m_CheckablePrefab = null!;

        [Space]
        [SerializeField] private LocalizedString m_TrackLocalizedString = null!;
        [SerializeField] private LocalizedString m_TrackedLocalizedString = null!;

        private readonly List<CheckableTextUI> m_ActiveCheckables = new();
        private ObjectPool<CheckableTextUI> m_CheckablesPool = null!;

        private Quest m_Quest = null!;
        private IQuestsManager m_QuestsManager = null!;

        private void Awake()
        {
            m_TrackingButton.onClick.AddListener(OnTrackingChanged);
            
            m_CheckablesPool = new ObjectPool<CheckableTextUI>(CreateCheckableText, OnTakeCheckable, OnReleaseCheckable,
                OnDestroyCheckable);
        }
        
        protected override void Start()
        {
            base.Start();
            // The quests manager is read in Start, so Setup relies on Start having run.
            GameplayManager.GetManager(out m_QuestsManager);
        }
        
        public void Setup(Quest quest, bool completed = true, QuestStage? activeStage = null)
        {
            ReleaseAll();

            m_Quest = quest;
            m_Title.text = m_Quest.Title;
            m_Description.text = m_Quest.Description;

            m_Salary.Setup(m_Quest.Salary);
            m_Icon.sprite = m_Quest.Icon;
            m_TrackingButton.gameObject.SetActive(!completed);

            if (!completed)
            {
                QuestProgressData? questData = m_QuestsManager.GetTrackedQuest();
                // When no quest is tracked, this quest counts as not tracked and the button stays
                // usable.
                bool isTrackedQuest = questData != null && questData.Quest == quest;
                m_TrackingButton.interactable = !isTrackedQuest;
                m_TrackedButtonText.text = m_TrackingButton.interactable
                    ? m_TrackLocalizedString.GetLocalizedString()
                    : m_TrackedLocalizedString.GetLocalizedString();
            }

            // When completed is true, every stage is listed as checked. Otherwise, with five
            // stages and the third active, stages one and two show checked and the third
            // unchecked. The loop stops there, so stages four and five are not shown.
            foreach (QuestStage stage in m_Quest.Stages)
            {
                CheckableTextUI checkable = m_CheckablesPool.Get();
                checkable.SetText(stage.CompletedTitle);
                checkable.SetChecked(completed || stage != activeStage);

                if (!completed && stage == activeStage)
                    break;
            }
        }

        private void OnTrackingChanged()
        {
            m_TrackingButton.interactable = false;
            m_TrackedButtonText.text = m_TrackedLocalizedString.GetLocalizedString();
            m_QuestsManager.SetTrackedQuest(m_Quest);
        }

        private CheckableTextUI CreateCheckableText()
        {
            var instance = Instantiate(m_CheckablePrefab, m_QuestStagesHolder);
            instance.gameObject.SetActive(false);
            return instance;
        }

        private void OnTakeCheckable(CheckableTextUI instance)
        {
            instance.gameObject.SetActive(true);
            // Reused rows may sit anywhere among the holder's children; moving each one to the end
            // keeps the rows in stage order.
            instance.transform.SetAsLastSibling();
            m_ActiveCheckables.Add(instance);
        }

        private void OnReleaseCheckable(CheckableTextUI instance)
        {
            instance.gameObject.SetActive(false);
            m_ActiveCheckables.Remove(instance);
        }

        private void OnDestroyCheckable(CheckableTextUI instance) => Destroy(instance.gameObject);

        private void ReleaseAll()
        {
            // Walks backwards because each Release calls OnReleaseCheckable, which removes the row
            // from this same list.
            for (int i = m_ActiveCheckables.Count - 1; i >= 0; i--)
            {
                CheckableTextUI checkable = m_ActiveCheckables[i];
                m_CheckablesPool.Release(checkable);
            }
        }

        /// <summary>
        /// Rows go back to the pool before the panel hides, so none stay active between showings.
        /// </summary>
        protected override void HidePanel()
        {
            ReleaseAll();
            base.HidePanel();
        }
    }
}
