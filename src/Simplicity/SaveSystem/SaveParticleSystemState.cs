/*
 * Saves whether each tracked particle system is playing, and on load plays or stops it to match.
 */
using ES3Internal;
using UnityEngine;
using Unity.Mathematics;

namespace Simplicity.SaveSystem
{
	public class SaveParticleSystemState : SaveUnityObjectState<ParticleSystem>
	{
		// ===== METHODS ===== //

		internal override bool GetState(ParticleSystem target) => target.isPlaying;

		internal override void SetState(ParticleSystem target, bool state)
		{
			if (state)
			{
				target.Play();
			}
			else
			{
				target.Stop();
			}
		}
	}
}
