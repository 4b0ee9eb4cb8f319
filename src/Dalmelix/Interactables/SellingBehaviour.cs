using Dalmelix.Managers;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
	/// <summary>
	/// Buys loose car parts that are dropped into its trigger: pays a share of the shop price and
	/// removes the part.
	/// </summary>
	public class SellingBehaviour : MonoBehaviour
	{
		[SerializeField, Range(0f, 1f)]
		private float m_PriceMultiplier = 0.5f;

		public UnityEvent<ScriptableObject> OnItemSold = new UnityEvent<ScriptableObject>();

		public void Sell(CarPartBehaviour part)
		{
			if (part == null || part.Part == null || part.IsGrabbed || part.IsInsideSlot)
				return;

			if (GameplayManager.TryGetManager(out ICurrencyManager currency))
				currency.AddMoney(Mathf.RoundToInt(part.Part.Price * m_PriceMultiplier));

			OnItemSold.Invoke(part.Part);
			Destroy(part.gameObject);
		}

		private void OnTriggerEnter(Collider other)
		{
			Sell(other.GetComponentInParent<CarPartBehaviour>());
		}
	}
}
