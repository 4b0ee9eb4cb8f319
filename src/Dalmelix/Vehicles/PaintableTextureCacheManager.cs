/*
 * Collects the PaintableTextureCache instances that car parts register and unregister; the HashSet
 * ignores a repeated registration and the removal of an unknown cache.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Vehicles
{
	public class PaintableTextureCacheManager : MonoBehaviour, IPaintableTextureCacheManager, IGameplayManager, IBehaviour
	{
		private const bool CACHING_ENABLED = false;
		private const int PER_CACHE_SIZE = 1024;

		private readonly HashSet<PaintableTextureCache> _caches = new();

		private readonly Cooldown _updateCooldown = new Cooldown(0.2f);

		public void Setup()
		{
		}

		public void RegisterCache(PaintableTextureCache cache)
		{
			_caches.Add(cache);
		}

		public void UnregisterCache(PaintableTextureCache cache)
		{
			_caches.Remove(cache);
		}

		private void Update()
		{
			// Reads the cooldown's IsReady each frame and discards the result.
			_ = _updateCooldown.IsReady;
		}
	}
}
