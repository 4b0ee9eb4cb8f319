/*
 * A holdable slot on a car that accepts the jack tool and links it to the car's ICarJackModule.
 * The module is resolved from the parent Car right away or once the car reports initialization.
 * Placing a jack connects it, removing it detaches it, and LoadState restores a saved jack
 * together with its lift progress.
 */
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Interactables
{
	public class CarJackToolSlot : HoldableSlot
	{
		[SerializeField]
		private Transform m_RotationPivot;
		[SerializeField]
		public WheelIdentifier m_ActiveWheels;

		private Car m_Car;

		public CarJackTool CarJack => Holdable as CarJackTool;
		public Transform RotationPivot => m_RotationPivot;
		public ICarJackModule CarJackModule { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			// Until the Car is initialized, CarJackModule stays null; the handler fills it in and
			// unsubscribes itself.
			m_Car = GetComponentInParent<Car>();
			if (m_Car.IsInitialized)
			{
				CarJackModule = m_Car.GetModule<ICarJackModule>();
			}
			else
			{
				m_Car.OnInitialized += OnInitialized;
			}
		}

		/// <summary>
		/// HasFlag is true only when every bit of wheelIdentifier is set in m_ActiveWheels.
		/// </summary>
		public bool IsActivatingWheel(WheelIdentifier wheelIdentifier) => m_ActiveWheels.HasFlag(wheelIdentifier);

		private void OnInitialized()
		{
			m_Car.OnInitialized -= OnInitialized;

			CarJackModule = m_Car.GetModule<ICarJackModule>();
		}

		/// <summary>
		/// The slot accepts a jack only while the module allows connecting one.
		/// </summary>
		public override bool IsInteractionEnabled(ICharacter character) => base.IsInteractionEnabled(character) && CarJackModule.CanConnectJack();
		public override void HandleInteraction(ICharacter character)
		{
			base.HandleInteraction(character);
			// Connects only if the base interaction actually left a holdable in the slot.
			if (IsOccupied)
				CarJackModule.ConnectJack(this);
		}
		public override void OnToolRemoved()
		{
			base.OnToolRemoved();
			CarJackModule.RemoveJack();
		}
		public override void ForceRemove()
		{
			if (!IsOccupied)
				return;

			Holdable.ForceSlotRemove();
		}

		public void LoadState(long holdableRef, float progress)
		{
			LoadState(holdableRef);
			// A reference of 0 or less means the slot was saved empty. Otherwise reconnecting
			// waits for LoadingObjectsState so the referenced jack is in place; progress is the
			// saved normalized value.
			if(holdableRef > 0)
			{
				GameplayManager.LoadingObjectsState += delegate
				{
					if (IsOccupied)
					{
						CarJackModule.ConnectJack(this);
						CarJack.SetNormalizedProgress(progress);
					}
				};
			}
		}
	}
}
