/*
 * Panel that is visible only while the car has a required, empty part slot that no change-part
 * task of the job targets. Setup unhooks the previous car, records the task-targeted slot
 * identifiers and subscribes to slot registration on the car's structure module. It also
 * subscribes to part attach and detach on every slot, and each of those events re-checks
 * visibility. When visibility flips, the owning LayoutGroupUI is refreshed and every parent layout
 * is rebuilt immediately, so neighbouring panels reflow in the same frame.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class MissingPartTrackerUI : MonoBehaviour, IGroupPanel
    {
        private readonly List<CarPartSlot> _slots = new List<CarPartSlot>();
        private readonly List<CarSlotIdentifier> _jobSlots = new List<CarSlotIdentifier>();
        /// <summary>
        /// Cached in Awake. GetComponentsInParent returns layouts on this object as well as on its
        /// ancestors.
        /// </summary>
        private LayoutGroup[] _layouts;
        private LayoutGroupUI _layoutGroup;
        private ICarStructureModule _carStructure;
        /// <summary>
        /// Set in Start. Setup refreshes immediately only after Start has run; before that, Start
        /// does the first refresh.
        /// </summary>
        private bool _started;

        private void Awake()
        {
            _layouts = GetComponentsInParent<LayoutGroup>();
        }

        private void Start()
        {
            _started = true;
            RefreshPanel();
        }

        private void OnDestroy()
        {
            Clear();
        }

        private void Clear()
        {
            if (_carStructure is not null)
            {
                _carStructure.OnSlotRegistered -= OnSlotRegistered;
                _carStructure.OnSlotUnregistered -= OnSlotUnregistered;
                _carStructure = null;
            }

            // Walks backwards because OnSlotUnregistered removes items from _slots during the
            // loop.
            for (int i = _slots.Count - 1; i >= 0; i--)
            {
                OnSlotUnregistered(_slots[i]);
            }

            _slots.Clear();
            _jobSlots.Clear();
        }

        public void Setup(JobData data)
        {
            Clear();
            var jobModule = data.Car.GetModule<ICarJobsModule>();
            _carStructure = data.Car.GetModule<ICarStructureModule>();
            foreach (var tracker in jobModule.TasksTrackers)
            {
                if (tracker is ChangePartTaskTracker changePartTask)
                {
                    // Slots that a change-part task targets; IsEmptySlotExists ignores these
                    // identifiers.
                    _jobSlots.Add(changePartTask.SlotIdentifier);
                }
            }

            _carStructure.OnSlotRegistered += OnSlotRegistered;
            _carStructure.OnSlotUnregistered += OnSlotUnregistered;
            foreach (CarPartSlot slot in _carStructure.Slots)
            {
                OnSlotRegistered(slot);
            }

            if (_started)
            {
                RefreshPanel();
            }
        }

        public void SetGroupParent(LayoutGroupUI layoutGroup)
        {
            _layoutGroup = layoutGroup;
        }

        private void OnSlotRegistered(CarPartSlot slot)
        {
            // The Contains check stops a slot that registers again from getting its handlers added
            // twice.
            if (!_slots.Contains(slot))
            {
                _slots.Add(slot);
                slot.OnPartAttached += RefreshPanel;
                slot.OnPartDetached += RefreshPanel;
            }
        }

        private void OnSlotUnregistered(CarPartSlot slot)
        {
            if (_slots.Remove(slot))
            {
                slot.OnPartAttached -= RefreshPanel;
                slot.OnPartDetached -= RefreshPanel;
            }
        }

        private void RefreshPanel(CarPartBehaviour carPart)
        {
            RefreshPanel();
        }

        private void RefreshPanel()
        {
            bool isIncompleteSlotExists = IsEmptySlotExists();

            // Work happens only on a change of state, so part events that leave visibility
            // unchanged skip the layout rebuilds.
            if (isIncompleteSlotExists != gameObject.activeSelf)
            {
                gameObject.SetActive(isIncompleteSlotExists);
                if (_layoutGroup != null)
                {
                    _layoutGroup.Refresh();
                }   
                
                // All layouts are marked first and then force-rebuilt, from this object outward
                // through its ancestors.
                foreach (var layout in _layouts)
                {
                    LayoutRebuilder.MarkLayoutForRebuild(layout.transform as RectTransform);
                }
                
                foreach (var layout in _layouts)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(layout.transform as RectTransform);
                }
            }
        }

        private bool IsEmptySlotExists()
        {
            foreach (var slot in _carStructure.Slots)
            {
                if (slot.IsRequired && !slot.IsOccupied &&
                    !_jobSlots.Exists(x => x == slot.Identifier))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
