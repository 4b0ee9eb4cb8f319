/*
 * Ties a TaskGroup to the layout that displays it and keeps its own list of the panels added
 * through it. AddPanel records each panel, places it in the layout, and, if the panel implements
 * IGroupPanel, gives it that layout as its parent.
 */
using Dalmelix.Jobs;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.UI
{
    public class GroupInfoData
    {
        public TaskGroup Group;
        public LayoutGroupUI LayoutGroup;
        public List<RectTransform> Panels = new List<RectTransform>();

        public GroupInfoData(TaskGroup group, LayoutGroupUI layoutGroup)
        {
            Group = group;
            LayoutGroup = layoutGroup;
        }

        public void AddPanel(RectTransform panel)
        {
            Panels.Add(panel);
            LayoutGroup.AddChild(panel);

            // Panels without IGroupPanel are still laid out; they just aren't told about their
            // group.
            if (panel.TryGetComponent(out IGroupPanel groupPanel))
            {
                groupPanel.SetGroupParent(LayoutGroup);
            }
        }
    }
}
