/*
 * ScriptableObject asset, created from the Gameplay/Data menu, holding the Paintable and Nut
 * prefab references.
 */
using UnityEngine;

namespace Dalmelix
{
	[CreateAssetMenu(menuName = "Gameplay/Data/Prefabs Database")]
	public class PrefabsDatabase : ScriptableObject
	{
		[Header("Car Builders")]
		public GameObject Paintable;

		[Header("Parts Builders")]
		public GameObject Nut;
	}
}
