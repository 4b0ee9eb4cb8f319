using System.Linq;
using System.Collections.Generic;
using ES3Internal;
using UnityEngine;
using Unity.Mathematics;

namespace Simplicity.SaveSystem
{
	/// <summary>
	/// Component that saves a SkinnedMeshRenderer's BlendShapes
	/// </summary>
	[AddComponentMenu("Saving/Save Skinned Mesh Blend Shapes")]
	public class SaveSkinnedMeshBlendShapes : MonoBehaviour
	{
		// ===== FIELDS ==== //

		[SerializeField] private SkinnedMeshRenderer _renderer = null;


		// ===== METHODS ==== //

		/// <summary>
		/// Gets a list of all blend shape values on the assigned SkinnedMesh Renderer
		/// </summary>
		/// <returns>A list of floats</returns>
		public List<float> GetBlendShapes()
		{
			var values = new List<float>();

			// Reads the shared mesh's count, so the list length equals the number of blend shapes
			// on that mesh.
			for (int i = 0; i < _renderer.sharedMesh.blendShapeCount; i++)
			{
				values.Add(_renderer.GetBlendShapeWeight(i));
			}
			return values;
		}

		/// <summary>
		/// Sets the SkinnedMeshRenderer's blend shapes using a list of floats
		/// </summary>
		/// <param name="weights">The blend shape values to reload from</param>
		public void SetBlendShapes(List<float> weights)
		{
			// Stops at the shorter of the mesh's shape count and the saved list, so a mesh whose
			// shape count changed loads without going out of range; extra shapes keep their
			// current weight.
			for (int i = 0; i < _renderer.sharedMesh.blendShapeCount && i < weights.Count; i++)
			{
				_renderer.SetBlendShapeWeight(i, weights[i]);
			}
		}

		// ===== UNITY MESSAGES ===== //

		private void Reset()
		{
			// Fills the renderer from the same GameObject when the component is added or reset in
			// the editor.
			_renderer = GetComponent<SkinnedMeshRenderer>();
		}
	}
}
