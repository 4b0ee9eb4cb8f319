/*
 * Shows an optional car part only when every slot it depends on holds a part. While enabled, it
 * listens to attach, detach and initialization events on each slot. It applies its first state
 * only after all slots report that they are initialized. An empty slot list counts as all
 * occupied, so the part is shown.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Dalmelix.Vehicles
{
	public class CarAdditionalPart : MonoBehaviour
	{
		public List<CarPartSlot> m_DependentSlots = new();
		public List<Renderer> m_TargetRenderes = new();
		public List<GameObject> m_TargetGameObjects = new();

		private void OnEnable()
		{
			foreach (var slot in m_DependentSlots)
			{
				slot.OnPartAttached += UpdateState;
				slot.OnPartDetached += UpdateState;
				slot.Initialized += OnSlotInitialized;
			}
		}

		private void OnDisable()
		{
			foreach (var slot in m_DependentSlots)
			{
				slot.OnPartAttached -= UpdateState;
				slot.OnPartDetached -= UpdateState;
				slot.Initialized -= OnSlotInitialized;
			}
		}

		/// <summary>
		/// Called once for each slot that initializes; it returns early until the last one is
		/// ready, so a half-initialized set of slots never hides the part.
		/// </summary>
		void OnSlotInitialized()
		{
			foreach (var slot in m_DependentSlots)
			{
				if (!slot.IsInitialized)
					return;
			}
			
			UpdateState();
		}

		private void UpdateState(CarPartBehaviour carPart) => UpdateState();

		private void UpdateState()
		{
			// The same visibility is applied both to the renderers and to the whole GameObjects.
			bool visible = ShouldBeVisible();
			foreach (var rend in m_TargetRenderes)
				rend.enabled = visible;
			foreach (var go in m_TargetGameObjects)
				go.SetActive(visible);
		}

		private bool ShouldBeVisible()
		{
			foreach (var slot in m_DependentSlots)
			{
				if (!slot.IsOccupied)
					return false;
			}
			return true;
		}

	}
}
