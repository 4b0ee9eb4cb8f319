/*
 * Maps quality from 0–100 onto 0–1, clamping values outside that range; 50 gives 0.5.
 */
using UnityEngine;

namespace Dalmelix
{
	public static class QualityComputer
	{
		private const float MIN_QUALITY = 0f;
		private const float MAX_QUALITY = 100f;

		public static float NormalizeQuality(float quality)
		{
			return Mathf.InverseLerp(MIN_QUALITY, MAX_QUALITY, quality);
		}
	}
}
