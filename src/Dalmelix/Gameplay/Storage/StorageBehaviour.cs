/*
 * Turns a world object into slot-based storage that the local player can open, put held items into
 * and take items back from. Grab and drop events from the event bus set four holding flags.
 * RefreshState then runs SetState to choose ActiveInteraction, requests a hover update, and lets
 * UpdateVisuals pick the interaction mesh material from that choice. An inserted object is
 * recorded in a StorageCell, made kinematic and parented under a shared hide point; retrieval
 * undoes this near the player. An optional external ItemSlot is shown only while the storage is
 * empty and enabled, and while it is occupied nothing can be stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ES3Internal;
using Dalmelix.Interactables;
using Dalmelix.Interactables.Slots;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.UI;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.Gameplay.Storage
{
    public class StorageBehaviour : ExtendedInteractable, IGrabbableSlot, IBehaviour
    {
        [SerializeField] private string _storagePointTag = "storage";
        /// <summary>
        /// Items whose definitions appear here are not accepted: IsValidItem rejects them, and
        /// SetState treats a grabbable carrying one as if nothing storable were held.
        /// </summary>
        [SerializeField] private List<ItemDefinition> _ignoredItems = new();

        [SerializeField] private ItemDefinition _identifier;

        [Header("References")]
        [SerializeField] private StorageVisuals _visuals;
        [SerializeField] private StorageData _configuration;
        /// <summary>
        /// Optional slot that sits beside the storage; while occupied it blocks storing, and it is
        /// only active while the storage is empty.
        /// </summary>
        [SerializeField] private ItemSlot _externalStorage;
        [SerializeField] private Collider _interactionCollider;
        [SerializeField] private LocalizedString _universalPartDescription;

        [Header("Interactions")]
        public InteractionData OpenInteraction;
        public InteractionData InsertInteraction_E;

        public ItemDefinition Identifier => _identifier;
        public StorageData Configuration => _configuration;

        /// <summary>
        /// True as soon as one cell holds an object, no matter how many cells there are.
        /// </summary>
        public bool HasAnyItem => StoredItems.Any(cell => !cell.IsFree);

        /// <summary>
        /// The valid flags are only set together with their holding flags, so a valid item always
        /// implies a held item, but not the reverse.
        /// </summary>
        public bool IsHoldingValidItem => _isGrabbableValid || _isHoldableValid;
        public bool IsHoldingAnyItem => _isHoldingGrabbable || _isHoldingHoldable;

        public bool IsFull => FillPercentage >= 1f;
        public bool IsEmpty => FillPercentage == 0f;

        /// <summary>
        /// Occupied cells divided by configured capacity; with capacity 4 and one occupied cell
        /// this gives 0.25, and IsFull needs all 4 (1.0).
        /// </summary>
        public float FillPercentage => (float)StoredItems.FindAll(cell => !cell.IsFree).Count / _configuration.StorageCapacity;

        public List<StorageCell> StoredItems = new();

        public InteractionType ActiveInteraction { get; private set; } = InteractionType.Empty;

        Transform IBehaviour.transform => base.transform;
        GameObject IBehaviour.gameObject => base.gameObject;

        private IEventBus _eventBus;
        private Transform _storagePoint;

        private PolymindGames.Player _localPlayer;
        /// <summary>
        /// Looks up the local player on first use and caches it; a null result is looked up again
        /// on the next access.
        /// </summary>
        private PolymindGames.Player Player
        {
            get
            {
                if (_localPlayer == null)
                {
                    _localPlayer = PolymindGames.Player.LocalPlayer;
                }
                return _localPlayer;
            }
        }

        private bool _isHoldableValid;
        private bool _isGrabbableValid;

        private bool _isHoldingHoldable;
        private bool _isHoldingGrabbable;

        public override bool InteractionEnabled
        {
            get => base.InteractionEnabled;
            // Does nothing when the value is unchanged, so RefreshState and the flag reset run
            // only on a real toggle.
            set
            {
                if (m_InteractionEnabled == value)
                {
                    return;
                }

                base.InteractionEnabled = value;
                HoverActive = false;

                if (value)
                {
                    RefreshState();
                }
                else
                {
                    // Clearing the flags on disable means a later enable starts as if nothing were
                    // held, since grab events are ignored while disabled.
                    _isHoldingGrabbable = _isGrabbableValid = false;
                    _isHoldingHoldable = _isHoldableValid = false;

                    _visuals.ToggleInteractionMesh(false);
                }
            }
        }

        public event UnityAction<GameObject> ItemInserted;
        public event UnityAction<GameObject> ItemRemoved;
        public event UnityAction<IGrabbable> Attached;
        public event UnityAction<IGrabbable> Detached;

        /// <summary>
        /// _eventBus is assigned in Awake, which Unity runs before OnEnable on the same object, so
        /// it is ready here.
        /// </summary>
        private void OnEnable()
        {
            _eventBus.Register<GrabGrabbableEvent>(OnGrabbableGrabbed);
            _eventBus.Register<DropGrabbableEvent>(OnGrabbableDropped);
            _eventBus.Register<GrabHoldableEvent>(OnHoldableGrabbed);
            _eventBus.Register<DropHoldableEvent>(OnHoldableDropped);
        }

        private void OnDisable()
        {
            _eventBus.Unregister<GrabGrabbableEvent>(OnGrabbableGrabbed);
            _eventBus.Unregister<DropGrabbableEvent>(OnGrabbableDropped);
            _eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrabbed);
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDropped);
        }

        /// <summary>
        /// The insert option follows any held holdable, valid or not; the open option appears only
        /// while nothing valid is held and the state is not Blocked.
        /// </summary>
        public override IEnumerable<InteractionData> GetInteractions()
        {
            if (!InteractionEnabled)
                yield break;

            if (_isHoldingHoldable)
            {
                yield return InsertInteraction_E;
            }

            if (!IsHoldingValidItem && ActiveInteraction != InteractionType.Blocked)
                yield return OpenInteraction;
        }

        private void OnGrabbableGrabbed(GrabGrabbableEvent ctx) => OnGrabbableGrab(ctx.Grabbable);

        private void OnGrabbableDropped(DropGrabbableEvent ctx) => OnGrabbableDrop(ctx.Grabbable);

        private void OnHoldableGrabbed(GrabHoldableEvent ctx) => OnHoldableGrab(ctx.Holdable);

        private void OnHoldableDropped(DropHoldableEvent ctx) => OnHoldableDrop(ctx.Holdable);

        /// <summary>
        /// A grab always marks the item as held, even an invalid one; validity is kept in a
        /// separate flag so GetInteractions and SetState can tell the two apart.
        /// </summary>
        private void OnGrabbableGrab(IGrabbable grabbable)
        {
            if (!InteractionEnabled)
                return;

            _isHoldingGrabbable = true;
            _isGrabbableValid = IsValidItem(grabbable.gameObject);

            RefreshState();
        }

        private void OnHoldableGrab(IHoldable holdable)
        {
            if (!InteractionEnabled)
                return;

            _isHoldingHoldable = true;
            _isHoldableValid = IsValidItem(holdable.gameObject);

            RefreshState();
        }

        /// <summary>
        /// A drop is ignored unless a matching grab was recorded while enabled, so dropping
        /// something picked up before this storage was enabled changes nothing.
        /// </summary>
        private void OnHoldableDrop(IHoldable holdable)
        {
            if (!InteractionEnabled)
                return;

            if (!_isHoldingHoldable)
                return;

            _isHoldingHoldable = false;
            _isHoldableValid = false;

            RefreshState();
        }

        private void OnGrabbableDrop(IGrabbable grabbable)
        {
            if (!InteractionEnabled)
                return;

            if (!_isHoldingGrabbable)
                return;

            _isHoldingGrabbable = false;
            _isGrabbableValid = false;

            RefreshState();
        }


        protected override void Awake()
        {
            base.Awake();

            // The event bus is fetched before ResetStorage and before OnEnable registers handlers
            // on it.
            GameplayManager.GetManager(out _eventBus);

            // Builds one empty cell per configured capacity before anything can be inserted.
            ResetStorage();

            if (!InteractionEnabled)
            {
                // Disable collider if behaviour is not enabled
                _interactionCollider.enabled = false;

                if (_externalStorage != null)
                {
                    _externalStorage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Only Open and Holdable do work of their own; a grabbable is inserted through Attach, so
        /// the Grabable case just calls the base. Full, Empty and any other state do nothing.
        /// </summary>
        public override void OnInteract(ICharacter character)
        {
            switch (ActiveInteraction)
            {
                case InteractionType.Open:
                    base.OnInteract(character);
                    HandleOpen();
                    break;
                case InteractionType.Holdable:
                    base.OnInteract(character);
                    HandleHoldable();
                    break;
                case InteractionType.Grabable:
                    base.OnInteract(character);
                    break;
                case InteractionType.Full:
                    break;
                case InteractionType.Empty:
                    break;
            }

            // Update storage states
            RequestHoverStateUpdate();
        }

        private void RefreshOldStorage()
        {
            // Only enable external storage if the storage is empty
            if (_externalStorage != null)
            {
                // Also hidden while interaction is disabled, matching what Awake does.
                _externalStorage.gameObject.SetActive(InteractionEnabled && FillPercentage == 0);
            }
        }

        /// <summary>
        /// Halfway between the storage and the character, raised 1.5 units above the character's
        /// position; storage at (0,0,0) and character at (4,0,2) give (2,1.5,1).
        /// </summary>
        private Vector3 GetStorageRetrievePoint(Transform characterTransform)
        {
            Vector3 characterPosition = characterTransform.position;
            Vector3 retrievePoint = Vector3.Lerp(transform.position, characterPosition, 0.5f);
            retrievePoint.y = characterTransform.position.y + 1.5f;

            return retrievePoint;
        }
        private void HandleOpen()
        {
            StoragePanelUI.Show(this);
        }

        private void HandleHoldable()
        {
            // Only allow to put back an item if the player is currently holding one
            if (Player.TryGetModule<IHoldingModule>(out var holding))
            {
                if (holding.IsHolding)
                {
                    // The drop permission is checked first, so an item that cannot be dropped is
                    // never released.
                    if (!holding.Holding.CanBeDropped()) return;

                    // The object is captured before Drop so the reference still exists after the
                    // module has let go of it.
                    GameObject heldItem = holding.Holding.gameObject;

                    if (!holding.Drop())
                        return;

                    // Try to insert item
                    TryToInsertObject(heldItem);
                }
            }
        }

        protected override void HandleHoverStart(ICharacter character)
        {
            base.HandleHoverStart(character);

            if (!InteractionEnabled)
                return;

            // State is chosen before the hover request and the visuals, both of which depend on
            // ActiveInteraction.
            SetState();
            RequestHoverStateUpdate();
            UpdateVisuals();
        }

        protected override void HandleHoverEnd(ICharacter character)
        {
            base.HandleHoverEnd(character);

            if (!InteractionEnabled)
                return;

            // Unlike hover start, no hover state update is requested here.
            SetState();
            UpdateVisuals();
        }

        private void SetState()
        {
            // Updates the external slot's visibility first, since the state choice below reads
            // whether it is occupied.
            RefreshOldStorage();

            // Holding grabable has priority
            if (IsHoldingValidItem)
            {
                if (Player.TryGetModule<IGrabbingHandler>(out var grabbing))
                {
                    if (grabbing.IsHolding)
                    {
                        var itemIdentifier = grabbing.HoldingGrabbable.gameObject.GetComponent<ItemIdentifier>();
                        // A grabbable carrying an ignored definition ends the state choice here as
                        // Empty or Full, before the storable checks run.
                        if (itemIdentifier != null && itemIdentifier.Definitions != null && itemIdentifier.Definitions.Any(def => _ignoredItems.Contains(def.Def)))
                        {
                            ActiveInteraction = IsEmpty ? InteractionType.Empty : InteractionType.Full;
                            return;
                        }
                        // CanStore sets ActiveInteraction as a side effect; on false, SetState
                        // goes on to the holdable check and then to the closing assignment, which
                        // overwrites it.
                        if (CanStore(InteractionType.Grabable))
                            return;
                    }
                }

                if (Player.TryGetModule<IHoldingModule>(out var holding))
                {
                    if (holding.IsHolding && CanStore(InteractionType.Holdable))
                        return;
                }
            }

            // The condition reduces to: enabled, and either holding nothing or holding a valid
            // item, and the external slot absent or free. This line is skipped whenever a store
            // check above returned early.
            _interactionCollider.enabled = InteractionEnabled && ((!IsHoldingAnyItem && HasAnyItem) || (!IsHoldingAnyItem || IsHoldingValidItem)) && (_externalStorage == null || !_externalStorage.IsOccupied);

            ActiveInteraction = IsEmpty ? InteractionType.Empty : InteractionType.Open;
        }

        /// <summary>
        /// The IHoldable test comes first; both branches apply the same ignore list, and an object
        /// that is neither holdable nor grabbable is never valid.
        /// </summary>
        private bool IsValidItem(GameObject item)
        {
            if (item.TryGetComponent<IHoldable>(out var holdable))
            {
                if (item.TryGetComponent<ItemIdentifier>(out var identifier))
                {
                    return !identifier.Has(_ignoredItems);
                }

                return true;
            }

            if (item.TryGetComponent<IGrabbable>(out var grabbable))
            {
                if (item.TryGetComponent<ItemIdentifier>(out var identifier))
                {
                    return !identifier.Has(_ignoredItems);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fullness is checked before the external slot, so a full storage reports Full even while
        /// that slot is occupied.
        /// </summary>
        private bool CanStore(InteractionType type)
        {
            if (IsFull)
            {
                ActiveInteraction = InteractionType.Full;
                return false;
            }

            if (_externalStorage != null && _externalStorage.IsOccupied)
            {
                ActiveInteraction = InteractionType.RoofOccupied;
                return false;
            }

            ActiveInteraction = type;

            return true;
        }

        /// <summary>
        /// Empty, RoofOccupied and Open hide the interaction mesh; Full and Blocked show it with
        /// the unavailable material; a storable item shows it with the insert material while
        /// hovered and the open material otherwise.
        /// </summary>
        private void UpdateVisuals()
        {
            switch(ActiveInteraction)
            {
                case InteractionType.Empty: case InteractionType.RoofOccupied:
                    _visuals.ToggleInteractionMesh(false);
                    break;
                case InteractionType.Full: case InteractionType.Blocked:
                    _visuals.ToggleInteractionMesh(true);
                    _visuals.SetUnavailable();
                    break;
                case InteractionType.Open:
                    _visuals.ToggleInteractionMesh(false);
                    break;
                case InteractionType.Holdable: case InteractionType.Grabable:
                    _visuals.ToggleInteractionMesh(true);
                    if(HoverActive)
                    {
                        _visuals.SetInsert();
                    } else
                    {
                        _visuals.SetOpen();
                    }
                    break;
            }
        }

        private void RefreshState()
        {
            // Same order as hover start: state first, then hover request, then visuals.
            SetState();
            RequestHoverStateUpdate();
            UpdateVisuals();
        }

        [ExecuteAlways]
        private void InitializeItemList()
        {
            // Trims or pads the list so its length equals the configured capacity; new cells take
            // their list position as Id, so ids stay 0..capacity-1.
            if (StoredItems.Count > _configuration.StorageCapacity)
            {
                // Remove excess items
                StoredItems.RemoveRange(_configuration.StorageCapacity,
                                        StoredItems.Count - _configuration.StorageCapacity);
            }
            else if (StoredItems.Count < _configuration.StorageCapacity)
            {
                // Add new items
                for (int i = StoredItems.Count; i < _configuration.StorageCapacity; i++)
                {
                    StoredItems.Add(new StorageCell(i));
                }
            }
        }

        public void ResetStorage()
        {
            // Clearing first means every cell is rebuilt empty, dropping any stored references.
            StoredItems.Clear();
            InitializeItemList();
        }

        public bool IsCellFree(int targetIndex)
        {
            // Uses the list indexer with no range check, so an index outside 0..capacity-1 throws.
            return StoredItems[targetIndex].IsFree;
        }

        /// <summary>
        /// Does not check the index or whether the cell is free; TryToInsertObject picks a free
        /// index before calling this.
        /// </summary>
        public void AddItem(GameObject item, int targetIndex)
        {
            StoredItems[targetIndex].Item = item;
            StoredItems[targetIndex].IsFree = false;

            item.TryGetComponent<IInteractionDisplayInfo>(out var displayInfo);

            // Try to load car part data
            item.TryGetComponent<CarPartBehaviour>(out var carPart);
            if (carPart != null)
            {
                StoredItems[targetIndex].SetData(carPart.Part.ShopName, carPart.Part.Icon);

                // Universal parts get the localized universal text; otherwise the names of all
                // matching cars are joined with commas.
                string carNames = carPart.Part.IsUniversal() ? _universalPartDescription.GetLocalizedString() : string.Join(", ", carPart.Part.MatchingCars.Select(x => x.CarName));
                StoredItems[targetIndex].SetDescription(carNames);
            }
            // Like for prev fueltank
            else if(displayInfo != null)
            {
                StoredItems[targetIndex].SetData(displayInfo.InteractTitle, displayInfo.InteractIcon);
            }
            else
            {
                // Falls back to the configuration's default name and icon when the object has
                // neither car part data nor display info.
                StoredItems[targetIndex].SetData(_configuration.DefaultItemName.GetLocalizedString(), _configuration.DefaultItemIcon);
            }

            _eventBus.Rise(new StorageItemActionEvent(StorageItemActionEvent.ActionType.Insert, this, item));
        }

        public void RemoveItem(int index, out GameObject item)
        {
            // An out-of-range or free index returns a null item and raises no remove event.
            if (index >= 0 && index < StoredItems.Count && !StoredItems[index].IsFree)
            {
                item = StoredItems[index].Item;
                StoredItems[index].FreeCell();

                _eventBus.Rise(new StorageItemActionEvent(StorageItemActionEvent.ActionType.Remove, this, item));
            }
            else
            {
                item = null;
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an out-of-range index.
        /// </summary>
        public StorageCell GetCell(int index)
        {
            if (index >= 0 && index < StoredItems.Count)
            {
                return StoredItems[index];
            }

            return null;
        }

        public bool TryToInsertObject(GameObject item, int targetIndex = -1)
        {
            if (item == null)
            {
                return false;
            }

            // The target cell when it is free, else the first free cell
            int freeIndex = targetIndex >= 0 && targetIndex < StoredItems.Count && StoredItems[targetIndex].IsFree
                ? targetIndex
                : StoredItems.FindIndex(cell => cell.IsFree);
            // -1 means every cell is occupied; nothing is changed in that case.
            if (freeIndex == -1)
            {
                return false;
            }

            AddItem(item, freeIndex);

            // Disable physics
            if (item.TryGetComponent<Rigidbody>(out var itemRB))
            {
                itemRB.isKinematic = true;
                itemRB.useGravity = false;
            }

            // worldPositionStays is false, so the local reset below places the item exactly on the
            // hide point.
            item.transform.SetParent(GetStorageHidePoint(), false);
            item.transform.localRotation = Quaternion.identity;
            item.transform.localPosition = Vector3.zero;

            Debug.Log("Object " + item.name + " inserted into storage.");

            // The shown fill mesh is updated only after the cell has been recorded, so it reflects
            // the new count.
            _visuals.UpdateStorageVisuals(FillPercentage);

            ItemInserted?.Invoke(item);

            return true;
        }

        /// <summary>
        /// Retrieval centres on the local player's transform rather than on the character argument.
        /// </summary>
        public void TryToRetrieveObject(int targetIndex, ICharacter character = null)
        {
            RemoveItem(targetIndex, out GameObject item);
            if (item == null)
            {
                return;
            }

            item.transform.SetParent(null);

            Vector3 retrievePoint = GetStorageRetrievePoint(Player.transform);
            // The retrieve point is passed to PhysicsHelpers, which returns the position actually
            // used, with the storage's rotation applied.
            Vector3 safePosition = PhysicsHelpers.FindSafePositionDirectional(item, retrievePoint, transform.rotation);

            item.transform.position = safePosition;
            item.transform.rotation = transform.rotation;

            // Try to grab it with character
            if (item.TryGetComponent<IHoldable>(out var holdable))
            {
                // Holdables go straight into the local player's hand if a holding module exists;
                // their rigidbody settings are not changed here.
                Player.GetModule<IHoldingModule>()?.Grab(holdable);
            } else {
                if (item.TryGetComponent<Rigidbody>(out var rb))
                {
                    // Physics comes back one frame later, so the body stays kinematic during the
                    // frame in which it is moved to its new position.
                    Invoker.InvokeNextFrame(() =>
                    {
                        // Enable physics
                        rb.isKinematic = false;
                        rb.useGravity = true;
                    });
                }
            }

            _visuals.UpdateStorageVisuals(FillPercentage);

            // Refreshes state after removal, because fill level, Empty versus Open and the
            // external slot may all have changed.
            RefreshState();

            ItemRemoved?.Invoke(item);
        }

        /// <summary>
        /// Finds a tagged object once and caches it; if none exists, creates one with that tag far
        /// below the scene at y = -200, which later lookups and other storages will find by tag.
        /// </summary>
        public Transform GetStorageHidePoint()
        {
            if (_storagePoint == null)
            {
                GameObject storagePoint = GameObject.FindGameObjectWithTag(_storagePointTag);
                if (storagePoint != null)
                {
                    _storagePoint = storagePoint.transform;
                }
                else
                {
                    storagePoint = new GameObject("__STORAGE__")
                    {
                        tag = _storagePointTag,
                    };

                    storagePoint.transform.position = new Vector3(0, -200, 0);
                    _storagePoint = storagePoint.transform;
                }
            }

            return _storagePoint;
        }

        public bool IsBlocked() => !InteractionEnabled;

        /// <summary>
        /// Only enabled storage accepts, only valid items, and only while a cell is free;
        /// TryToInsertObject parents the object away from the grabber.
        /// </summary>
        public bool Attach(IGrabbable grabbable) => InteractionEnabled && IsValidItem(grabbable.gameObject) && TryToInsertObject(grabbable.gameObject);

        /// <summary>
        /// Always returns null, so nothing can be pulled back out through the grab slot; retrieval
        /// goes through TryToRetrieveObject.
        /// </summary>
        public IGrabbable Detach() => null;

        public Transform GetAttachPoint(IGrabbable grabbable) => base.transform;

        public void OnHoverStart(IGrabbingHandler handler, IGrabbable grabbable)
        {
            // The state is refreshed after the base hover handling, so it reflects the grabbable
            // being held over the slot.
            HandleHoverStart(handler.Character);
            RefreshState();
        }

        public void OnHoverStop(IGrabbingHandler handler, IGrabbable grabbable)
        {
            HandleHoverEnd(handler.Character);
            RefreshState();
        }

        // DEV
        public void OnDrawGizmos()
        {
            // Limited to play mode, because the retrieve point needs the local player.
            if (Application.isPlaying)
            {
                Vector3 retrievePoint = GetStorageRetrievePoint(Player.transform);

                Gizmos.color = Color.green;
                Gizmos.DrawSphere(retrievePoint, 0.1f);

                // Only the first cell is previewed, as a box sized to its non-trigger colliders'
                // combined bounds, drawn where retrieval would place it.
                if (StoredItems.Count == 0 || StoredItems[0].IsFree)
                    return;

                GameObject item = StoredItems[0].Item;

                var colliders = item.GetComponentsInChildren<Collider>(true).Where(c => !c.isTrigger).ToList();

                if (colliders.Count == 0)
                    return;

                Bounds combinedBounds = colliders[0].bounds;
                for (int i = 1; i < colliders.Count; i++)
                {
                    combinedBounds.Encapsulate(colliders[i].bounds);
                }

                Matrix4x4 prevMatrix = Gizmos.matrix;
                // The gizmo matrix is swapped to draw a rotated box and restored afterwards so
                // later gizmos are not affected.
                Gizmos.matrix = Matrix4x4.TRS(PhysicsHelpers.FindSafePositionDirectional(item, retrievePoint, transform.rotation), transform.rotation, Vector3.one);

                Gizmos.DrawCube(Vector3.zero, combinedBounds.size);
                Gizmos.matrix = prevMatrix;
            }
        }

        public void LoadState(List<long> refs, List<int> ids, ICharacter character = null)
        {
            // This is deferred until the objects load, so that every saved reference can be
            // resolved. References that do not resolve to a GameObject are skipped. Restored items
            // go back to their saved cells; one without a saved cell takes the first free one.
            GameplayManager.LoadingObjectsState += () =>
            {
                ResetStorage();

                for (int i = 0; i < refs.Count; i++)
                {
                    if (ES3ReferenceMgrBase.Current.Get(refs[i], false) is GameObject item)
                    {
                        // refs and ids are parallel lists; a saved id that is missing, out of
                        // range or already taken falls back to the first free cell.
                        TryToInsertObject(item, i < ids.Count ? ids[i] : -1);
                    }
                }

                RefreshState();
            };
        }
    }
}
