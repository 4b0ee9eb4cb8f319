using System;
using System.Linq;
using ES3Internal;
using UnityEngine;
using Unity.Mathematics;

namespace Simplicity.SaveSystem
{
	/// <summary>
	/// Tracks activeSelf, not activeInHierarchy, so a child under an inactive parent keeps its own
	/// saved flag.
	/// </summary>
	public class SaveGameObjectState : SaveUnityObjectState<GameObject>
	{
		// ===== METHODS ===== //

		internal override bool GetState(GameObject target) => target.activeSelf;
		internal override void SetState(GameObject target, bool state) => target.SetActive(state);

		/// <summary>
		/// Registers all gameobject children (that aren't in the list already) as objects to track
		/// </summary>
		public void LoadChildren()
		{
			// Only direct children are added, never grandchildren; repeated calls add no
			// duplicates.
			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i).gameObject;
				if (!_targets.Contains(child))
				{
					_targets.Add(child);
				}
			}
		}
	}
}
