/*
 * Acts as a socket on a car, or inside another car part, that holds at most one CarPartBehaviour
 * and works with the grabbing system. Awake gets the event bus and view and hides the trigger.
 * Start and Initialize seat the scene-authored default part unless a save is loading, and BindCar
 * and UnbindCar register the slot with the car's structure module and pass the car binding on to
 * the seated part. While the slot is active it listens for the player grabbing and dropping
 * objects, and shows its preview and trigger only when the held object could be attached. Attach
 * and Detach move parts in and out, and LoadState restores a saved part by its save reference ID.
 */
using System;
using DG.Tweening;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Placeables;
using System.Runtime.CompilerServices;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using PolymindGames.ProceduralMotion;
using Dalmelix.Quests;
using PolymindGames;
using Object = UnityEngine.Object;

namespace Dalmelix.Vehicles
{
    public class CarPartSlot : MonoBehaviour, ICarComponent, IGrabbableSlot, IBehaviour, IQuestItem
    {
        /// <summary>
        /// Switched by SetTriggersState. It is hidden in Awake, after an attach and on
        /// deactivation, and shown again on Detach and ActivateSlot.
        /// </summary>
        [SerializeField] private GameObject m_Trigger;

        [SerializeField] 
        private bool m_IsActive = true;

        /// <summary>
        /// Forwards to the OnPartInserted UnityEvent, so code subscribers and inspector listeners
        /// are raised together.
        /// </summary>
        public event UnityAction<CarPartBehaviour> OnPartAttached
        {
            add => OnPartInserted.AddListener(value);
            remove => OnPartInserted.RemoveListener(value);
        }

        public event UnityAction<CarPartBehaviour> OnPartDetached
        {
            add => OnPartRemoved.AddListener(value);
            remove => OnPartRemoved.RemoveListener(value);
        }

        [field: SerializeField]
        public CarSlotIdentifier Identifier { get; private set; }

        [Header("Default")]
        [SerializeField] 
        private CarPartBehaviour _defaultAttached;

        [Space]
        [SerializeField] 
        private bool _removePartIfNotMounted;

        [Tooltip("Slots that this part is depend on, slot is inactive as long as parent slots are not mounted")]
        [SerializeField]
        private SlotDependencies m_Required = new SlotDependencies();
        
        [Tooltip("Slots that will be enabled when this part is mounted, and this part is disabled as long as childs ar mounted")]
        [SerializeField]
        private SlotDependencies m_Blockers = new SlotDependencies();
        
        [Header("Attachments")]
        [SerializeField] 
        private AttachmentsSource _attachments = new AttachmentsSource();

        [Serializable]
        private class AttachmentsSource : ValueSource<CarPart, Transform>
        {
        }

        /// <summary>
        /// OnPartInserted is raised only when the inserted part reports SlotReached, or straight
        /// away by AttachAfterLoad. OnPartRemoved is raised at the end of Detach, after Detached.
        /// </summary>
        public UnityEvent<CarPartBehaviour> OnPartInserted;
        public UnityEvent<CarPartBehaviour> OnPartRemoved;

        /// <summary>
        /// Attached is raised synchronously inside Attach, before the part has reached the slot.
        /// </summary>
        public event UnityAction<IGrabbable> Attached;
        public event UnityAction<IGrabbable> Detached;

        public event UnityAction<Car> OnSlotBinded;
        public event UnityAction<Car> OnSlotUnbinded;

        public event UnityAction Initialized;

        public bool IsRequired
        {
            get { return Identifier != null && Identifier.IsRequired; }
        }

        public bool IsOccupied
        {
            get { return CarPart != null; }
        }

        public bool IsInternalSlot
        {
            get { return ParentPart != null; }
        }

        public bool HadOriginalPart
        {
            // The ID starts at -1 and is set in Start from the save reference manager, or by
            // LoadState. DestroyPart resets it, so any value above zero counts as having had an
            // original part.
            get { return _defaultAttachedReferenceID > 0; }
        }

        public bool IsAttachedPartOriginal
        {
            // Compares save reference IDs, so an identical but different part instance does not
            // count as the original.
            get { return IsOccupied && ES3Internal.ES3ReferenceMgrBase.Current.Get(CarPart) == _defaultAttachedReferenceID; }
        }

        public bool IsActive
        {
            get => m_IsActive;
            set
            {
                // Returning on an unchanged value keeps the bus handlers from being registered
                // twice.
                if (m_IsActive == value) return;

                m_IsActive = value;
                if (m_IsActive)
                {
                    _eventBus.Register<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
                    _eventBus.Register<DropGrabbableEvent>(OnPlayerDropGrabbable);

                    // Replays a grab that is already in progress, so the preview can appear at
                    // once instead of waiting for the next grab event.
                    if (PolymindGames.Player.LocalPlayer.TryGetModule(out IGrabbingHandler grabbingHandler) && grabbingHandler.IsHolding)
                        OnPlayerGrabGrabbable(grabbingHandler.HoldingGrabbable);
                }
                else
                {
                    DeactivateSlot();
                    _eventBus.Unregister<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
                    _eventBus.Unregister<DropGrabbableEvent>(OnPlayerDropGrabbable);
                }
            }
        }

        public Car Car { get; private set; }
        public bool IsInitialized { get; private set; }

        public CarPartBehaviour CarPart { get; private set; }
        public CarPartSlotView View { get; private set; }

        public CarPartBehaviour ParentPart { get; private set; }

        protected IEventBus _eventBus;
        protected ICarDrivingModule m_DrivingModule;

        /// <summary>
        /// -1 means no original part has been recorded.
        /// </summary>
        private long _defaultAttachedReferenceID = -1;

        public SlotDependencies Required => m_Required;

        public SlotDependencies Blockers => m_Blockers;

        protected virtual void Awake()
        {
            GameplayManager.GetManager(out _eventBus);
            
            View = GetComponent<CarPartSlotView>();
            SetTriggersState(false);

            // When a save is loading, the scene-authored default part is destroyed, with its
            // saveDestroyed flag turned off first. The seated part then comes back through
            // LoadState.
            if (GameplayManager.IsLoading && _defaultAttached != null)
            {
                if(_defaultAttached.TryGetComponent(out ES3AutoSave saveable))
                    saveable.saveDestroyed = false;
                Destroy(_defaultAttached.gameObject);
                _defaultAttached = null;
            }
        }

        private void Start()
        {
            // While loading, Start is skipped and LoadState supplies the slot's state instead.
            if (GameplayManager.IsLoading)
                return;
            
            if (!IsInitialized)
                Initialize();
            
            // Runs after Initialize has seated the default part, so the recorded ID is that part's
            // ID.
            if (IsOccupied)
                _defaultAttachedReferenceID = ES3Internal.ES3ReferenceMgrBase.Current.Get(CarPart);
        }

        private void OnEnable()
        {
            // Registers only while active, but OnDisable always unregisters, whatever the active
            // state.
            if (IsActive)
            {
                _eventBus.Register<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
                _eventBus.Register<DropGrabbableEvent>(OnPlayerDropGrabbable);
            }
        }

        private void OnDisable()
        {
            _eventBus.Unregister<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
            _eventBus.Unregister<DropGrabbableEvent>(OnPlayerDropGrabbable);
        }

        private void OnDestroy()
        {
            if (Car != null)
                UnbindCar();
        }

        #region Attach / Detach

        /// <summary>
        /// Idempotent. The default part is seated directly, skipping Attach's checks, its events
        /// and the SlotReached subscription.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
                return;

            if (!GameplayManager.IsLoading && _defaultAttached != null)
            {
                CarPart = _defaultAttached;
                CarPart.Initialize();
                CarPart.OnSlotInserted(this);
            }

            // Works in either call order: a car bound before Initialize gets its deferred
            // registration here, and BindCar runs OnCarBind itself once the slot is initialized.
            if (Car != null)
                OnCarBind();

            IsInitialized = true;
            Initialized?.Invoke();
        }

        public virtual void BindCar(Car car)
        {
            // A second car is ignored while one is bound, so UnbindCar has to run first.
            if (Car != null)
                return;

            Car = car;

            if (IsInitialized)
                OnCarBind();

            OnSlotBinded?.Invoke(car);

            if (Car.TryGetModule(out m_DrivingModule))
                m_DrivingModule.PossessedChanged += OnCarPossessChanged;
        }

        /// <summary>
        /// Reverses BindCar and raises OnSlotUnbinded with the old car before the reference is
        /// cleared.
        /// </summary>
        public virtual void UnbindCar()
        {
            if (Car == null)
                return;

            if (Car.TryGetModule(out ICarStructureModule carStructureModule))
                carStructureModule.UnregisterSlot(this);

            if (IsOccupied)
                CarPart.Unbind();

            OnSlotUnbinded?.Invoke(Car);

            if (m_DrivingModule != null)
                m_DrivingModule.PossessedChanged -= OnCarPossessChanged;

            Car = null;
            m_DrivingModule = null;
        }

        /// <summary>
        /// Applies only when _removePartIfNotMounted is set. For example, a part that is seated but
        /// has no holder mounted is detached as soon as the player takes control of the car, when
        /// IsPossessed turns true.
        /// </summary>
        private void OnCarPossessChanged()
        {
            if (m_DrivingModule == null) return;

            if (!IsOccupied || !_removePartIfNotMounted) return;
            if (CarPart.HoldersModule.IsAnyHolderMounted()) return;

            if (m_DrivingModule.IsPossessed)
                Detach();
        }

        public Transform GetAttachPoint(IGrabbable grabbable)
        {
            // Car parts get the transform stored for their CarPart type; any other grabbable gets
            // the default transform.
            if (grabbable as CarPartBehaviour is { } carPart)
                return _attachments.Find(carPart.Part);

            return _attachments.Default;
        }

        public void OnHoverStart(IGrabbingHandler handler, IGrabbable grabbable)
        {
            if (IsOccupied || !CanBeAttached(grabbable))
                View.SetHovered(false);
            else
                View.SetHovered(true);
        }

        public void OnHoverStop(IGrabbingHandler handler, IGrabbable grabbable)
        {
            View.SetHovered(false);
        }

        public bool Attach(IGrabbable grabbable)
        {
            // The == null check also catches Unity objects that have been destroyed.
            if (grabbable is not CarPartBehaviour carPart || carPart == null)
                return false;

            // Uses the part-level overload, so the car's CanPartsBeDemounted interaction is not
            // checked here.
            if (!CanBeAttached(carPart.Part))
                return false;

            CarPart = carPart;
            CarPart.OnSlotInserted(this);
            // OnPartInserted waits until the part reports reaching the slot. Detach removes this
            // subscription.
            CarPart.SlotReached += OnSlotReached;

            if (Car != null)
                CarPart.Bind(Car);
            else
                CarPart.Unbind();

            View.SetOccupied(true);
            View.DisablePreview();
            SetTriggersState(false);
            
            Attached?.Invoke(CarPart);

            return true;
        }

        private void OnSlotReached()
        {
            OnPartInserted?.Invoke(CarPart);
        }

        public IGrabbable Detach()
        {
            // Returns null when the slot is empty.
            if (!IsOccupied) return null;

            var carPart = CarPart;
            
            CarPart.SlotReached -= OnSlotReached;

            // Stops the part's running tweens without completing them, so no tween keeps moving it
            // back into the slot after it is unparented.
            CarPart.transform.DOKill(false);
            CarPart.transform.SetParent(null);
            CarPart.OnSlotRemoved(this);
            CarPart.Unbind();
            CarPart = null;
            
            View.SetOccupied(false);
            // Checks again whether the item the player is holding now fits the empty slot.
            UpdatePreview();

            SetTriggersState(true);
            
            Detached?.Invoke(carPart);
            OnPartRemoved?.Invoke(carPart);

            return carPart;
        }

        #endregion

        #region Dependency

        public virtual bool IsBlocked()
        {
            return !m_Blockers.IsValid(this);
        }

        /// <summary>
        /// Setting a parent makes IsInternalSlot true and changes IsPartValid to check car
        /// compatibility through the parent part.
        /// </summary>
        public virtual void BindParent(CarPartBehaviour parent)
        {
            ParentPart = parent;
        }
        #endregion

        /// <summary>
        /// Expects Car to be non-null; both callers check this first.
        /// </summary>
        private void OnCarBind()
        {
            if(Car.TryGetModule(out ICarStructureModule carStructureModule))
                carStructureModule.RegisterSlot(this);
            
            if(IsOccupied)
                CarPart.Bind(Car);
        }

        #region Matching

        public virtual bool CanBeAttached(CarPart part)
        {
            return !IsOccupied && IsPartValid(part) && !AreRequiredBlocking();

        }

        /// <summary>
        /// The slot identifier must match first. With a car, the part must match the car's
        /// identifier; without one, it must be compatible with the parent part, so a slot with
        /// neither a car nor a parent accepts nothing.
        /// </summary>
        private bool IsPartValid(CarPart part)
        {
            if (!part.IsSlotMatching(Identifier))
                return false;

            if (Car != null)
                return part.IsCarMatching(Car.Identifier);

            return ParentPart != null && ParentPart.Part.HasMatchingCars(part);
        }

        public bool CanBeAttached(IGrabbable grabbable)
        {
            // If the car lacks the CanPartsBeDemounted interaction, nothing can be attached
            // through grabbing.
            if (Car != null && !Car.HasInteraction(CarInteractions.CanPartsBeDemounted))
                return false;

            if (IsOccupied) return false;

            return grabbable.gameObject.TryGetComponent<CarPartBehaviour>(out var part) &&
                   CanBeAttached(part.Part);
        }

        /// <summary>
        /// Both mount queries return false when the slot is empty.
        /// </summary>
        public bool IsAnyHolderMounted()
        {
            return IsOccupied && CarPart.HoldersModule.IsAnyHolderMounted();
        }

        public bool IsMounted()
        {
            return IsOccupied && CarPart.HoldersModule.IsMounted();
        }

        #endregion

        private void SetTriggersState(bool enabled)
        {
            m_Trigger.SetActive(enabled);
        }

        private void UpdatePreview()
        {
            PolymindGames.Player player = PolymindGames.Player.LocalPlayer;
            // Skips the update when there is no local player or it is not initialized yet.
            if (player == null || !player.IsInitialized) return;

            IGrabbingHandler grabbingHandler = player.GetModule<IGrabbingHandler>();
            if (grabbingHandler.IsHolding)
                OnPlayerGrabGrabbable(grabbingHandler.HoldingGrabbable);
        }

        protected virtual void ActivateSlot()
        {
            View.EnablePreview();
            SetTriggersState(true);
        }

        protected virtual void DeactivateSlot()
        {
            View.DisablePreview();
            SetTriggersState(false);
        }

        /// <summary>
        /// True when m_Required.IsValid reports false for this slot. CanBeAttached refuses parts in
        /// that case.
        /// </summary>
        public bool AreRequiredBlocking()
        {
            return !m_Required.IsValid(this);
        }
        
        public void BlinkBlockers()
        {
            m_Blockers.BlinkBlocking(this);
        }

        public void DisableBlockersPreview()
        {
            m_Blockers.DisablePreview(this);
        }

        #region Events

        private void OnPlayerGrabGrabbable(GrabGrabbableEvent ctx) =>
            OnPlayerGrabGrabbable(ctx.Grabbable);

        private void OnPlayerGrabGrabbable(IGrabbable grabbable)
        {
            if (!IsOccupied && CanBeAttached(grabbable))
                ActivateSlot();
        }

        private void OnPlayerDropGrabbable(DropGrabbableEvent ctx) =>
            OnPlayerDropGrabbable(ctx.Grabbable);

        /// <summary>
        /// Deactivates on every drop, whatever object was dropped.
        /// </summary>
        private void OnPlayerDropGrabbable(IGrabbable grabbable)
        {
            DeactivateSlot();
        }

        #endregion

        /// <summary>
        /// Clears the original-part record, so HadOriginalPart turns false. Detach's events are
        /// raised before the GameObject is destroyed.
        /// </summary>
        public void DestroyPart()
        {
            if (!IsOccupied)
                return;

            _defaultAttached = null;
            _defaultAttachedReferenceID = -1;
            
            Destroy(Detach().gameObject);
        }

        public virtual void OnCarPossessed(bool isPossessed)
        {
            // The trigger is hidden whatever the possession state.
            SetTriggersState(false);
            if (IsOccupied)
                CarPart.MarkCarPossessed(isPossessed);
        }

        public void MarkAsQuestItem(bool state)
        {
            View.MarkAsQuestItem(state);
        }

        public void LoadState(long defaultAttachedReferenceID, long attachedCarPartReferenceId)
        {
            _defaultAttachedReferenceID = defaultAttachedReferenceID;

            // IDs of zero or below mean the slot was empty. The lookup waits for
            // LoadingObjectsState, so the part object exists before it is resolved; if the ID
            // resolves to nothing or to a non-part, the slot stays empty.
            if (attachedCarPartReferenceId > 0)
            {
                GameplayManager.LoadingObjectsState += () =>
                {
                    if (ES3Internal.ES3ReferenceMgrBase.Current.Get(attachedCarPartReferenceId, false) is not CarPartBehaviour carPart || carPart == null)
                        return;

                    AttachAfterLoad(carPart);
                };
            }
        }

        /// <summary>
        /// Works like Attach but skips CanBeAttached and the SlotReached wait, and raises
        /// OnPartInserted immediately.
        /// </summary>
        public void AttachAfterLoad(IGrabbable grabbable)
        {
            if (grabbable is not CarPartBehaviour carPart || carPart == null)
                return;

            CarPart = carPart;
            CarPart.OnSlotInserted(this);

            if (Car != null)
                CarPart.Bind(Car);
            else
                CarPart.Unbind();

            View.SetOccupied(true);
            View.DisablePreview();
            SetTriggersState(false);
            
            Attached?.Invoke(CarPart);
            OnPartInserted?.Invoke(CarPart);
        }
    }
}
