/*
 * A fillable fluid reservoir on a car, with an openable cap and an optional tool slot.
 * Interactions either toggle the cap or insert the held hose tool, depending on _Mode. The mode
 * changes on grab and drop events from the event bus and on cap changes. Fluid enters through
 * PourIn only while CanBePourIn holds, and the quality properties score the contents with the
 * configured filters. BindCar registers the container with the car's structure module, and the
 * car's interaction flags can block all fluid interaction. LoadState restores the cap state and
 * reinserts a saved tool once loading reaches object-state restoration.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Level;
using Dalmelix.Managers;
using Dalmelix.Generics;
using Dalmelix.Player;
using Dalmelix.Vehicles.Fluids.Filters;
using PolymindGames;
using PolymindGames.Interaction;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;


namespace Dalmelix.Vehicles
{
	public class CarFluidContainer : ExtendedInteractable, Stations.IPourInContainer, ICarComponent, IHoldableSlot, IPourable
	{
		#region Interaction modes

		/// <summary>
		/// In Cap mode an interaction toggles the cap; in Slot mode it inserts the held tool.
		/// </summary>
		private enum InteractionMode { Cap, Slot }
		#endregion //Interaction modes

		/// <summary>
		/// Kept from BindCar so that UnbindCar unregisters from the same module.
		/// </summary>
		private ICarStructureModule m_CarStructureModule;

		[field: Header("Fluid Container Data")]
		[field: SerializeField]
		public CarFluidIdentifier Identifier { get; private set; }

		public event UnityAction<Car> CarBinded;
		public event UnityAction<Car> CarUnbinded;

		#region References
		[Header("References")]

		[SerializeField]
		protected Collider m_InteractionsCollider;
		[SerializeField]
		private FluidContainerBehaviour m_FluidContainer;
		[SerializeField]
		protected Transform m_PouringPoint;
		[SerializeField]
		protected GameObject m_PouringVisuals;
		[SerializeField]
		protected GameObject m_capPreview;
		#endregion References

		#region Filters
		[SerializeField]
		private FluidPropertyFilter m_PropertiesFilter;
		[Tooltip("Range is from [0, 1]")]
		[SerializeField]
		private ScriptableValueRange m_AmountFilter;

		[Tooltip("Range is from [0, 100]")]
		[SerializeField]
		private ScriptableValueRange m_QualityFilter;

		[Header("Filters")]
		[SerializeField]
		private FluidContainerFilter m_PouringFilter = new FluidContainerFilter();

		[SerializeField]
		private InteractableFilter m_ToolSlotFilter = new InteractableFilter();
		#endregion //Filters

		#region Fluid Stuff
		public IPourable Pourable => this;

		public IFluidContainer Container => m_FluidContainer;

		public Transform PouringPoint => m_PouringPoint;
		/// <summary>
		/// Every condition must hold: the container is not full, no tool is inserted, the cap is
		/// open, the pouring filter passes, and the car is either absent or allows fluid
		/// interaction. A closed cap alone makes this false.
		/// </summary>
		public bool CanBePourIn => !Container.IsFull && Tool == null && IsCapOpen() && m_PouringFilter.IsValid(this) && (Car == null || Car.HasInteraction(CarInteractions.CanFluidsBeInteracted));

		public Car Car { get; private set; }

		/// <summary>
		/// An empty container scores 0, and the filter is not evaluated at all.
		/// </summary>
		public float PropertiesQuality => Container.IsEmpty ? 0 : m_PropertiesFilter.EvaluateQuality(Container.Fluid);

		/// <summary>
		/// Scores NormalizedFill, where 0.5 means half full, against the amount range.
		/// </summary>
		public float AmountQuality => m_AmountFilter.EvaluateQuality(Container.NormalizedFill);

		public float FluidQuality => m_QualityFilter.EvaluateQuality(Container.Fluid.Property.Quality);

		public ScriptableValueRange AmountRage => m_AmountFilter;

		#endregion //Fluid Stuff

		#region Holdable Slot Fields
		[Header("Slot References")]

		[SerializeField]
		private Transform _insertTransform;

		[Header("Slot")]
		[SerializeField]
		private bool m_UseSlot;
		#endregion //Holdable Slot Fields

		#region Slot fields
		public Holdable Tool { get; private set; }
		public bool IsOccupied => Tool != null;

		public event UnityAction<Holdable> ToolInserted;
		public event UnityAction<Holdable> ToolRemoved;
		#endregion //Slot fields

		#region Open / Close Handle

		[FormerlySerializedAs("_actions")]
		[Header("Cap Open/Close Effects")]
		[SerializeField]
		private ToggleActionsCollection _capToggleActions = new ();

		public event UnityAction<bool> OnCapStateChanged;
		#endregion Open / Close Handle

		#region Interaction data

		[Header("Interaction")]
		[SerializeField]
		private InteractionData _closeInteraction;

		[SerializeField]
		private InteractionData _pourInInteraction;

		[SerializeField]
		private InteractionData _insertInteraction;

		#endregion //Interaction data

		[SerializeField]
		private List<FlowingOutBehaviour> m_FlowingOuts = new();

		[SerializeField]
		private Renderer[] m_SlotPreviewRenderers = Array.Empty<Renderer>();

		/// <summary>
		/// Rate-limits interactions to one every half second.
		/// </summary>
		private readonly Cooldown _interactionCooldown = new Cooldown(0.5f);

		private bool _isCapOpen;

		private InteractionMode _Mode = InteractionMode.Cap;

		private IEventBus _eventBus;


		protected override void Awake()
		{
			base.Awake();

			// Fetched in Awake because OnEnable needs it, and Awake runs first.
			GameplayManager.GetManager(out _eventBus);

			_capToggleActions.Initialize(gameObject);

			m_PouringVisuals.SetActive(false);

			SetPreviewState(false);

			// Every listed flowing-out shares this container, so all of them drain the same fluid.
			foreach (FlowingOutBehaviour flowingOut in m_FlowingOuts)
				flowingOut.FluidContainer = Container;
		}

		protected virtual void OnEnable()
		{
			_eventBus.Register<GrabHoldableEvent>(OnHoldableGrab);
			_eventBus.Register<DropHoldableEvent>(OnHoldableDrop);

			Container.OnAmountChanged += OnContainerAmountChanged;
		}

		protected virtual void OnDisable()
		{
			_eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrab);
			_eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);

			Container.OnAmountChanged -= OnContainerAmountChanged;
		}

		/// <summary>
		/// A bound car without the fluid-interaction flag disables interaction, whatever the base
		/// class decides.
		/// </summary>
		public override bool IsInteractionEnabled(ICharacter character)
			=> (Car == null || Car.HasInteraction(CarInteractions.CanFluidsBeInteracted)) && base.IsInteractionEnabled(character);


		#region Car Binding Methods
		public void BindCar(Car car)
		{
			if (car == null)
				return;

			// Binding to a different car first unbinds the old one. Binding the same car again
			// skips this step but still registers and raises CarBinded again.
			if (Car != null && Car != car)
				UnbindCar();

			Car = car;

			if (car.TryGetModule(out m_CarStructureModule))
				m_CarStructureModule.RegisterFluidContainer(this);

			CarBinded?.Invoke(car);
		}

		public void UnbindCar()
		{
			if (Car == null)
				return;

			// The structure module may be null if the car has none.
			m_CarStructureModule?.UnregisterFluidContainer(this);
			m_CarStructureModule = null;

			// Listeners receive the old car before the property is cleared.
			CarUnbinded?.Invoke(Car);
			Car = null;
		}
		#endregion Car Binding Methods

		public void PourIn(Fluid fluid)
		{
			// Fluid offered while pouring is not allowed is dropped without any signal.
			if (CanBePourIn)
				Container.Add(fluid);

			// Refreshes the hover state once full, so the pour-in prompt no longer qualifies.
			if (Container.IsFull)
				RequestHoverStateUpdate();
		}

		// Disables some structures behaviours if car is possessed
		public void MarkCarPossessed(bool possessed)
		{
			m_InteractionsCollider.enabled = !possessed;

			// Flowing-outs are found among the children at call time, not from m_FlowingOuts.
			FlowingOutBehaviour[] flowingOuts = GetComponentsInChildren<FlowingOutBehaviour>();
			foreach (var flowing in flowingOuts)
				flowing.MarkCarPossessed(possessed);
		}

		public override void HandleInteraction(ICharacter character)
		{
			// Order matters: a cooling-down or occupied container ignores the call entirely, and
			// only then is the cooldown consumed and the base handler run.
			if (!_interactionCooldown.IsReady)
				return;

			if (IsOccupied)
				return;

			_interactionCooldown.Consume();
			base.HandleInteraction(character);

			switch (_Mode)
			{
				case InteractionMode.Cap:
					HandleCapInteraction(character);
					break;
				case InteractionMode.Slot:
					HandleSlotInteraction(character);
					break;
			}
		}

		///Slot handle

		private void HandleSlotInteraction(ICharacter character)
		{
			if (!m_UseSlot)
				return;

			var holdingModule = character.GetModule<IHoldingModule>();

			if (holdingModule.IsHolding)
			{
				// Insertion happens only when the held item is a Holdable and the holding module
				// reports a successful drop.
				if (holdingModule.Holding is Holdable holdable && holdingModule.Drop())
					InsertHoldable(holdable);
			}
		}

		public void InsertHoldable(Holdable holdable)
		{
			if (!m_UseSlot)
				return;

			// The tool is reparented under the insert point, so it follows the car.
			holdable.transform.SetParent(_insertTransform);
			holdable.transform.Reset();

			Tool = holdable;

			Tool.OnSlotInserted(this);
			SetPreviewState(false);

			// Stays disabled until OnToolRemoved re-enables it.
			InteractionEnabled = false;

			ToolInserted?.Invoke(Tool);
		}

		public void OnToolRemoved()
		{
			if (IsOccupied)
			{
				Holdable removedTool = Tool;
				// The slot is cleared before ToolRemoved fires, so listeners see it empty.
				Tool = null;
				SetPreviewState(true);
				InteractionEnabled = true;
				ToolRemoved?.Invoke(removedTool);
			}
		}

		///Cap handle

		private void HandleCapInteraction(ICharacter character)
		{
			_interactionCooldown.Consume();
			ChangeCapState(!IsCapOpen());
		}

		public void ChangeCapState(bool open)
		{
			// Setting the current state again does nothing, so the toggle actions and
			// OnCapStateChanged never fire twice in a row.
			if (_isCapOpen == open)
				return;

			_isCapOpen = open;

			if (open)
			{
				_capToggleActions.OnActivated();
			}
			else
			{
				_capToggleActions.OnDeactivated();
			}

			OnCapStateChanged?.Invoke(open);

			// After a change, the visuals are re-chosen from the local player's held item: a
			// pourable item gets the pouring state, an insertable hose gets the hose state, and
			// anything else gets the default previews.
			var holdingModule = PolymindGames.Player.LocalPlayer.GetModule<IHoldingModule>();
			if (holdingModule.IsHolding && CanBePouringIn(holdingModule.Holding))
			{
				SetPouringState();
			}
			else if (holdingModule.IsHolding && CanBeHoseInserted(holdingModule.Holding))
			{
				SetHoseState();
			}
			else
			{
				SetPreviewState(false);
				SetCapPreview(true);

				m_PouringVisuals.SetActive(false);
			}

			RequestHoverStateUpdate();
		}

		public bool IsCapOpen() => _isCapOpen;

		public bool IsPourInActive() => m_PouringVisuals.activeSelf;

		private void OnHoldableGrab(GrabHoldableEvent ctx) => OnHoldableGrab(ctx.Holdable);
		/// <summary>
		/// When the grabbed item fits neither case, the current visuals and mode are left
		/// unchanged.
		/// </summary>
		private void OnHoldableGrab(IHoldable holdable)
		{
			if (CanBePouringIn(holdable))
			{
				SetPouringState();
			}
			else if (CanBeHoseInserted(holdable))
			{
				SetHoseState();
			}

			RequestHoverStateUpdate();
		}

		/// <summary>
		/// A hose qualifies only when the slot is in use and empty, the cap is open, interaction is
		/// enabled and the slot filter accepts the local player.
		/// </summary>
		private bool CanBeHoseInserted(IHoldable holdable)
			=> m_UseSlot && IsCapOpen() && holdable is FluidsHoseTool && !IsOccupied && InteractionEnabled && m_ToolSlotFilter.IsValid(this, PolymindGames.Player.LocalPlayer);

		private bool CanBePouringIn(IHoldable holdable) => holdable is IPourable && CanBePourIn;

		private void SetHoseState()
		{
			m_PouringVisuals.SetActive(false);
			SetCapPreview(false);
			SetPreviewState(true);

			// Slot mode makes the next interaction insert the held hose instead of toggling the
			// cap.
			_Mode = InteractionMode.Slot;
		}

		private void SetPouringState()
		{
			m_PouringVisuals.SetActive(true);
			SetCapPreview(false);
			SetPreviewState(false);

			_Mode = InteractionMode.Cap;
		}

		private void OnHoldableDrop(DropHoldableEvent ctx) => OnHoldableDrop(ctx.Holdable);
		private void OnHoldableDrop(IHoldable holdable)
		{
			// Dropping any item resets to Cap mode, and the cap preview then follows whether the
			// cap is open.
			m_PouringVisuals.SetActive(false);
			SetCapPreview(IsCapOpen());
			SetPreviewState(false);

			_Mode = InteractionMode.Cap;

			RequestHoverStateUpdate();
		}

		/// <summary>
		/// Yields at most two entries. The first is insert when the cap is open and a valid hose is
		/// held, close when the cap is open otherwise, and the base interaction when the cap is
		/// closed. Pour-in is added only while the pouring visuals are active and pouring is
		/// allowed.
		/// </summary>
		public override IEnumerable<InteractionData> GetInteractions()
		{
			if (IsCapOpen())
			{
				if (PolymindGames.Player.LocalPlayer.TryGetModule(out IHoldingModule holdingModule) && holdingModule.IsHolding && CanBeHoseInserted(holdingModule.Holding))
				{
					yield return _insertInteraction;
				}
				else
				{
					yield return _closeInteraction;
				}
			}
			else
			{
				yield return m_InteractionData;
			}

			if (IsPourInActive() && CanBePourIn)
				yield return _pourInInteraction;
		}


		#region Misc

		private void PlacePuringContainer(FluidContainerTool container)
		{
			// The container must carry a FluidContainersSnapper; the computed pose is drawn as a
			// debug ray for 5 s.
			container.GetComponent<FluidContainersSnapper>().CalculateHitPositionAndRotation(PouringPoint.position, PouringPoint.rotation, out Vector3 pos, out Quaternion rot);
			Debug.DrawRay(pos, rot * Vector3.forward, Color.magenta, 5f);
			container.transform.rotation = rot;
			container.transform.position = pos;
		}

		private void SetPreviewState(bool state)
		{
			foreach (var renderer in m_SlotPreviewRenderers)
			{
				renderer.enabled = state;
				// Colliders on the same objects follow the renderers, so a hidden preview cannot
				// be hit.
				renderer.GetComponents<Collider>().ForEach(x => x.enabled = state);
			}
		}

		private void OnContainerAmountChanged() => RequestHoverStateUpdate();

		private void SetCapPreview(bool state)
		{
			if (m_capPreview)
				m_capPreview.SetActive(state);
		}
		public void LoadState(bool isOpen, long insertedTool)
		{
			// Writes the state directly instead of calling ChangeCapState, so OnCapStateChanged is
			// not raised and the held-item checks are skipped.
			_isCapOpen = isOpen;
			_capToggleActions.Set(isOpen);

			m_PouringVisuals.SetActive(false);
			SetPreviewState(false);

			// A positive id refers to a saved tool. It is looked up in the save reference manager
			// during the LoadingObjectsState callback; a missing or non-Holdable result is
			// ignored.
			if (insertedTool > 0)
			{
				GameplayManager.LoadingObjectsState += () =>
				{
					var tool = ES3Internal.ES3ReferenceMgrBase.Current.Get(insertedTool, false) as Holdable;
					if (tool != null && tool.TryGetComponent<Holdable>(out var holdableTool))
						InsertHoldable(holdableTool);
				};
			}
		}
		#endregion //Misc

		UnityEngine.GameObject IBehaviour.gameObject => gameObject;

		UnityEngine.Transform IBehaviour.transform => transform;
	}
}
