/*
 * Asset describing one quest: its type, its ordered stages, its opening dialogue, localized title
 * and description, icon, salary, and gameplay actions to run when it starts. `Setup` prepares the
 * salary data, and `Start` invokes the setup actions in list order. Stage navigation walks
 * `m_Stages` by position, so the list order in the asset is the order of play.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Gameplay.Actions;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using Dalmelix.Utility;
using Dalmelix.Vehicles;
using KBCore.Refs;
using PolymindGames;
using PolymindGames.ProceduralMotion;
using Sirenix.OdinInspector;
using Toolbox;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using Random = UnityEngine.Random;

namespace Dalmelix.Quests
{
  [CreateAssetMenu(menuName = "Gameplay/Quests/Create Quest")]
    public class Quest : UniqueScriptableObject
    {
        private const string QUEST_GROUP = "Quest Init";
 
        [SerializeField]
        private QuestType m_QuestType = QuestType.MainStory;
        
        [SerializeField]
        private bool m_StartOnActivation;
        
        [SerializeField]
        private List<QuestStage> m_Stages = new List<QuestStage>();
        
        [SerializeField]
        private DialogueSO m_InitialDialogue;

        [Space]
        [SerializeField]
        private LocalizedString m_Title;
        
        [SerializeField]
        private LocalizedString m_Description;
        
        [SerializeField]
        private Sprite m_Icon;
        
        [SerializeField]
        private SalaryData m_Salary;
        
        [SerializeReference]
        private List<IGameplayAction> m_SetupActions = new List<IGameplayAction>();

        public QuestType QuestType => m_QuestType;
        public bool IsStoryline => m_QuestType == QuestType.MainStory;
        public bool StartOnActivation => m_StartOnActivation;
        public string Title => m_Title.GetLocalizedString();
        public string Description => m_Description.GetLocalizedString();
        public Sprite Icon => m_Icon;
        public SalaryData Salary => m_Salary;
        public List<QuestStage> Stages => m_Stages;
        public DialogueSO InitialDialogue => m_InitialDialogue;

        public void Setup()
        {
            m_Salary.Setup();
        }

        public QuestStage GetFirstStage()
        {
            // Requires at least one stage; an empty list throws ArgumentOutOfRangeException.
            return m_Stages[0];
        }

        public QuestStage GetNextStage(QuestStage stage)
        {
            if (stage == null)
            {
                return m_Stages[0];
            }
         
            // For stages [A, B, C], B returns C and C returns null. A stage not in the list makes
            // IndexOf return -1, so the first stage is returned.
            if (m_Stages[^1] == stage)
            {
                return null;
            }
            return m_Stages[m_Stages.IndexOf(stage) + 1];
        }
        

        public bool IsLastStage(QuestStage stage)
        {
            // Compares by reference against the final entry, so with stages [A, B], only B returns
            // true. An empty list throws.
            var lastIndex = Stages.Count - 1;
            return Stages[lastIndex] == stage;
        }

        public void Start()
        {
            // Actions run in the order they appear in the serialized list, each exactly once per
            // call.
            foreach (var action in m_SetupActions)
            {
                action.Invoke();
            }
        }
        
        private void OnValidate()
        {
            // Unity calls `OnValidate` in the editor when the asset's values change, passing the
            // quest so the salary data can validate against it.
            Salary.OnValidate(this);
        }
    }
}
