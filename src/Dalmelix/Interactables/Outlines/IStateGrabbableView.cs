/*
 * Drives the outline and the slot-bound view of a grabbable item. Awake hides the outline and
 * hands the grabbable to the view. While enabled, slot reach and removal events from the grabbable
 * point the view at the current slot's object or clear it. Hover and quest flags set through the
 * effect overrides are merged into the outline's visibility and colour by UpdateOutline. Two blink
 * routines take over the outline for a short span, and the stored flags are reapplied when it
 * ends. Saving and loading pass straight through to the view.
 */
using System.Collections.Generic;
using BlackboardSystem;
using DG.Tweening;
using PolymindGames;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables.Outlines
{
    /// <summary>
    /// T must be a class implementing IGrabbableStateSwitcher; it is the object that receives
    /// Setup, SetView and the save and load calls.
    /// </summary>
    public abstract class IStateGrabbableView<T> : IInteractableEffect
        where T : class, IGrabbableStateSwitcher
    {
        [SerializeField, FormerlySerializedAs("m_DefaultOutlineColor")] private BlackboardValue _defaultOutlineColor = new(AnyValue.ValueType.Color);
        [SerializeField, FormerlySerializedAs("m_QuestOutlineColor")] private BlackboardValue _questOutlineColor = new(AnyValue.ValueType.Color);
        [SerializeField] private BlackboardValue _blockingOutlineColor = new(AnyValue.ValueType.Color);
        [SerializeField] private BlackboardValue _partBlinkDuration = new(AnyValue.ValueType.Float);
        
        [SerializeField] private Grabbable _grabbable;
        [SerializeField] private T _view;
        [SerializeField] private EPOOutline.Outlinable _outlinable;

        /// <summary>
        /// While true, UpdateOutline does nothing, so hover or quest changes made during a blink
        /// are only stored and take effect when the blink ends.
        /// </summary>
        private bool m_IsBlinking;

        public T View => _view;
        public Grabbable Owner => _grabbable;

        public EPOOutline.Outlinable Outlinable => _outlinable;
        public bool IsQuest { get; private set; }
        public bool OutlinableVisible { get; private set; }


        protected virtual void Awake()
        {
            // Falls back to an Outlinable on the same GameObject when none was assigned in the
            // inspector.
            if (!_outlinable)
                _outlinable = GetComponent<EPOOutline.Outlinable>();
            
            _outlinable.OutlineParameters.Color = _defaultOutlineColor.GetValue<Color>();
            _outlinable.enabled = false;
            
            // Setup runs in Awake so the view is prepared before Start and the slot events call
            // SetView.
            _view.Setup(Owner);
        }

        protected virtual void Start()
        {
            if (_grabbable != null)
                _view.SetView(_grabbable.Slot?.gameObject);
        }

        protected virtual void OnEnable()
        {
            // Subscribing in OnEnable and removing the same handlers in OnDisable keeps slot
            // events from reaching a disabled component.
            if (_grabbable != null)
            {
                _grabbable.SlotReached += OnSlotReached;
                _grabbable.SlotRemoved += OnSlotRemoved;
            }
        }

        protected virtual void OnDisable()
        {
            if (_grabbable != null)
            {
                _grabbable.SlotReached -= OnSlotReached;
                _grabbable.SlotRemoved -= OnSlotRemoved;
            }
        }

        protected virtual void OnSlotRemoved()
        {
            _view.SetView(null);
        }

        protected virtual void OnSlotReached()
        {
            UpdateView();
        }

        public void UpdateView()
        {
            _view.SetView(_grabbable.Slot?.gameObject);
        }

        public override void EnableEffect()
        {
            OutlinableVisible = true;
            UpdateOutline();
        }

        public override void MarkQuestItem(bool state)
        {
            IsQuest = state;
            UpdateOutline();
        }

        public override void DisableEffect()
        {
            OutlinableVisible = false;
            UpdateOutline();
        }


        /// <summary>
        /// Ignored while any blink is running. The outline switches to the blocking colour with
        /// DilateShift already at 1, so the first tween holds that width for one part duration, and
        /// the second shrinks it to 0. Only after both does the flag clear and the hover and quest
        /// state get reapplied.
        /// </summary>
        public void BlinkAsBlocker()
        {
            if (m_IsBlinking)
                return;

            m_IsBlinking = true;
            Outlinable.enabled = true;
            Outlinable.OutlineParameters.DilateShift = 1f;
            Outlinable.OutlineParameters.Color = _blockingOutlineColor.GetValue<Color>();

            Outlinable.OutlineParameters.DODilateShift(1f, _partBlinkDuration.GetValue<float>()).OnComplete(() =>
            {
                Outlinable.OutlineParameters.DODilateShift(0f, _partBlinkDuration.GetValue<float>())
                    .OnComplete(() =>
                    {
                        m_IsBlinking = false;
                        UpdateOutline();
                    });
            });
        }

        /// <summary>
        /// Ignored while any blink is running; it hides the outline rather than recolouring it.
        /// </summary>
        public void BlinkAsChildBlocker()
        {
            if (m_IsBlinking)
                return;

            m_IsBlinking = true;
            Outlinable.enabled = false;
            Outlinable.OutlineParameters.DilateShift = 0f;

            // The outline stays hidden for the same total span as BlinkAsBlocker. Afterwards the
            // current hover and quest state is reapplied.
            this.InvokeAction(2f * _partBlinkDuration.GetValue<float>(), () =>
            {
                m_IsBlinking = false;
                // The outline is enabled here only when hovered; UpdateOutline then also turns it
                // on for a quest item.
                if (OutlinableVisible)
                    Outlinable.enabled = true;
                Outlinable.OutlineParameters.DilateShift = 1f;
                UpdateOutline();
            });
        }

        /// <summary>
        /// Shown when the item is a quest item or hovered. Hover wins on colour: with IsQuest true
        /// and OutlinableVisible false the quest colour is used, and as soon as hover starts the
        /// default colour replaces it.
        /// </summary>
        private void UpdateOutline()
        {
            if (m_IsBlinking)
                return;
            
            _outlinable.enabled = IsQuest || OutlinableVisible;
            _outlinable.OutlineParameters.Color = OutlinableVisible ? _defaultOutlineColor.GetValue<Color>() : _questOutlineColor.GetValue<Color>();
        }
        
        public List<object[]> SaveState()
        {
            return View.SaveState();
        }

        public void LoadState(List<object[]> saveData)
        {
            View.LoadState(saveData);
        }
    }
}
