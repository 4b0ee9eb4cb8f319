/*
 * Asset describing one tutorial: its localized message, the condition that ends it, and whether to
 * blur the screen while it shows.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Tutorials
{
    [CreateAssetMenu(menuName = "Gameplay/Tutorials/Create Tutorial Data")]
    public class TutorialData : UniqueScriptableObject
    {
        [SerializeField]
        private LocalizedString m_Message;

        /// <summary>
        /// `SerializeReference` lets the field hold any serializable `ITutorialCondition`
        /// implementation. This instance is what the manager compares by reference.
        /// </summary>
        [SerializeReference]
        private ITutorialCondition m_Condition;
        
        [SerializeField]
        private bool m_Pause;

        public LocalizedString Message => m_Message;
        public ITutorialCondition Condition => m_Condition;
        public bool Pause => m_Pause;
    }
}
