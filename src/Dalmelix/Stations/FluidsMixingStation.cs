/*
 * A station that accepts fluid only while a FluidContainerTool sits in its tool slot, and forwards
 * poured fluid into that tool. It tracks slot insertion and removal, and listens on the gameplay
 * event bus for the player grabbing or dropping holdables. Grabbing another fluid container turns
 * on the station's own interaction collider and player trigger and turns off the slotted tool's
 * colliders, and dropping reverses that. Static events tell listeners when the player enters or
 * leaves the trigger and when fluid is mixed. The event bus is fetched in Awake, before OnEnable
 * registers on it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using PolymindGames;
using System;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Interactables;
using Dalmelix.Fluids;

namespace Dalmelix.Stations
{
    public class FluidsMixingStation : MonoBehaviour, IPourInContainer, IBehaviour
    {
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField] private HoldableSlot m_ToolSlot;

        [Header("References")]
        [SerializeField] private GameObject m_Funnel;
        [SerializeField] private Collider m_InteractionsCollider;
        [SerializeField] private ColliderPlayerTrigger m_PlayerTrigger;

        [Header("Interactions")]
        [SerializeField] private InteractionData m_PouringInteraction;

        private IEventBus _eventBus;

        [field: SerializeField] public Transform PouringPoint { get; private set; }
        public FluidContainerTool FluidContainer { get; private set; }
        /// <summary>
        /// Pouring needs the station to be interactable, a container in the slot, and that
        /// container itself accepting fluid.
        /// </summary>
        public bool CanBePourIn => Interactable && FluidContainer != null && FluidContainer.CanBePourIn;
        public bool Interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public static event UnityAction<FluidsMixingStation, bool> OnShowMixingStationInfo;
        public static event UnityAction<FluidsMixingStation> OnMixingFluid;

        private void Awake()
        {
            // The funnel, interaction collider and player trigger start off and are only switched
            // on by slot and grab events.
            m_Funnel.SetActive(false);

            m_InteractionsCollider.enabled = false;

            m_PlayerTrigger.gameObject.SetActive(false);

            GameplayManager.GetManager(out _eventBus);
        }

        private void OnEnable()
        {
            m_ToolSlot.HoldableInserted += OnHoldableInserted;
            m_ToolSlot.HoldableRemoved += OnHoldableRemoved;

            _eventBus.Register<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Register<DropHoldableEvent>(OnHoldableDrop);

            m_PlayerTrigger.OnPlayerEnter.AddListener(OnPlayerEnterTrigger);
            m_PlayerTrigger.OnPlayerExit.AddListener(OnPlayerExitTrigger);
        }

        private void OnDisable()
        {
            m_ToolSlot.HoldableInserted -= OnHoldableInserted;
            m_ToolSlot.HoldableRemoved -= OnHoldableRemoved;

            _eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);

            m_PlayerTrigger.OnPlayerEnter.RemoveListener(OnPlayerEnterTrigger);
            m_PlayerTrigger.OnPlayerExit.RemoveListener(OnPlayerExitTrigger);
        }

        public IEnumerable<InteractionData> GetInteractions()
        {
            return new InteractionData[]
            {
                m_PouringInteraction,
            };
        }

        public void PourIn(Fluid fluid)
        {
            if (CanBePourIn)
            {
                FluidContainer.PourIn(fluid);
                // Raised only when the fluid was actually forwarded to the slotted container.
                OnMixingFluid?.Invoke(this);
            }
        }

        private void OnHoldableInserted()
        {
            var holdable = m_ToolSlot.Holdable;

            // Only a FluidContainerTool makes the station a mixing target.
            FluidContainer = holdable as FluidContainerTool;
            if (FluidContainer == null)
            {
                return;
            }

            m_Funnel.SetActive(true);
            // The funnel is placed at the inserted tool's pouring point.
            m_Funnel.transform.position = FluidContainer.PouringPoint.position;

            // If the local player is already holding something when the tool is inserted, it is
            // handled as a fresh grab so the colliders match the current state.
            if (PolymindGames.Player.LocalPlayer.TryGetModule<IHoldingModule>(out var holding) && holding.IsHolding)
            {
                OnHoldableGrab(holding.Holding);
            }
        }

        private void OnHoldableRemoved()
        {
            // Clearing FluidContainer makes CanBePourIn false at once.
            FluidContainer = null;

            m_Funnel.SetActive(false);
        }

        private void OnHoldableGrab(GrabHoldableEvent ctx)
        {
            OnHoldableGrab(ctx.Holdable);
        }

        private void OnHoldableGrab(IHoldable holdable)
        {
            // Both conditions are needed: a container must be in the slot, and the grabbed
            // holdable must itself carry a FluidContainerTool.
            if (FluidContainer != null && holdable.gameObject.TryGetComponent<FluidContainerTool>(out FluidContainerTool fluidContainer))
            {
                m_InteractionsCollider.enabled = true;
                m_PlayerTrigger.gameObject.SetActive(true);

                FluidContainer.SetInteractionColliders(false);
            }
        }

        private void OnHoldableDrop(DropHoldableEvent ctx)
        {
            OnHoldableDrop(ctx.Holdable);
        }

        private void OnHoldableDrop(IHoldable holdable)
        {
            // Any drop turns the station's interaction off, whatever was dropped, and the slotted
            // tool gets its colliders back.
            m_InteractionsCollider.enabled = false;
            m_PlayerTrigger.gameObject.SetActive(false);

            // Unity's object truth test, which is false when no tool is slotted or the tool has
            // been destroyed.
            if (FluidContainer)
            {
                FluidContainer.SetInteractionColliders(true);
            }
        }

        private void PlaceInMixingStation(FluidContainerTool fluidContainer)
        {
            // Snaps a tool to the slot's default insert pose and moves the funnel to the tool's
            // pouring point.
            fluidContainer.transform.position = m_ToolSlot.DefaultInsertTransform.position;
            fluidContainer.transform.rotation = m_ToolSlot.DefaultInsertTransform.rotation;

            m_Funnel.transform.position = fluidContainer.PouringPoint.position;
            m_Funnel.SetActive(true);
        }

        private void PlaceOnTargetPositionAndRotation(FluidContainerTool fluidContainer)
        {
            // Expects a FluidContainersSnapper on the tool, which computes the pose that aligns
            // the tool with this station's PouringPoint.
            fluidContainer.GetComponent<FluidContainersSnapper>().CalculateHitPositionAndRotation(PouringPoint, out var hitPosition, out var hitRotation);

            fluidContainer.transform.position = hitPosition;
            fluidContainer.transform.rotation = hitRotation;
        }

        private void OnPlayerEnterTrigger()
        {
            // A static event, so one listener covers every station; the bool is true on enter and
            // false on exit.
            OnShowMixingStationInfo?.Invoke(this, true);
        }

        private void OnPlayerExitTrigger()
        {
            OnShowMixingStationInfo?.Invoke(this, false);
        }
    }
}
