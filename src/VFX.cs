/*
 * Spawns a copy of a particle system at a given position and rotation, plays it, and schedules its
 * destruction.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public static class VFX
{
    public static void ShowParticles(ParticleSystem particle, Vector3 position, Quaternion rotation)
    {
        // A null prefab spawns nothing.
        if (particle == null)
            return;

        ParticleSystem instParticle = Object.Instantiate(particle, position, rotation);
        // Stopping and clearing first, children included, makes the copy start a fresh emission
        // from its new pose.
        instParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		instParticle.Play(true);
        // The GameObject is destroyed once the main module's duration in seconds has passed.
        Object.Destroy(instParticle.gameObject, instParticle.main.duration);
    }
}
