/*
 * Runtime component for a car part placed in the world, extending the grab system with car
 * binding, nested slots and a quality value from 0 to 100. Awake runs Initialize once, which wires
 * the interaction filters and gives every internal slot this part as parent before initializing
 * it. Bind and Unbind push a car down to the internal slots and register the paintable with the
 * car's body module. Starting and stopping a grab cascade recursively through parts held in
 * occupied internal slots. Hover and interaction availability depend on the bound car's part
 * permissions, and having no car means no restriction.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Interactables.Outlines;
using Dalmelix.Save;
using PolymindGames;
using Toolbox;
using UnityEngine;
using UnityEngine.Events;
using static Dalmelix.GameMode;
using Player = PolymindGames.Player;

namespace Dalmelix.Vehicles
{
    public class CarPartBehaviour : Grabbable, IHoverable, IInteractableFilter
    {
        public CarPart Part;

        public List<CarPartSlot> InternalSlots = new();
        
        [field: SerializeField]
        public ToggleInteractable Interactable { get; set; }

        [field: SerializeField]
        public PaintableCarElement Paintable { get; set; }

        [Header("Interactions")]
        [SerializeField] private InteractionData _grabInteraction;

        [Header("Quality")]
        [SerializeField] private bool _displayQuality = true;
        [SerializeField] private float _quality = 100;

        [Header("Dismantling")]
        [SerializeField] private bool _isDemountable = true;

        private bool _isInitialized;

        public bool IsCarAttached => CarSlot != null;
        public bool IsPaintable => Paintable != null;
        public bool IsInteractable => Interactable != null;
        public bool IsOpened => IsInteractable && Interactable.IsActive;

        public Car Car { get; set; }
        
        public CarPartSlot CarSlot => Slot as CarPartSlot;
        public bool DisplayQuality => _displayQuality;
        public bool IsDemountable => _isDemountable;

        public event UnityAction<Car> CarBinded;
        public event UnityAction<float> QualityChanged;
        
        /// <summary>
        /// With no car the part is always hoverable; inside a car, either the interact permission
        /// or the demount permission is enough.
        /// </summary>
        public bool IsHoverable => Car == null || Car.HasInteraction(CarInteractions.CanPartsBeInteracted) || Car.HasInteraction(CarInteractions.CanPartsBeDemounted); 
        public string Title => Part.ShopName;
        public event UnityAction HoverableStateChanged;
        public event UnityAction<ICharacter> HoverStarted;
        public event UnityAction<ICharacter> HoverEnded;

        public float Quality
        {
            get => _quality;
            set
            {
                // Out-of-range values are clamped, so 120 becomes 100 and -5 becomes 0; both
                // events fire on every set, even when the value is unchanged.
                _quality = Mathf.Clamp(value, 0, 100);
                QualityChanged?.Invoke(_quality);
                HoverableStateChanged?.Invoke();
            }
        }

        public override bool InteractionEnabled
        {
            // The car permission check is combined with the base flag, so the part stays disabled
            // while a bound car grants neither permission, whatever the base flag says.
            get => (Car == null || Car.HasInteraction(CarInteractions.CanPartsBeDemounted) || Car.HasInteraction(CarInteractions.CanPartsBeInteracted)) && base.InteractionEnabled;
            set => base.InteractionEnabled = value;
        }

        protected override void Awake()
        {
            base.Awake();

            Initialize();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Releases slot bindings and the paintable registration before the object goes away,
            // but only while the part sits in a car slot.
            if (IsCarAttached)
            {
                Unbind();
            }
        }

        public void Initialize()
        {
            // The guard means repeated calls, such as an external call after Awake, do not add
            // filters or handlers a second time.
            if (_isInitialized) return;
            
            if (HoldersModule)
            {
                HoldersModule.Setup(this);
            }
            
            Interactable?.AddFilter(new MounterCarPartFilter(this));
            
            if (Interactable is IHoverable hoverable)
            {
                hoverable.HoverableStateChanged += () =>
                {
                    HoverableStateChanged?.Invoke();
                };
            }

            // Parents are bound on every slot first, so each slot already knows its owner when the
            // later loop initializes it.
            foreach (var slot in InternalSlots)
            {
                slot.BindParent(this);
            }

            if (IsInteractable)
            {
                // Registers this part's IsValid as a filter, which makes the interactable's own
                // actions depend on the car's interact permission.
                Interactable.AddFilter(this);
            }

            foreach (var slot in InternalSlots)
            {
                slot.Initialize();
            }

            _isInitialized = true;
        }

        public IEnumerable<InteractionData> GetInteractions()
        {
            // Evaluated lazily as an iterator. The grab entry needs both this part's flag and the
            // local player's grabbing handler to allow it, and the interactable's entries appear
            // only once the holders module reports the part mounted.
            var grabbingHandler = PolymindGames.Player.LocalPlayer.GetModule<IGrabbingHandler>();

            if (CanBeGrabbed && grabbingHandler.CanBeGrabbed(this))
                yield return _grabInteraction;

            if (IsInteractable && HoldersModule.IsMounted())
            {
                foreach (var interaction in Interactable.GetInteractions())
                    yield return interaction;
            }
        }

        public override bool TryGrab(IGrabbingHandler holder)
        {
            if (!CanBeGrabbed)
            {
                // A refused grab first shows the player what is blocking it.
                HighlightBlockers();
                return false;
            }

            // Leaving the slot and making sure a rigidbody exists lets the base grab move the part
            // physically.
            if (Slot != null) Slot.Detach();
            if (m_rigidbody == null) AddRigidBody();

            foreach (var slot in InternalSlots)
            {
                // If Car Part is in one of our sloty, they are grabbed too.
                if (slot.IsOccupied)
                {
                    slot.CarPart.OnParentGrab();
                }
            }

            return base.TryGrab(holder);
        }

        public override void OnStopGrab()
        {
            foreach (var slot in InternalSlots)
            {
                // If Car Part is in one of our sloty, they are released too.
                if (slot.IsOccupied)
                {
                    slot.CarPart.OnParentStopGrab();
                }
            }

            // Child parts are released before the base stop-grab runs on this part.
            base.OnStopGrab();
        }

        public void Bind(Car car)
        {
            Car = car;

            foreach (var slot in InternalSlots)
            {
                slot.BindCar(Car);
            }

            // The paintable is bound and registered only when the car provides a body module.
            if (Paintable != null && Car.TryGetModule<ICarBodyModule>(out var body))
            {
                Paintable.Bind(Car);
                body.RegisterPaintable(Paintable);
            }

            CarBinded?.Invoke(car);
        }

        public void Unbind()
        {
            if (Car == null) return;

            foreach (var slot in InternalSlots)
            {
                slot.UnbindCar();
            }

            if (Paintable != null && Car.TryGetModule<ICarBodyModule>(out var body))
            {
                Paintable.Unbind();
                body.UnregisterPaintable(Paintable);
            }

            // Car is cleared only after unregistering, because the body module lookup needs it;
            // listeners then receive null, meaning the part is unbound.
            Car = null;

            CarBinded?.Invoke(null);
        }

        public void MarkCarPossessed(bool isPossessed)
        {
            if (TryGetComponent<GrabbableLayerSetter>(out var layersSetter))
            {
                // Colliders are turned off while the car is possessed and turned back on when it
                // is released.
                layersSetter.SetCollidersState(!isPossessed);
            }

            foreach (var carPartSlot in InternalSlots)
            {
                carPartSlot.OnCarPossessed(isPossessed);
            }

            HoldersModule.OnCarPossessed(isPossessed);
        }

        public void HighlightBlockers()
        {
            if (!IsInsideSlot) return;

            // A blocked car slot blinks its blockers; otherwise the part's holders are highlighted
            // and any blockers preview on the car slot is switched off.
            if (IsCarAttached && CarSlot.IsBlocked())
            {
                CarSlot.BlinkBlockers();

                if (m_OutlineBehaviour is CarPartStateView carPartOutline)
                {
                    carPartOutline.BlinkAsChildBlocker();
                }
            }
            else
            {
                HoldersModule.HighlightHolders();

                if (m_OutlineBehaviour is CarPartStateView carPartOutline)
                {
                    carPartOutline.BlinkAsChildBlocker();
                }

                if (IsCarAttached)
                {
                    CarSlot.DisableBlockersPreview();
                }
            }
        }

        public void BlinkBlocking()
        {
            // Called when this part blocks another one, for example through a slot dependency.
            if (!IsInsideSlot) return;

            if (m_OutlineBehaviour is CarPartStateView carPartOutline)
            {
                carPartOutline.BlinkAsBlocker();
            }
        }

        protected override void OnHoverStarted(ICharacter character)
        {
            HoverStarted?.Invoke(character);
        }

        protected override void OnHoverEnded(ICharacter character)
        {
            HoverEnded?.Invoke(character);
        }
     
        /// <summary>
        /// Recurses through occupied internal slots, so a part nested two levels deep also gets its
        /// grab layers applied.
        /// </summary>
        private void OnParentGrab()
        {
            if (TryGetComponent<GrabbableLayerSetter>(out var grabbableLayerSetter))
            {
                grabbableLayerSetter.OnStartGrab();
            }
            
            foreach (var carPartSlot in InternalSlots)
            {
                if (carPartSlot.IsOccupied)
                {
                    carPartSlot.CarPart.OnParentGrab();
                }
            }
        }

        private void OnParentStopGrab()
        {
            if (TryGetComponent<GrabbableLayerSetter>(out var grabbableLayerSetter))
            {
                grabbableLayerSetter.OnStopGrab();
            }

            foreach (var carPartSlot in InternalSlots)
            {
                if (carPartSlot.IsOccupied)
                {
                    carPartSlot.CarPart.OnParentStopGrab();
                }
            }
        }

        public void SetCollidersState(bool state)
        {
            if (TryGetComponent<ICollidersSource>(out var colliderSource))
            {
                foreach (var collider in colliderSource.GetColliders())
                {
                    collider.enabled = state;
                }
            }
        }

        #region Slot Custom Interactions

        public bool IsValid(IInteractable interactable, ICharacter character)
        {
            // With no bound car every interaction passes; inside a car only the interact
            // permission counts, and the demount permission does not.
            return Car == null || Car.HasInteraction(CarInteractions.CanPartsBeInteracted);
        }

        #endregion
    }
}
