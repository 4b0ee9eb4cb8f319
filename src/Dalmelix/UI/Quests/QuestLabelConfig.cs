/*
 * Asset holding the background and label colours for the three label states (default, selected,
 * completed) that DetailsLabelUI applies.
 */
using UnityEngine;

namespace Dalmelix.UI.Quests
{
    [CreateAssetMenu(menuName = "UI/Quests/Create Quest Label Config")]
    class QuestLabelConfig : ScriptableObject
    {
        public StateConfig Default;
        public StateConfig Selected;
        public StateConfig Completed;

        [System.Serializable]
        public class StateConfig
        {
            public Color Background;
            public Color Label;
        }
    }
}
