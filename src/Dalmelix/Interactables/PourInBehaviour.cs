/*
 * Acts as a target that a held fluid can be poured into. While the local player holds an IPourable
 * item and the container has room, it shows pouring visuals, enables interaction colliders and
 * accepts incoming fluid. Grab events from the event bus switch it on, and a drop listener
 * registered only at that moment switches it off. Hover calls are relayed to listeners, and
 * container changes or state switches raise HoverableStateChanged so displays can refresh.
 */
using Dalmelix.Fluids;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Stations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables
{
    public class PourInBehaviour : MonoBehaviour, IPourInContainer
    {
        [SerializeField] private LocalizedString _title;
        [SerializeField] private Sprite _icon;
        [SerializeField] private PolymindGames.InteractionData _pourIninteraction;
        
        [SerializeField] private FluidContainerBehaviour _container;

        /// <summary>
        /// Values saved under the old field name still load into this field.
        /// </summary>
        [FormerlySerializedAs("_isActive")]
        [SerializeField] private bool _isPourable = true;
        [SerializeField] protected Transform _pouringPoint;
        [SerializeField] protected GameObject _pouringVisuals;
        [SerializeField] private Collider[] _interactionColliders;

        private IEventBus _eventBus;

        #region Hoverable

        public event UnityAction<PolymindGames.ICharacter> HoverStarted;
        public event UnityAction<PolymindGames.ICharacter> HoverEnded;
        public event UnityAction HoverableStateChanged;
        
        public virtual bool IsHoverable { get; } = true;

        #endregion

        #region Interface
        
        /// <summary>
        /// An unset localized string yields an empty title instead of a lookup.
        /// </summary>
        public string Title => !_title.IsEmpty ? _title.GetLocalizedString() : string.Empty;
        public Sprite Icon => _icon;
        public IFluidContainer Container => _container;
        
        /// <summary>
        /// Checked at grab time and on every PourIn; if the container fills later, only a hover
        /// refresh is raised and the visuals stay shown.
        /// </summary>
        public bool CanBePourIn => IsPourable && !_container.IsFull;
        public Transform PouringPoint => _pouringPoint;

        #endregion

        public bool IsEnabled { get; set; }

        public bool IsPourable
        {
            get => _isPourable;
            set
            {
                if (_isPourable == value) return;
                _isPourable = value;

                // Turning pouring off while an item is held acts like a drop, and turning it on
                // re-runs the grab check for whatever the player already holds.
                if (!_isPourable)
                {
                    if (IsEnabled && PolymindGames.Player.LocalPlayer != null && PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holding) && holding.IsHolding)
                    {
                        OnHoldableDrop(holding.Holding);
                    }
                }
                else
                {
                    if (PolymindGames.Player.LocalPlayer != null && PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holding) && holding.IsHolding)
                    {
                        OnHoldableGrab(holding.Holding);
                    }
                }
            }
        }
        
        protected virtual void OnEnable()
        {
            // Awake runs before OnEnable, so _eventBus is already set when this registers.
            _eventBus.Register<GrabHoldableEvent>(OnHoldableGrab);
            _container.OnAmountChanged += OnContainerAmountChanged;

            // Covers an item that was held before this component was enabled, which no grab event
            // would report.
            if (PolymindGames.Player.LocalPlayer != null && PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holding) && holding.IsHolding)
            {
                OnHoldableGrab(holding.Holding);
            }
        }

        protected virtual void OnDisable()
        {
            _eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);
            _container.OnAmountChanged -= OnContainerAmountChanged;
            // Runs the drop path with no item to clear the visuals, colliders and drop listener;
            // it does nothing when not enabled.
            OnHoldableDrop((IHoldable)null);
        }

        protected virtual void Awake()
        {
            GameplayManager.GetManager(out _eventBus);
            // Starts hidden and non-interactable until a suitable grab turns it on.
            IsEnabled = false;
            _pouringVisuals.SetActive(false);
            _interactionColliders.ForEach(x=>{x.enabled = false;});
        }

        public virtual System.Collections.Generic.IEnumerable<PolymindGames.InteractionData> GetInteractions()
        {
            yield return _pourIninteraction;
        }

        public void PourIn(Fluid fluid)
        {
            // Fluid is ignored, not queued, when pouring is off or the container is full.
            if (!CanBePourIn) return;
            
            _container.Add(fluid);
        }

        public bool CanBePouringIn(IHoldable holdable)
        {
            // Both the item type and the container state must pass.
            return holdable is IPourable && CanBePourIn;
        }        

        private void OnContainerAmountChanged()
        {
            RequestHoverStateUpdate();
        }

        private void OnHoldableGrab(GrabHoldableEvent ctx)
        {
            OnHoldableGrab(ctx.Holdable);
        }

        private void OnHoldableGrab(IHoldable holdable)
        {
            if (!IsPourable) return;
            
            if (CanBePouringIn(holdable))
            {
                IsEnabled = true;
                _pouringVisuals.SetActive(true);
                _interactionColliders.ForEach(x=>{x.enabled = true;});
                
                // The drop listener exists only while enabled, and OnHoldableDrop removes it.
                _eventBus.Register<DropHoldableEvent>(OnHoldableDrop);
            }

            RequestHoverStateUpdate();
        }

        private void OnHoldableDrop(DropHoldableEvent ctx)
        {
            OnHoldableDrop(ctx.Holdable);
        }
        
        private void OnHoldableDrop(IHoldable holdable)
        {
            // This guard lets OnDisable and the IsPourable setter call the drop path without
            // repeating the teardown.
            if (!IsEnabled) return;

            IsEnabled = false;
            _pouringVisuals.SetActive(false);
            _interactionColliders.ForEach(x=>{x.enabled = false;});
            
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);
            
            RequestHoverStateUpdate();
        }

        private void RequestHoverStateUpdate()
        {
            HoverableStateChanged?.Invoke();
        }

        public virtual void OnHoverStart(PolymindGames.ICharacter character)
        {
            HoverStarted?.Invoke(character);
        }

        public virtual void OnHoverEnd(PolymindGames.ICharacter character)
        {
            HoverEnded?.Invoke(character);
        }
    }
}
