/*
 * Asset pairing a view prefab with the NutConfig that Nut reads.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
	[CreateAssetMenu(menuName = "Prefabs Data/Create Screw Prefab")]
	public class NutPrefab : ScriptableObject
	{
		public GameObject ViewPrefab;
		public NutConfig Config;
	}
}
