/*
 * Holds a list of quest item objects. When Unity resets the component in the editor, it hands
 * itself to a BaseQuestConditionTrigger on the same object through AddQuestItems.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    public class QuestMarkedItems : MonoBehaviour
    {
        [SerializeField] private List<GameObject> _questItems = new();
        
        public List<GameObject> QuestItems => _questItems;

        void Reset()
        {
            if (gameObject.TryGetComponent<BaseQuestConditionTrigger>(out var questCondition))
                questCondition.AddQuestItems(this);
        }
    }
}
