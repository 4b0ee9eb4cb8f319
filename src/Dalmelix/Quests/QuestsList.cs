/*
 * Ordered list asset of quests. It looks them up by position or by unique ID, and enumerating it
 * yields the quests in list order.
 */
using MELRALIX.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Quests
{
    [CreateAssetMenu(menuName = "Gameplay/Quests/Create Quests List")]
    public class QuestsList : UniqueScriptableObject, IEnumerable<Quest>
    {
        [SerializeField] private List<Quest> m_Quests = new List<Quest>();

        public Quest GetFirstQuest()
        {
            // Needs at least one quest, because List indexing throws on an empty list.
            return this.m_Quests[0];
        }

        public Quest GetNextQuest(Quest quest)
        {
            // The last quest has no successor. With three quests, the second gives the third and
            // the third gives null.
            if (this.m_Quests[this.m_Quests.Count - 1] == quest)
                return null;

            return this.m_Quests[this.m_Quests.IndexOf(quest) + 1];
        }

        public Quest GetNextQuest(string uniqueID)
        {
            // Returns null when no quest has this ID, before any index lookup.
            Quest quest = this.GetQuest(uniqueID);

            if (quest == null)
                return null;

            return GetNextQuest(quest);
        }

        public Quest GetQuest(string uniqueID)
        {
            return this.m_Quests.Find(x => x.UniqueID == uniqueID);
        }

        IEnumerator IEnumerable.GetEnumerator() => this.m_Quests.GetEnumerator();
        public IEnumerator<Quest> GetEnumerator() => this.m_Quests.GetEnumerator();
    }
}
