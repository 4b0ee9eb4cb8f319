/*
 * Lists accepted and completed quests as pooled labels under two headers, and shows details for
 * the label that is clicked. Refresh hides all labels, then fills accepted quests from the quests
 * manager with their current stage and tracked flag. Next it adds completed quests, looked up by
 * ID in the game database. Finally it selects the tracked quest's label or the first one. Select
 * lets other code pick a quest's label directly.
 */
using System.Collections.Generic;
using Dalmelix.UI.Quests;
using Dalmelix.Managers;
using Dalmelix.Quests;
using MELRALIX;
using PolymindGames.UISystem;
using UnityEngine;

namespace Dalmelix.UI
{
    public class QuestsPanelUI : PanelUI
    {
        [Header("References")]
        [SerializeField]
        private RectTransform m_Content = default;

        [SerializeField]
        private RectTransform m_QuestsParent = default;

        [SerializeField]
        private RectTransform m_CompletedParent = default;

        [Space]
        [SerializeField]
        private DetailsLabelUI m_LabelPrefab = default;

        [SerializeField]
        private DetailedQuestInfoUI m_QuestsInfo = default;

        private readonly List<DetailsLabelUI> m_Active = new List<DetailsLabelUI>();

        private IQuestsManager m_QuestsManager;

        private Quest m_Quest;
        private bool m_QuestCompleted;
        private QuestStage m_QuestStage;

        protected override void ShowPanel()
        {
            Refresh();
            base.ShowPanel();
        }

        public override void Refresh()
        {
            // The manager is looked up on the first refresh and kept.
            if (m_QuestsManager == null)
            {
                GameplayManager.GetManager(out m_QuestsManager);
            }

            // Every label is hidden so GetNextActiveLabel reuses them from the start of the pool.
            foreach (DetailsLabelUI label in m_Active)
            {
                label.gameObject.SetActive(false);
            }

            QuestProgressData trackedQuest = m_QuestsManager.GetTrackedQuest();
            foreach (QuestProgressData questProgress in m_QuestsManager.GetAcceptedQuests())
            {
                DetailsLabelUI label = GetNextActiveLabel();
                Quest quest = questProgress.Quest;
                QuestStage stage = questProgress.Stage;
                // A quest counts as tracked when the tracked progress refers to the same Quest
                // object.
                bool tracked = trackedQuest != null && trackedQuest.Quest == quest;
                // Accepted quests open their info as not completed, with the stage captured at
                // this refresh. quest and stage are loop locals, so each callback keeps its own
                // values.
                label.Setup(quest, () => ShowQuestInfo(quest, false, stage), tracked, false);
                // Inserting right after the header reverses the order: for accepted quests A then
                // B, the result is header, B, A.
                label.transform.SetSiblingIndex(m_QuestsParent.GetSiblingIndex() + 1);
            }

            foreach (string completedQuestID in m_QuestsManager.GetCompletedQuestsIDs())
            {
                // IDs the database cannot resolve are skipped and get no label.
                Quest quest = Game.Instance.Database.Scriptables.Get<Quest>(completedQuestID);
                if (quest != null)
                {
                    DetailsLabelUI label = GetNextActiveLabel();
                    label.Setup(quest, () => ShowQuestInfo(quest), false, true);
                    label.transform.SetSiblingIndex(m_CompletedParent.GetSiblingIndex() + 1);
                }
            }

            SelectDefaultPanel(trackedQuest);
        }

        public void Select(Quest quest)
        {
            foreach (DetailsLabelUI label in m_Active)
            {
                // Only visible labels count, because hidden pooled labels can still hold an old
                // quest.
                if (label.gameObject.activeSelf == false || label.Quest != quest) continue;
                label.Select();
                break;
            }
        }

        private void SelectDefaultPanel(QuestProgressData trackedQuest)
        {
            // Pool entry 0 is always the first label handed out after Refresh hides them all. If
            // it is inactive, this refresh produced no labels.
            if (m_Active.Count == 0 || m_Active[0].gameObject.activeSelf == false)
                return;
            
            if (trackedQuest != null)
            {
                DetailsLabelUI label = m_Active.Find(x => x.gameObject.activeSelf && x.Quest == trackedQuest.Quest);
                if (label != null)
                {
                    label.Select(true);
                    return;
                }
            }
            
            // Pool index 0 is the first label filled in this refresh, not necessarily the top one
            // on screen, since each label is moved after its header.
            m_Active[0].Select(true);
        }

        private DetailsLabelUI GetNextActiveLabel()
        {
            foreach (DetailsLabelUI label in m_Active)
            {
                if (label.gameObject.activeSelf) continue;
                
                label.gameObject.SetActive(true);
                // Moved to the end before Refresh places it after its header.
                label.transform.SetAsLastSibling();
                return label;
            }

            DetailsLabelUI newLabel = Instantiate(m_LabelPrefab, m_Content);
            newLabel.gameObject.SetActive(true);
            m_Active.Add(newLabel);
            return newLabel;
        }

        /// <summary>
        /// The defaults suit completed quests: marked completed, with no stage.
        /// </summary>
        private void ShowQuestInfo(Quest quest, bool completed = true, QuestStage stage = null)
        {
            m_QuestsInfo.Setup(quest, completed, stage);
            m_QuestsInfo.Show();
        }
    }
}
