/*
 * Asset describing one quest stage: localized titles, its quest marks, an optional tutorial and
 * dialogue, the conditions that must all be met, and the gameplay actions that Setup runs.
 * QuestProgressData copies Conditions and calls Setup when the stage begins, so the asset's lists
 * are only read.
 */
using Dalmelix.Gameplay.Actions;
using Dalmelix.Quests.Conditions;
using Dalmelix.Quests.Speeches;
using Dalmelix.Tutorials;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Quests
{
    [CreateAssetMenu(menuName = "Gameplay/Quests/Crate Quest Stage")]
    public class QuestStage : UniqueScriptableObject
    {
        public string Title => m_Title.GetLocalizedString();

        public string CompletedTitle
        {
            get
            {
                // Falls back to Title when no completed title is assigned or the reference is
                // empty.
                if (m_CompletedTitle == null || m_CompletedTitle.IsEmpty)
                    return this.Title;

                return m_CompletedTitle.GetLocalizedString();
            }
        }

        public List<QuestMark> Questmarks => this.m_Questmarks;
        public List<StageCondition> Conditions => this.m_CompleteConditions;
        public TutorialData Tutorial => this.m_Tutorial;
        public DialogueSO Dialogue => this.m_Dialogue;

        [SerializeField] private LocalizedString m_Title;
        [SerializeField] private LocalizedString m_CompletedTitle;
        [SerializeField] private List<QuestMark> m_Questmarks = new List<QuestMark>();
        [SerializeField] private TutorialData m_Tutorial = null;
        [SerializeField] private DialogueSO m_Dialogue = null;

        [SerializeField] private List<StageCondition> m_CompleteConditions = new List<StageCondition>();

        /// <summary>
        /// SerializeReference lets this one list hold instances of different IGameplayAction
        /// implementations. Setup invokes them in list order each time the stage is set up.
        /// </summary>
        [SerializeReference] private List<IGameplayAction> m_SetupActions = new List<IGameplayAction>();

        public void Setup()
        {
            foreach (var action in this.m_SetupActions)
                action.Invoke();
        }
    }
}
