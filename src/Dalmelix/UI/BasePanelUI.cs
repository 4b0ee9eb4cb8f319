/*
 * Panel base that may join one PanelsGroupUI. Showing is deferred by a coroutine until the group,
 * if any, has its view enabled. OnShow then locks the group to this panel, and OnHide unlocks it.
 */
using PolymindGames.UISystem;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI
{
    public class BasePanelUI : PlayerUIBehaviour
    {
        public UnityAction Showed, Hided;
        public PanelsGroupUI? Group { get; private set; }
        public bool HasGroup => Group != null;

        protected bool CanBeShown => Group == null || Group.IsViewEnabled;

        protected virtual void RequestShow() => StartCoroutine(ShowPanelEnumerator());

        private IEnumerator ShowPanelEnumerator()
        {
            var awaited = false;
            while (!CanBeShown)
            {
                awaited = true;
                yield return null;
            }

            // The quarter-second pause applies only when the loop had to wait at least one frame;
            // a panel that can show at once runs OnShow inside the StartCoroutine call.
            if (awaited) yield return new WaitForSeconds(0.25f);
            
            OnShow();
        }

        protected virtual void OnShow()
        {
            if (Group)
                Group.Lock(this);
        }

        protected virtual void OnHide()
        {
            if (Group)
                Group.Unlock(this);
        }

        public virtual void BindGroup(PanelsGroupUI group)
        {
            if (Group) UnbindGroup(Group);
            Group = group;
        }

        public virtual void UnbindGroup(PanelsGroupUI group)
        {
            if (Group == group)
                Group = null;
        }
    }
}
