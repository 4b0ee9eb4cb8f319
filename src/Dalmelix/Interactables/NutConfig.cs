/*
 * Serializable data for one nut type: loose pose offsets as axis times angle and axis times
 * length, a rusted material, and accepted tools.
 */
using System.Collections.Generic;
using UnityEngine;
using PolymindGames;
using PolymindGames.InventorySystem;

namespace Dalmelix.Interactables
{
	[System.Serializable]
	public class NutConfig
	{
		[Header("Data")]
		public float Length;

		public float Angle;

		public Vector3 RotationAxis;

		public Vector3 MovementAxis;
		
		public Material RustedMaterial;

		[Space]
		[DataReferenceDetails(HasIcon = true, HasLabel = true)]
		public List<DataIdReference<ItemDefinition>> RequiredTool = null;
	}
}
