/*
 * An item slot that counts every insertion, whether a grabbed item is attached or a container tool
 * is used on it. With _limitInserts set it reports occupied after _maxInserts insertions and then
 * closes its trigger and view. An attached grabbable is counted and disabled for interaction; once
 * it settles near the slot origin, _occupiedView is shown and the model is optionally destroyed.
 * While enabled the slot listens on the EventBus: grabbing a compatible container opens the
 * trigger and view, and any drop closes them. LoadState restores the count and reapplies the
 * occupied view and the lock.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using PolymindGames.InventorySystem;
using PolymindGames.InputSystem.Behaviours;
using Dalmelix.Player;
using Dalmelix.Managers;
using Dalmelix.Interactables.Slots;

namespace Dalmelix.Interactables
{
	/// <summary>
	/// A concrete UnityEvent subclass marked serializable, so the inspector can show and store it.
	/// </summary>
	[System.Serializable]
	public class ContainerToolSlotEvent : UnityEvent<ItemDefinition> { }
	
	public class ContainerToolSlot : ItemSlot, IContainerToolInteractable
	{
		/// <summary>
		/// Units removed from the container on each use; a container holding fewer is refused.
		/// </summary>
		[SerializeField] private int _takeAmount = 1;

		/// <summary>
		/// When false, IsOccupied never becomes true, however many insertions happen.
		/// </summary>
		[SerializeField] private bool _limitInserts = true;
		[SerializeField] private int _maxInserts = 1;
		
		[SerializeField] private bool _destroyInserted = true;
		[SerializeField] private GameObject _occupiedView = null;
		
		[SerializeField] public ContainerToolSlotEvent _containerInserted = null;

		public int InsertedAmount { get; private set; }
		
		/// <summary>
		/// With limiting on and _maxInserts 1, one insertion makes InsertedAmount 1; since 1 &lt; 1
		/// is false, the slot is occupied.
		/// </summary>
		public override bool IsOccupied => _limitInserts && !(InsertedAmount < _maxInserts);

		/// <summary>
		/// Custom accessors forward to the serialized UnityEvent, so code subscribers and inspector
		/// listeners share one invocation list.
		/// </summary>
		public event UnityAction<ItemDefinition> ContainerInserted
		{
			add => _containerInserted.AddListener(value);
			remove => _containerInserted.RemoveListener(value);
		}

		//----------------------------------------------------------------------------------------//

		protected override void Awake()
		{
			// The occupied view starts hidden; the first insertion or LoadState shows it.
			base.Awake();

			if (_occupiedView != null)
				_occupiedView.SetActive(false);
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			// Handlers are registered only while enabled and are removed in OnDisable.
			EventBus.Register<GrabHoldableEvent>(OnPlayerGrabHoldable);
			EventBus.Register<DropHoldableEvent>(OnPlayerDropHoldable);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			EventBus.Unregister<GrabHoldableEvent>(OnPlayerGrabHoldable);
			EventBus.Unregister<DropHoldableEvent>(OnPlayerDropHoldable);
		}

		public bool CanBeUsed(WorkshopTool tool)
		{
			// If slot is already occupied tool cannot be used.
			if (IsOccupied)
				return false;

			// Check if tool is valid.
			if (tool is ContainerTool container)
				return IsContainerValid(container);

			return false;
		}

		/// <summary>
		/// Validation only works with an ItemSlotFilter; any other filter type, or none, rejects
		/// every container.
		/// </summary>
		private bool IsContainerValid(ContainerTool container)
		{
			if(_filter is ItemSlotFilter itemFilter)
			{
				foreach (var definition in itemFilter.Definitions)
				{
					if (container.IsValid(definition))
						return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Use does not call CanBeUsed: it checks only the tool type and whether the container
		/// holds at least _takeAmount.
		/// </summary>
		public bool Use(WorkshopTool tool, UseAction useAction)
		{
			// Check if tool is valid.
			if (tool is ContainerTool container && container.Count >= _takeAmount)
			{
				// Take the amount to use.
				container.Take(_takeAmount);
				
				// Increment amount.
				InsertedAmount++;
				
				// Spawn an attachment.
				if (_occupiedView != null)
					_occupiedView.SetActive(true);
				
				// Lock slot if it is full.
				if (IsOccupied)
				{
					// The lock happens only when this insertion reaches the limit.
					SetTrigger(false);
					View.SetState(false);
				}
				
				// Invoke events.
				_attached?.Invoke(null);
				// _attached receives null because no grabbable was inserted, and listeners get the
				// container's ValidItem instead.
				_containerInserted?.Invoke(container.ValidItem);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Rejects a null or destroyed grabbable, or one CanBeAttached refuses, before the count
		/// changes.
		/// </summary>
		public override bool Attach(IGrabbable grabbable)
		{
			// Check if the slot has enough space.
			if ((grabbable as Object) == null || !CanBeAttached(grabbable))
				return false;
			
			// Increment amount.
			InsertedAmount++;
			
			// Setup inserted item.
			Inserted = grabbable;
			// The inserted item is told about the slot, watched for being grabbed back out, and
			// made non-interactable.
			Inserted.OnSlotInserted(this);
			Inserted.OnGrabbed += OnInsertedGrabbed;
			Inserted.InteractionEnabled = false;
			
			// Put item to a destroy coroutine.
			StartCoroutine(WaitForInsertedPositionEnumerator());

			// Invoke events.
			_attached?.Invoke(Inserted);
			
			// True only after counting and the setup above; the destroy step happens later in the
			// coroutine.
			return true;
		}
		/// <summary>
		/// Stopping coroutines first keeps a detached item from being destroyed by a pending settle
		/// wait; it stops every coroutine this component started.
		/// </summary>
		public override IGrabbable Detach()
		{
			StopAllCoroutines();
			return base.Detach();
		}
        
        private IEnumerator WaitForInsertedPositionEnumerator()
        {
            if (Inserted == null)
                yield break;

            // Polls once per frame until the item's local position lies within about 0.316 units
            // of the origin, because the squared length limit is 0.1.
            while (Inserted.transform.localPosition.sqrMagnitude > 0.1f)
                yield return null;
            
            // Spawn an attachment.
            if (_occupiedView != null)
	            _occupiedView.SetActive(true);
				
            // Destroy the model.
            if (_destroyInserted)
                Destroy(Inserted.gameObject);
        }

        //----------------------------------------------------------------------------------------//

        public void OnHoverEnter(WorkshopTool tool)
        {
	        // Highlight only appears for a tool CanBeUsed accepts.
	        if (CanBeUsed(tool)) View.MarkHovered(true);
        }
        public void OnHoverExit(WorkshopTool tool)
        {
	        // The highlight is cleared on every exit, with no check on the tool.
	        View.MarkHovered(false);
        }

        //----------------------------------------------------------------------------------------//

		private void OnPlayerGrabHoldable(GrabHoldableEvent ctx) => OnPlayerGrabHoldable(ctx.Holdable);

		/// <summary>
		/// Inactive slots ignore grabs and stay closed.
		/// </summary>
		private void OnPlayerGrabHoldable(IHoldable holdable)
		{
			// Check if slot is active.
			if (!IsActive)
				return;

			// An occupied slot fails CanBeUsed, so grabbing a container never reopens a full slot.
			if (holdable is ContainerTool slide && CanBeUsed(slide)) 
			{
				SetTrigger(true);
				View.SetState(true);
			}
		}
		
		private void OnPlayerDropHoldable(DropHoldableEvent ctx) => OnPlayerDropHoldable(ctx.Holdable);
		/// <summary>
		/// Any drop closes the trigger and view, whatever holdable was dropped.
		/// </summary>
		private void OnPlayerDropHoldable(IHoldable holdable)
		{
			SetTrigger(false);
			View.SetState(false);
		}
		
		public override void LoadState(bool isActive, bool lockPullOut, long insertedAmount)
		{
			// The base receives -1 in place of the count, and this class then keeps its own
			// InsertedAmount from the stored long, cast to int.
			base.LoadState(isActive, lockPullOut, -1);

			InsertedAmount = (int)insertedAmount;
			// Any positive count shows the occupied view, even when the slot is below its limit.
			if (InsertedAmount > 0 && _occupiedView)
				_occupiedView.SetActive(true);

			// Reapplies the same lock that Use performs when a restored count already reaches the
			// limit.
			if (IsOccupied)
			{
				SetTrigger(false);
				View.SetState(false);
			}
		}
		
		/// <summary>
		/// Explicit IBehaviour members forward to the component's own gameObject and transform.
		/// </summary>
		GameObject IBehaviour.gameObject => gameObject;
		Transform IBehaviour.transform => transform;
	}
}
