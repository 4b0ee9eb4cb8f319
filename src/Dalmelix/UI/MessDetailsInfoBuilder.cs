/*
 * Fills a content rect with mess rows grouped under task-group headers. Build resets its header
 * cache. For each entry it then instantiates a row, finds or spawns the header for that entry's
 * group, and moves the row to sit right after that header.
 */
using System.Collections.Generic;
using Dalmelix.Jobs;
using Dalmelix.Mess;
using UnityEngine;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "UI/Builders/Crate Mess Details Builder")]
    public class MessDetailsInfoBuilder : ScriptableObject
    {   
        [SerializeField]
        private GameObject m_GroupSeparator;
        
        [SerializeField]
        private MessDetailUI m_MessPanelPrefab;
        
        /// <summary>
        /// Cleared at every Build, so only headers spawned into the current content are reused.
        /// </summary>
        private readonly Dictionary<TaskGroup, RectTransform> m_Groups = new Dictionary<TaskGroup, RectTransform>();

        public virtual void Build(List<MessEntity> entries, RectTransform content)
        {
            m_Groups.Clear();
            foreach (var entry in entries)
            {
                var messDetailUI = Instantiate(m_MessPanelPrefab, content);
                messDetailUI.Setup(entry);
                var group = FindGroup(entry.Mess.Group, content);
                // Inserting at the header's index + 1 puts each new row directly below its header,
                // so rows within a group appear in the reverse of the list's order.
                messDetailUI.transform.SetSiblingIndex(group.GetSiblingIndex() + 1);
            }
        }

        private RectTransform FindGroup(TaskGroup group, RectTransform content)
        {
            if (!m_Groups.ContainsKey(group))
            {
                LayoutGroupUI newGroup = group.Spawn(content);
                m_Groups.Add(group, newGroup.GetComponent<RectTransform>());
            }

            return m_Groups[group];
        }
    }
}
