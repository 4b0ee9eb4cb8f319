/*
 * Builds a lookup from each configured paint colour to a CwColor object spawned for it. The
 * objects are spawned under this transform, and other code queries them by colour data. Setup must
 * run before GetCWColor or Colors return anything.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using PaintCore;
using UnityEngine;

namespace Dalmelix.Managers
{
	public class PaintColorsManager : MonoBehaviour, IColorsManager
	{
		[SerializeField]
		private PaintColorsList _colorsList;
		private Dictionary<PaintColorData, CwColor> _colors = new();

		public IEnumerable<PaintColorData> Colors => _colors.Keys;
		
		public void Setup()
		{
			foreach (PaintColorData data in _colorsList.Colors)
			{
				// Dictionary.Add throws if _colorsList contains the same PaintColorData twice.
				_colors.Add(data, data.SpawnColor(transform));
			}
		}

		/// <summary>
		/// Returns the type's default, null, for a colour that was not in the list when Setup ran.
		/// </summary>
		public CwColor GetCWColor(PaintColorData color) => _colors.GetValueOrDefault(color);
	}
}
