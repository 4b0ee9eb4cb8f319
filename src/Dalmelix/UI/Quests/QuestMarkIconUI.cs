/*
 * Shows the quest marker views that match a style. Storyline quests pick the main-quest style and
 * all others the side-quest style; every view with another style is hidden.
 */
using Dalmelix.Quests;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.UI.Quests
{
    public class QuestMarkIconUI : MonoBehaviour
    {
        [SerializeField] List<QuestMarkStyleReference> _styles;

        public void Set(Quest quest)
        {
            Set(quest.IsStoryline ? QuestMarkerStyle.MainQuest : QuestMarkerStyle.SideQuest);
        }

        public void Set(QuestMarkerStyle style)
        {
            foreach (var item in _styles)
            {
                item.View.SetActive(item.Style == style);
            }
        }
    }
}
