/*
 * Asset identifying a car model. It can have a parent to form a chain of variants, and it gives a
 * localized name and an NPC sitting animation.
 */
using Dalmelix.Gameplay.NPC;
using UnityEngine;
using UnityEngine.Localization;


namespace Dalmelix.Vehicles
{
	[CreateAssetMenu(menuName = "Gameplay/Car/Create Car Identifier")]
	public class CarIdentifier : UniqueScriptableObject
	{
		[SerializeField]
		private CarIdentifier m_Parent;

		[Space]
		[SerializeField]
		private LocalizedString m_CarName;
		[Space]
		[SerializeField]
		private NpcAnimationSitting m_SittingAnimation = NpcAnimationSitting.None;
		#region Member Fields

		public string CarName => m_CarName.GetLocalizedString();

		public bool IsOriginalVersion => m_Parent == null;

		public bool HasParent => m_Parent != null;

		/// <summary>
		/// Follows parents recursively to the top: with A parent of B parent of C, C.RootCar is A.
		/// </summary>
		public CarIdentifier RootCar
		{
			get
			{
				if (!HasParent)
					return this;

				return m_Parent.RootCar;
			}
		}

		public NpcAnimationSitting SittingAnimation => m_SittingAnimation;

		/// <summary>
		/// Matches the same id, or a relation one level apart in either direction. With A parent of
		/// B parent of C, B matches A and C, but C.Equals(A) is false.
		/// </summary>
		public bool Equals(CarIdentifier otherIdentifier)
		{
			if (otherIdentifier != null)
			{
				if (otherIdentifier.UniqueID.Equals(UniqueID))
					return true;

				if (m_Parent != null && otherIdentifier.UniqueID.Equals(m_Parent.UniqueID))
					return true;

				if (otherIdentifier.m_Parent != null && otherIdentifier.m_Parent.UniqueID.Equals(UniqueID))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Walks the whole parent chain of other, so A.IsEqualOrChild(C) is true in the chain
		/// above, while C.IsEqualOrChild(A) is false.
		/// </summary>
		public bool IsEqualOrChild(CarIdentifier other)
		{
			if (other == null)
				return false;

			if (other.UniqueID.Equals(UniqueID))
				return true;
			
			return other.HasParent && IsEqualOrChild(other.m_Parent);
		}
		#endregion
	}
}
