/*
 * Binds a list of panels to this group and keeps track of which panels lock it. The view counts as
 * enabled only while no locker is registered. The group binds to every listed panel while enabled
 * and unbinds from them when disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.UI
{
    public class PanelsGroupUI : MonoBehaviour
    {
        public List<BasePanelUI> _groupPanels = new();

        private readonly List<BasePanelUI> _lockers = new();
        
        public bool IsViewEnabled => _lockers.Count == 0;

        private void OnEnable()
        {
            foreach (BasePanelUI panel in _groupPanels)
            {
                panel.BindGroup(this);
            }
        }

        private void OnDisable()
        {
            foreach (BasePanelUI panel in _groupPanels)
            {
                panel.UnbindGroup(this);
            }
        }

        public void Lock(BasePanelUI locker)
        {
            // Destroyed lockers compare equal to null under Unity's equality, so they are pruned
            // first. A locker destroyed without unlocking therefore does not keep the view
            // disabled.
            RemoveNullLockers();

            // Each locker is stored once, so a single Unlock releases it even after repeated Lock
            // calls.
            if (!_lockers.Contains(locker))
            {
                _lockers.Add(locker);
            }
        }

        public void Unlock(BasePanelUI locker)
        {
            RemoveNullLockers();
            _lockers.Remove(locker);
        }

        private void RemoveNullLockers() =>
            _lockers.RemoveAll(x => x == null);
    }
}
