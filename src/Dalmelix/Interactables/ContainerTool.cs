/*
 * A workshop tool that counts collected items in an ItemsContainer. When a use press starts, the
 * tool forwards it to the interactable it hovers, such as a Collectable, which calls back into
 * Collect. Count changes, collections and clearing are raised as UnityEvents.
 */
using Dalmelix.Interactables.Slots;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
	[System.Serializable]
	public class CollectableEvent : UnityEvent<Collectable> { }
	[RequireComponent(typeof(ItemIdentifier), typeof(Rigidbody), typeof(ItemsContainer))]
	public class ContainerTool : InteractableWorkshopTool
	{
		[SerializeField]
		private ItemsContainer _container;
		[SerializeField]
		private ItemIdentifier _identifier;

		public UnityEvent Cleared;
		public UnityEvent AmountChanged;
		public CollectableEvent Collected;

		public int Count => _container.Count;
		public int Capacity => _container.Capacity;
		public bool IsFull => _container.IsFull;

		public PolymindGames.InventorySystem.ItemDefinition ValidItem => _container.ValidItem;

		/// <summary>
		/// Only the Start phase acts on the hovered interactable and consumes the drop cooldown;
		/// the call returns true whenever the tool is equipped and not blocked, even with nothing
		/// hovered.
		/// </summary>
		public override bool Use(UsePhase usePhase, UseAction useAction)
		{
			if (!IsEquipped || UseBlocker.IsBlocked)
				return false;

			if (usePhase == UsePhase.Start && m_Interactable != null)
			{
				m_Interactable.Use(this, useAction);
				_dropCooldown.Consume();
			}

			return true;
		}

		public bool IsValid(Collectable collectable) => _container.IsValid(collectable.gameObject);
		public bool IsValid(PolymindGames.InventorySystem.ItemDefinition definition) => _container.IsValid(definition);

		public bool Collect(IToolInteractable interactable)
		{
			if (IsFull)
			{
				return false;
			}

			if (interactable is Collectable collectable)
			{
				// Only a Collectable is accepted. The hover reference is dropped because the
				// collected object is about to be destroyed.
				m_Interactable = null;
				_container.Increment();
				AmountChanged?.Invoke();
				Collected?.Invoke(collectable);
				return true;
			}
			return false;
		}

		public int Take(int amount)
		{
			// Take returns how many were actually removed, and AmountChanged fires only when that
			// is more than zero.
			var actualAmount = _container.Take(amount);
			if (actualAmount > 0)
			{
				AmountChanged?.Invoke();
			}
			return actualAmount;
		}

		public void Clear()
		{
			// Clearing an empty container raises no events.
			if (Count <= 0)
			{
				return;
			}

			_container.Clear();
			AmountChanged?.Invoke();
			Cleared?.Invoke();
		}

		protected override void EnableHover()
		{
			m_Interactable.OnHoverEnter(this);
		}

		protected override void DisableHover()
		{
			// The hover reference is always cleared, even when nothing was hovered.
			if (m_Interactable != null)
			{
				m_Interactable.OnHoverExit(this);
			}
			m_Interactable = null;
		}
	}

}
