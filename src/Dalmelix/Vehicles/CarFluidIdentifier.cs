/*
 * Asset identifying a kind of car fluid, with a localized name and description and an icon.
 */
using UnityEngine;
using UnityEngine.Localization;


namespace Dalmelix.Vehicles
{
	[CreateAssetMenu(menuName = "Gameplay/Car/Create Car Fluid Identifier")]
	public class CarFluidIdentifier : UniqueScriptableObject
	{
		[SerializeField]
		private LocalizedString m_Identifier;
		[SerializeField]
		private LocalizedString m_Description;

		[SerializeField]
		private Sprite m_Icon;
		#region Member Fields

		public string Name => m_Identifier.GetLocalizedString();

		public string Description => m_Description.GetLocalizedString();

		public Sprite Icon => m_Icon;

		#endregion
		/// <summary>
		/// Uses the UnityEngine.Object equality operator, so two assets match only when they are
		/// the same object.
		/// </summary>
		public bool Equals(CarFluidIdentifier other) => this == other;
	}
}
