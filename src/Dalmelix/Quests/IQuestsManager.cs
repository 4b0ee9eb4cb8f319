/*
 * Quest manager contract. Quests are started with optional tracking, can be requested for
 * activation, and are tracked one at a time. Stage conditions report completion, quest marks
 * switch on and off, and events announce quests, stages, marks and tracking changes. Lookups find
 * the related Quest from a stage, a condition or a mark.
 */
using System.Collections.Generic;
using UnityEngine;
using PolymindGames.InventorySystem;
using UnityEngine.Events;
using PolymindGames;
using Toolbox;
using Dalmelix.Gameplay.Lockers;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.Quests.Conditions;
using Dalmelix.Quests.Speeches;
using Sirenix.OdinInspector;
using UnityEngine.Localization;

namespace Dalmelix.Quests
{
    public interface IQuestsManager : IGameplayManager
    {
        event UnityAction<Quest> QuestStarted;
        event UnityAction<Quest> QuestCompleted;
        event UnityAction<QuestStage> StageStarted;
        event UnityAction<QuestStage> StageCompleted;
        event UnityAction<QuestMark> QuestMarkActivated;
        event UnityAction<QuestMark> QuestMarkDeactivated;
        /// <summary>
        /// Carries QuestProgressData rather than a Quest, unlike the quest start and completion
        /// events.
        /// </summary>
        event UnityAction<QuestProgressData> TrackedQuestChanged;
        event UnityAction<Quest> QuestActivateRequested;
        bool HasTrackedQuest { get; }
        IEnumerable<QuestProgressData> GetAcceptedQuests();
        QuestProgressData GetTrackedQuest();
        /// <summary>
        /// Returns completed quests as string ids, not Quest objects.
        /// </summary>
        List<string> GetCompletedQuestsIDs();
        void ActivateQuestMark(QuestMark identifier);
        void DeactivateQuestMark(QuestMark identifier);
        bool IsMarkActive(QuestMark identifier);
        void RequestQuestConditionCompleted(StageCondition condition);
        /// <summary>
        /// track defaults to true when the argument is left out.
        /// </summary>
        void StartQuest(Quest quest, bool track = true);
        void RequestQuestActivation(Quest quest);
        void SetTrackedQuest(Quest quest);
        /// <summary>
        /// Goes from a StageCondition to the progress data of its quest, as SetQuestAdditionalData
        /// also takes a condition.
        /// </summary>
        QuestProgressData GetQuestByCondition(StageCondition condition);
        void SetQuestAdditionalData(StageCondition condition, string id, object value);
        /// <summary>
        /// Overloaded for QuestStage, StageCondition and QuestMark, so any of the three can lead
        /// back to its Quest.
        /// </summary>
        Quest FindRelatedQuest(QuestStage stage);
        Quest FindRelatedQuest(StageCondition condition);
        Quest FindRelatedQuest(QuestMark questMark);
    }
}
