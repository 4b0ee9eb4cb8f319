/*
 * A two-state holder that a workshop tool flips between mounted and demounted, tweening the view
 * with DOTween between its local origin and a hidden pose and raising events as it goes. Use is
 * gated in three ways: every registered filter must be active, the clip must not be rusted, and a
 * cooldown measured in Time.timeSinceLevelLoad must have passed. Setup places the view instantly
 * from a progress value and marks the clip initialized. SaveState and LoadState round-trip the
 * mounted and rusted flags through an object array, and LoadState goes through Setup and the
 * IsRusted setter so listeners are notified.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using PolymindGames;
using PolymindGames.InventorySystem;
using PolymindGames.InputSystem.Behaviours;

namespace Dalmelix.Interactables
{
    public class Clip : MonoBehaviour, IToolInteractable, IHolder, IRustable
    {
        /// <summary>
        /// The transform that moves; the mounted pose is local zero position and identity rotation,
        /// and the demounted pose comes from _hidenPosition.
        /// </summary>
        [SerializeField] private Transform _view;
        [SerializeField] private Transform _hidenPosition;

        /// <summary>
        /// Seconds each move and rotate tween takes.
        /// </summary>
        [SerializeField] private float _lerpingDuration = .4f;
        /// <summary>
        /// Minimum seconds between accepted uses; a use at t = 3.0 with the default 0.5 blocks
        /// further toggles until t = 3.5.
        /// </summary>
        [SerializeField] private float _interactionDelay = .5f;

        [SerializeField] private List<Collider> _interactionTriggers = new List<Collider>();

        [Space]
        [SerializeField, DataReferenceDetails(HasIcon = true, HasLabel = true)]
        private List<DataIdReference<ItemDefinition>> _requiredTool = null;

        [Header("Rust")]
        [SerializeField] private bool _isRusted = false;

        [SerializeField] private Transform _rustRemoveTransform = null;

        /// <summary>
        /// Added and removed by other components through AddFilter and RemoveFilter; interaction
        /// needs every one of them to report active.
        /// </summary>
        private readonly List<IHolderStateFilter> _filters = new List<IHolderStateFilter>();

        /// <summary>
        /// Absolute time since level load after which Use may toggle again.
        /// </summary>
        private float _nextInteractionTime = 0f;
        /// <summary>
        /// Ensures HoverExit is raised only after a HoverEnter was actually raised.
        /// </summary>
        private bool _isHovered = false;

        public bool IsMounted { get; private set; } = false;
        public bool IsDemounted => !IsMounted;
        public bool WasUsed { get; private set; } = false;
        /// <summary>
        /// Binary, unlike a continuous fastener: fully mounted gives 1 and anything else gives 0.
        /// </summary>
        public float Quality => IsMounted ? 1f : 0f;

        public bool IsInitialized { get; private set; } = false;
        public Grabbable Owner { get; private set; }

        public event UnityAction Initialized = null;
        public event UnityAction HoverEnter = null;
        public event UnityAction HoverExit = null;

        public event UnityAction Mounted = null;
        public event UnityAction Demounted = null;
        public event UnityAction<float> Moved = null;
        public event UnityAction Blinking = null;

        public event UnityAction<bool> RustChanged = null;

        /// <summary>
        /// The setter stores the flag but raises RustChanged only in play mode, so editing it in
        /// the editor fires no events.
        /// </summary>
        public bool IsRusted
        {
            get => _isRusted;
            set
            {
                _isRusted = value;
                if (Application.isPlaying)
                    UpdateRustState();
            }
        }

        public Transform RustRemoveTransform => _rustRemoveTransform;

        //----------------------------------------------------------------------------------------//

        public void Bind(Grabbable owner)
        {
            Owner = owner;
        }

        public void AddFilter(IHolderStateFilter filter)
        {
            _filters.Add(filter);
        }
        public void RemoveFilter(IHolderStateFilter filter)
        {
            _filters.Remove(filter);
        }

        public void Setup(float progress)
        {
            // Progress above one half counts as mounted: 0.5 leaves the clip demounted and 0.51
            // mounts it.
            IsMounted = progress > .5f;
            if(IsMounted)
            {
                // Poses are applied instantly here, without tweens; the hidden pose copies
                // _hidenPosition's world position and rotation.
                _view.localPosition = Vector3.zero;
                _view.localRotation = Quaternion.identity;
            }
            else
            {
                _view.position = _hidenPosition.position;
                _view.rotation = _hidenPosition.rotation;
            }

            // Initialized is raised only after the view has its pose, so listeners read a
            // consistent state.
            IsInitialized = true;

            Initialized?.Invoke();
        }
        public void SetView(bool isVisible)
        {
            _view.gameObject.SetActive(isVisible);
        }

        public void BlinkBlocking()
        {
            Blinking?.Invoke();
        }
        public void SetTriggerState(bool enable)
        {
            // Enables or disables every collider in the list together.
            _interactionTriggers.ForEach(x => x.enabled = enable);
        }

        public bool InteractionEnabled
        {
            get
            {
                // With no filters registered the loop is skipped and interaction is enabled.
                foreach (var filter in _filters)
                {
                    if (!filter.IsActive(this))
                        return false;
                }

                return true;
            }
        }
        public bool IsToolValid(WorkshopTool tool)
        {
            // A tool without an IItemIdentifier component is never valid.
            if (tool.TryGetComponent(out IItemIdentifier identifier) == false)
                return false;

            return _requiredTool.Exists(x => identifier.Has(x));
        }

        public bool CanBeUsed(WorkshopTool tool)
        {
            return InteractionEnabled && IsToolValid(tool);
        }

        /// <summary>
        /// Use checks filters, rust and the cooldown but not the tool's identity; CanBeUsed is
        /// where IsToolValid applies.
        /// </summary>
        public bool Use(WorkshopTool tool, UseAction useAction)
        {
            if (InteractionEnabled == false)
                return false;
            
            if (IsRusted)
                return false;
            
            if (Time.timeSinceLevelLoad >= _nextInteractionTime)
            {
                // The cooldown is armed before toggling, so the next Use within _interactionDelay
                // returns false.
                _nextInteractionTime = Time.timeSinceLevelLoad + _interactionDelay;
                Toggle();
                return true;
            }

            return false;
        }

        public void OnHoverEnter(WorkshopTool tool)
        {
            // Filters are checked first, and CanBeUsed then checks them again together with the
            // tool.
            if (InteractionEnabled == false)
                return;

            if (CanBeUsed(tool))
            {
                _isHovered = true;
                HoverEnter?.Invoke();
            }
        }
        public void OnHoverExit(WorkshopTool tool)
        {
            // Ignores exits that had no matching accepted enter.
            if (_isHovered == false)
                return;

            _isHovered = false;
            HoverExit?.Invoke();
        }

        //----------------------------------------------------------------------------------------//

        [ContextMenu("Toggle")]
        private void Toggle()
        {
            // Any toggle, in either direction, marks the clip as used.
            WasUsed = true;
            IsMounted = !IsMounted;

            // Reset stopping animations if any.
            _view.DOKill();

            // Lerp.
            if (IsMounted)
            {
                // The tweens only start here; Moved and Mounted fire at once with the end value 1,
                // not when the motion finishes.
                _view.DOLocalMove(Vector3.zero, _lerpingDuration);
                _view.DOLocalRotate(Vector3.zero, _lerpingDuration);
                Moved?.Invoke(1f);
                Mounted?.Invoke();
            }
            else
            {
                // The tween targets _hidenPosition's local values, while Setup copies its world
                // pose.
                _view.DOLocalMove(_hidenPosition.localPosition, _lerpingDuration);

                // Prevent the point when demounting the clip in the middle of
                // rotation lerping causing local rotation to become euler (0,0,0)
                _view.DOLocalRotateQuaternion(_hidenPosition.localRotation, _lerpingDuration)
                    .OnComplete(() => { });

                // Moved reports the end value 0 before Demounted fires, mirroring the mounted
                // branch.
                Moved?.Invoke(0f);
                Demounted?.Invoke();
            }
        }

        private void UpdateRustState()
        {
            RustChanged?.Invoke(IsRusted);
        }
        /// <summary>
        /// Goes through the property setter, so RustChanged fires in play mode.
        /// </summary>
        private void MakeRusted()
        {
            IsRusted = true;
        }

        /// <summary>
        /// Index 0 holds the mounted flag and index 1 the rusted flag; LoadState reads them in the
        /// same order.
        /// </summary>
        public object[] SaveState() => new object[] { IsMounted, IsRusted };
        public void LoadState(object[] data)
        {
            // Null or empty data leaves the current state untouched.
            if (data == null || data.Length == 0)
                return;

            for (int i = 0; i < data.Length; i++)
            {
                // Each index is handled on its own; entries of the wrong type are skipped and
                // entries past index 1 are ignored.
                switch (i)
                {
                    case 0: // Mounted
                        // The flag becomes progress 1 or 0, which Setup's one-half threshold maps
                        // back to mounted or demounted and applies instantly.
                        if (data[i] is bool mounted)
                            Setup(mounted ? 1f : 0f);
                        break;
                    case 1:
                        // The setter raises RustChanged in play mode.
                        if (data[i] is bool rusted)
                            IsRusted = rusted;

                        break;
                }
            }
        }

        //----------------------------------------------------------------------------------------//

        GameObject IBehaviour.gameObject => gameObject;
        /// <summary>
        /// Explicit IBehaviour members forward to the component's own gameObject and transform.
        /// </summary>
        Transform IBehaviour.transform => transform;
    }
}
