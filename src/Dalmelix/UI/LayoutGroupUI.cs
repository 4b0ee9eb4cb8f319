/*
 * Container that stays visible only while at least one registered child is active. AddChild keeps
 * the list free of duplicates. Refresh activates this object as soon as it finds a child with
 * activeSelf set; otherwise it deactivates it, and that includes the case with no children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.UI
{
    public class LayoutGroupUI : MonoBehaviour
    {
        private readonly List<RectTransform> _childs = new List<RectTransform>();

        public void AddChild(RectTransform child)
        {
            if (!_childs.Contains(child))
            {
                _childs.Add(child);
            }
        }

        public virtual void Refresh()
        {
            foreach (var child in _childs)
            {
                if (child.gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    return;
                }
            }

            gameObject.SetActive(false);
        }
    }
}
