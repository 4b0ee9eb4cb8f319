/*
 * Keeps a PNG snapshot of one paintable mesh texture, plus a dirty flag that non-preview
 * modifications set. GetData re-encodes while dirty, CacheData and LoadData clear the flag, and
 * IsReadyToCache turns true once the texture has stayed unmodified for more than five seconds: a
 * last change at 10 s makes it ready after 15 s.
 */
using System;
using PaintIn3D;
using UnityEngine;

namespace Dalmelix.Vehicles
{
	public class PaintableTextureCache : IDisposable
	{
		private const float CACHE_DELAY = 5f;
		private bool _isDirty;
		private float _lastUpdate;
		private byte[] _cachedData;

		public PaintableTextureCache(CwPaintableMeshTexture meshTexture)
		{
			Target = meshTexture;
			Target.OnModified += OnTargetModified;
			_isDirty = true;
			_lastUpdate = Time.timeSinceLevelLoad;
		}

		private void OnTargetModified(bool preview)
		{
			if (preview)
				return;
			_isDirty = true;
			_lastUpdate = Time.timeSinceLevelLoad;
		}

		public CwPaintableMeshTexture Target { get; }

		public bool IsReadyToCache => _isDirty && Time.timeSinceLevelLoad - _lastUpdate > CACHE_DELAY;
		public int TextureSize => Target.Width;

		public void CacheData()
		{
			_isDirty = false;
			_cachedData = Target.GetPngData(false);
		}

		public byte[] GetData()
		{

			// GetData leaves _isDirty set, so each call re-encodes until CacheData or LoadData
			// clears it.
			if (_isDirty)
				_cachedData = Target.GetPngData(false);

			return _cachedData;
		}

		public void LoadData(byte[] data)
		{
			if (!Target.Activated)
				Target.Activate();
			Target.LoadFromData(data, true);
			_cachedData = data;
			_isDirty = false;
		}

		public void Dispose()
		{
			if (Target)
				Target.OnModified -= OnTargetModified;
		}
	}
}
