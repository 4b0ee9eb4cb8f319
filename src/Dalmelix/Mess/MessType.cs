using UnityEngine;
using UnityEngine.Localization;
using PolymindGames;
using Dalmelix.Jobs;

namespace Dalmelix.Mess
{
    /// <summary>
    /// Represents a category or a type of mess.
    /// </summary>
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Mess Type")]
    public class MessType : ScriptableObject
    {
        /// <summary>
        /// Localized text shown for this mess category.
        /// </summary>
        [field: SerializeField]
        public LocalizedString Description { get; private set; }
        
        /// <summary>
        /// Task group this mess type belongs to.
        /// </summary>
        [field: Space]
        [field: SerializeField]
        public TaskGroup Group { get; private set; }
    }
}
