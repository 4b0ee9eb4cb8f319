/*
 * Gathers PaintIn3D mesh textures and channel, colour and coverage detectors for one car part into
 * counters keyed by PaintableProperty, update-event sources and per-texture byte caches.
 * Initialize builds these dictionaries once, from Awake or from LoadCounters, and OnDestroy
 * unhooks and releases them. Callers read progress through Has, GetCurrentPixels and HasChanged,
 * and subscribe through RegisterOnUpdate. They save and restore state through GetCountersData and
 * LoadCounters for counters, and through GetTextureData and ApplyTexture for texture bytes. The
 * caches are also handed to an IPaintableTextureCacheManager when one can be found.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using MELRALIX;
using PaintCore;
using PaintIn3D;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
	public class PaintableCarElement : MonoBehaviour
	{
		[field: SerializeField]
		public CarSlotIdentifier Identifier { get; private set; }
		
		[Header("Element data")]
		[SerializeField] private Texture m_Mask;
		public Texture Mask => m_Mask;
		
		[Header("Paintable Textures")]
		[SerializeField] private CwPaintableMeshTexture _colorTexture;
		[SerializeField] private CwPaintableMeshTexture _normalsTexture;
		[SerializeField] private CwPaintableMeshTexture _maskTexture;
		[SerializeField] private CwPaintableMeshTexture _displacementTexture;
		[SerializeField] private CwPaintableMeshTexture _detailsTexture;
		[SerializeField] private CwPaintableMeshTexture _progressTexture;
		[SerializeField] private CwPaintableMeshTexture _maskingTexture;
		[SerializeField] private CwPaintableMeshTexture _coverageTexture;
		[SerializeField] private CwPaintableMeshTexture _paintTexture;

		[Header("Counters")]
		[SerializeField] private CwChannelCounter _progress;
		[SerializeField] private CwChannelCounter _dents;
		[SerializeField] private CWComputeColorsCounter _colors;
		/// <summary>
		/// Backs Total, PaintCoverage, MetalVisible, FreshPaintCoverage and the three coverage-key
		/// counters, and is itself the update event source for several of them.
		/// </summary>
		[SerializeField] private CWCoverageDetector _coverage;

		[Header("References")]
		[SerializeField] private Collider[] _paintableColliders;

		private readonly Dictionary<PaintableProperty, IPaintableCounter> _counters = new();
		/// <summary>
		/// Every property gets a counter, but Total gets no entry here, so RegisterOnUpdate ignores
		/// it.
		/// </summary>
		private readonly Dictionary<PaintableProperty, IUpdatedEvent> _events = new();
		/// <summary>
		/// Holds the ChangeCounters and the ColorCounter so OnDestroy can unhook them from their
		/// detectors' events.
		/// </summary>
		private readonly List<IDisposable> _disposables = new();
		private readonly Dictionary<PaintableTexture, PaintableTextureCache> _textureCaches = new();
		
		/// <summary>
		/// Guards Initialize, whose Dictionary.Add calls would throw on a repeated key, so the
		/// build must run only once.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// Set by OnToolUsed and never reset here; until it is true, HasChanged reports false for
		/// every property.
		/// </summary>
		public bool AnyToolUsed { get; set; }
		private ColorCounter _colorCounter;
		public Car Car { get; private set; }

		public CwPaintableMeshTexture ColorTexture => _colorTexture;
		
		
		/// <summary>
		/// Keys returned by CreateCoverageData, which CoveragePaintableCounter uses to look up its
		/// coverage entry.
		/// </summary>
		private string _rustCoverageHash;
		private string _dirtCoverageHash;
		private string _fillCoverageHash;
		
		private void Awake()
		{
			Initialize();
		}

		private void OnDestroy()
		{
			foreach (var disposeable in _disposables)
				disposeable.Dispose();
			
			// The null-conditional call covers the case where no manager is found; each cache is
			// still disposed.
			GameplayManager.TryGetManager(out IPaintableTextureCacheManager cacheManager);
			foreach (var cache in _textureCaches)
			{
				cacheManager?.UnregisterCache(cache.Value);
				cache.Value.Dispose();
			}
			
			_counters.Clear();
			_disposables.Clear();
			_textureCaches.Clear();
		}
		
		public long GetTotalPixels()
		{
			var statistics = _coverage.GetStatistics();
			return statistics.Total;
		}

		
		
		public void Initialize()
		{
			// A second call, such as LoadCounters after Awake, returns here so nothing is added
			// twice.
			if (_isInitialized) return;

			// Masks are assigned before any counter or coverage entry is built from these
			// detectors.
			if (m_Mask != null)
			{
				_progress.MaskTexture = m_Mask;
				_dents.MaskTexture = m_Mask;
				_colors.MaskTexture = m_Mask;
				_coverage.MaskTexture = m_Mask;
			}
			
			_counters.Add(PaintableProperty.Total, new FuncCounter(GetTotalPixels));
			
			// Channel mapping on _progress: R is rust removed, G fill polish, B paint polish, A
			// dirt cleaned; each ChangeCounter serves as counter, event source and disposable at
			// once.
			var rustCounter = new ChangeCounter(CwChannel.R, _progress);
			_counters.Add(PaintableProperty.RustRemoved, rustCounter);
			_events.Add(PaintableProperty.RustRemoved, rustCounter);
			_disposables.Add(rustCounter);

			var fillCounter = new ChangeCounter(CwChannel.G, _progress);
			_counters.Add(PaintableProperty.FillPolish, fillCounter);
			_events.Add(PaintableProperty.FillPolish, fillCounter);
			_disposables.Add(fillCounter);
			
			var paintCounter = new ChangeCounter(CwChannel.B, _progress);
			_counters.Add(PaintableProperty.PaintPolish, paintCounter);
			_events.Add(PaintableProperty.PaintPolish, paintCounter);
			_disposables.Add(paintCounter);
			
			var dentsCounter = new ChangeCounter(CwChannel.A, _progress);
			_counters.Add(PaintableProperty.DirtCleaned, dentsCounter);
			_events.Add(PaintableProperty.DirtCleaned, dentsCounter);
			_disposables.Add(dentsCounter);
			
			var dentsFilledCounter = new ChangeCounter(CwChannel.R, _dents);
			_counters.Add(PaintableProperty.DentsFilled, dentsFilledCounter);
			_events.Add(PaintableProperty.DentsFilled, dentsFilledCounter);
			_disposables.Add(dentsFilledCounter);

			_colorCounter = new ColorCounter(_colors);
			_disposables.Add(_colorCounter);
			_counters.Add(PaintableProperty.PaintCoverage, new FuncCounter(() =>
			{
				var statistics = _coverage.GetStatistics();
				uint total = statistics.Total;
				// Yields the pixels not covered by fresh or original paint: total 1000, fresh 300,
				// original 500 gives 200. A painted count of 1200 is clamped to 1000 and gives 0,
				// so the unsigned subtraction never wraps.
				uint painted = statistics.FreshPaint + statistics.OriginalPaint;

				// csharpier-ignore
				if (painted > total) 
					painted = total;

				// csharpier-ignore
				return painted > total ? 0 : total - painted;
			}));
			// Computed from _coverage but notified through the colour counter, as
			// FreshPaintCoverage is below.
			_events.Add(PaintableProperty.PaintCoverage, _colorCounter);
			
			// 数据检测器
			_rustCoverageHash = _coverage.CreateCoverageData(_progress.PaintableTexture, CwChannel.R, new Vector4(0f, 1f, 1f, 0f));
			_dirtCoverageHash = _coverage.CreateCoverageData(_progress.PaintableTexture, CwChannel.A, new Vector4(0f, 1f, 1f, 0f));
			_fillCoverageHash = _coverage.CreateCoverageData(_progress.PaintableTexture, CwChannel.G, new Vector4(0f, 0f, 1f, 0f));
			
			_counters.Add(PaintableProperty.RustCoverage, new CoveragePaintableCounter(_coverage, _rustCoverageHash));
			// RustCoverage, DirtCoverage, FillCoverage and MetalVisible share _coverage as event
			// source, so a handler registered for any one of them fires on every coverage update.
			_events.Add(PaintableProperty.RustCoverage, _coverage);
			
			_counters.Add(PaintableProperty.DirtCoverage, new CoveragePaintableCounter(_coverage, _dirtCoverageHash));
			_events.Add(PaintableProperty.DirtCoverage, _coverage);
			
			_counters.Add(PaintableProperty.FillCoverage, new CoveragePaintableCounter(_coverage, _fillCoverageHash));
			_events.Add(PaintableProperty.FillCoverage, _coverage);
			
			_counters.Add(PaintableProperty.MetalVisible, new FuncCounter(() =>
			{
				var statistics = _coverage.GetStatistics();
				return statistics.MetalVisible;
			}));
			_events.Add(PaintableProperty.MetalVisible, _coverage);
			
			_counters.Add(PaintableProperty.FreshPaintCoverage, new FuncCounter(() =>
			{
				var statistics = _coverage.GetStatistics();
				return statistics.FreshPaint;
			}));
			_events.Add(PaintableProperty.FreshPaintCoverage, _colorCounter);
			
			
			// Textures caching
			_textureCaches.Add(PaintableTexture.Color, new PaintableTextureCache(_colorTexture));
			_textureCaches.Add(PaintableTexture.Normals, new PaintableTextureCache(_normalsTexture));
			_textureCaches.Add(PaintableTexture.Mask, new PaintableTextureCache(_maskTexture));
			_textureCaches.Add(PaintableTexture.Displacement, new PaintableTextureCache(_displacementTexture));
			_textureCaches.Add(PaintableTexture.Details, new PaintableTextureCache(_detailsTexture));
			_textureCaches.Add(PaintableTexture.Progress, new PaintableTextureCache(_progressTexture));
			_textureCaches.Add(PaintableTexture.Masking, new PaintableTextureCache(_maskingTexture));
			_textureCaches.Add(PaintableTexture.Coverage, new PaintableTextureCache(_coverageTexture));
			_textureCaches.Add(PaintableTexture.Paint, new PaintableTextureCache(_paintTexture));
			
			// Registration happens only if a cache manager is found at this point.
			if (GameplayManager.TryGetManager(out IPaintableTextureCacheManager cacheManager))
				foreach (var cache in _textureCaches) 
					cacheManager.RegisterCache(cache.Value);

			_isInitialized = true;
		}

		public void OnToolUsed(WorkshopTool tool)
		{
			AnyToolUsed = true;
		}

		public byte[] GetTextureData(PaintableTexture texture)
		{
			// Unknown textures give an empty array instead of cache data.
			if (_textureCaches.TryGetValue(texture, out var data))
				return data.GetData();

			return Array.Empty<byte>();
		}
		
		private void Clear()
		{
			// Only components on this GameObject are cleared, each through its own Clear.
			foreach (var meshTexture in GetComponents<CwPaintableMeshTexture>())
			{
				meshTexture.Clear();
			}
		}

		public void Paint(Color color)
		{
			// Color is assigned before Clear because Clear refills the texture with its current
			// Color; both textures get the same fill.
			_colorTexture.Color = color;
			_colorTexture.Clear();
			_paintTexture.Color = color;
			_paintTexture.Clear();
		}

		/// <summary>
		/// False for a property with no counter, or whose counter has no value yet, such as a
		/// ChangeCounter whose Maximal is still 0.
		/// </summary>
		public bool Has(PaintableProperty property) => _counters.TryGetValue(property, out var counter) && counter.HasValue;

		public long GetCurrentPixels(PaintableProperty property)
		{
			if (!Has(property))
				return 0;
			return _counters[property].Current;
		}

		/// <summary>
		/// 非简单的数值比较，而是通过各种检测工具来判断是否发生了变化
		/// </summary>
		public bool HasChanged(PaintableProperty property)
		{
			// Nothing counts as changed before any tool was used; for FuncCounter properties,
			// whose HasChanged is always true, the result is just AnyToolUsed.
			if (!AnyToolUsed)
				return false;
			if (!Has(property))
				return false;
			return _counters[property].HasChanged;
		}

		/// <summary>
		/// The PaintColorData overload first maps to a CwColor and gives 0 when no mapping exists.
		/// </summary>
		public long GetPaintPixels(PaintColorData color) => _colorCounter.GetColorPixels(color);
		public long GetPaintPixels(CwColor color) => _colorCounter.GetColorPixels(color);

		public long GetTotalPaintedPixels() => _colorCounter.GetTotalPaintedPixels();

		public void RegisterOnUpdate(PaintableProperty property, UnityAction action)
		{
			// Properties without an event source, such as Total, are skipped silently;
			// UnregisterOnUpdate does the same.
			if (!_events.ContainsKey(property))
				return;
			_events[property].OnUpdated += action;
		}

		public void UnregisterOnUpdate(PaintableProperty property, UnityAction action)
		{
			if (!_events.ContainsKey(property))
				return;
			_events[property].OnUpdated -= action;
		}

		public void MarkCarPossessed(bool possessed)
		{
			// Colliders are disabled while possessed and re-enabled on release; a null array does
			// nothing.
			if (_paintableColliders == null)
				return;
			foreach (var col in _paintableColliders)
				col.enabled = !possessed;
		}

		public void Bind(Car car) => Car = car;
		
		public void Unbind() => Car = null;
		
		public List<SaveCounterData> GetCountersData()
		{
			var counters = new List<SaveCounterData>();

			// Only ChangeCounters are saved, which covers the four progress channels and dents;
			// the other counters read live detector data.
			foreach (var counter in _counters)
			{
				if (counter.Value is ChangeCounter changeCounter)
				{
					counters.Add(new SaveCounterData
					{
						Property = counter.Key,
						Current = changeCounter.Current,
						Maximal = changeCounter.Maximal
					});
				}
			}

			return counters;
		}

		public void LoadCounters(List<SaveCounterData> countersData)
		{
			// Makes sure the counters exist before restoring; if already initialized, this does
			// nothing.
			Initialize();
			foreach (var counterData in countersData)
			{
				// Saved entries for a property with no counter, or with a counter that is not a
				// ChangeCounter, are skipped.
				if (_counters.ContainsKey(counterData.Property))
				{
					if (_counters[counterData.Property] is ChangeCounter changeCounter)
					{
						changeCounter.UpdateData(counterData.Current, counterData.Maximal);
					}
				}
			}
			
			// Once loaded object state is applied, all nine textures raise a non-preview
			// modification, which marks each PaintableTextureCache dirty.
			GameplayManager.AfterObjectsStateLoaded += ()=>
			{
				_colorTexture.NotifyOnModified(false);
				_normalsTexture.NotifyOnModified(false);
				_maskTexture.NotifyOnModified(false);
				_displacementTexture.NotifyOnModified(false);
				_detailsTexture.NotifyOnModified(false);
				_progressTexture.NotifyOnModified(false);
				_maskingTexture.NotifyOnModified(false);
				_coverageTexture.NotifyOnModified(false);
				_paintTexture.NotifyOnModified(false);
			};
		}

		public void ApplyTexture(PaintableTexture texture, byte[] data)
		{
			// Unknown textures are ignored; otherwise the bytes replace the texture and become its
			// cached copy.
			if (_textureCaches.TryGetValue(texture, out var cache))
				cache.LoadData(data);
		}

		private void ApplyMaskSize()
		{
			if (m_Mask == null)
				return;
			
			foreach (var meshTexture in GetComponents<CwPaintableMeshTexture>())
			{
				meshTexture.Width = m_Mask.width;
				meshTexture.Height = m_Mask.height;
			}
		}
		
		/// <summary>
		/// Relays CWComputeColorsCounter's OnUpdated through IUpdatedEvent and exposes per-colour
		/// pixel counts.
		/// </summary>
		private class ColorCounter : IDisposable, IUpdatedEvent
		{
			private readonly CWComputeColorsCounter _counter;

			public ColorCounter(CWComputeColorsCounter counter)
			{
				_counter = counter;
				_counter.OnUpdated += OnCounterUpdated;
			}

			public void Dispose()
			{
				// Unity's equality check also skips a detector component that has already been
				// destroyed.
				if (_counter != null)
					_counter.OnUpdated -= OnCounterUpdated;
			}

			public event UnityAction OnUpdated;
			
			public long GetColorPixels(PaintColorData color)
			{
				var cwColor = GameplayManager.GetManager<IColorsManager>().GetCWColor(color);
				if (cwColor == null)
					return 0;
				return GetColorPixels(cwColor);
			}

			public long GetColorPixels(CwColor color) => _counter.Count(color);

			public long GetTotalPaintedPixels()
			{
				// When the detector's Total is 0, this returns 1 without calling TotalPainted.
				return _counter.Total == 0 ? 1 : _counter.TotalPainted();
			}
			
			private void OnCounterUpdated()
			{
				OnUpdated?.Invoke();
			}
		}

		[Serializable]
		public class SaveCounterData
		{
			public PaintableProperty Property;
			public long Current;
			public long Maximal;
		}
		/// <summary>
		/// 计数器机制
		/// 检测更改次数机制
		/// </summary>
		private class ChangeCounter : IDisposable, IUpdatedEvent, IPaintableCounter
		{
			protected readonly CwChannel m_Channel;
			protected readonly CwChannelCounter m_Counter;

			/// <summary>
			/// Changed means Current fell below 99% of the peak: with Maximal 10000 the threshold
			/// is 9900, so 9950 is unchanged and 9800 is changed.
			/// </summary>
			public bool HasChanged => Current < Maximal * 0.99f;
			public bool HasValue => Maximal > 0;
			public long Current { get; private set; }
			public long Maximal { get; private set; }

			public ChangeCounter(CwChannel channel, CwChannelCounter counter)
			{
				m_Counter = counter;
				m_Channel = channel;
				m_Counter.OnUpdated += Update;
			}

			public void Dispose()
			{
				if (m_Counter != null)
					m_Counter.OnUpdated -= Update;
			}

			public event UnityAction OnUpdated;

			public void Update()
			{
				// Maximal is a running peak of the channel count and stays put as Current falls;
				// OnUpdated is not raised while the peak is still 0.
				Current = GetValue();
				if (Current > Maximal)
					Maximal = Current;
				if (Maximal != 0f)
					OnUpdated?.Invoke();
			}

			protected int GetValue()
			{
				// A missing detector or an unlisted channel reads as 0.
				if (m_Counter == null)
					return 0;

				return m_Channel switch
				{
					CwChannel.R => m_Counter.CountR,
					CwChannel.G => m_Counter.CountG,
					CwChannel.B => m_Counter.CountB,
					CwChannel.A => m_Counter.CountA,
					_           => 0
				};
			}

			public void UpdateData(long current, long maximal)
			{
				// Restores saved values directly, bypassing the peak rule; the next Update still
				// raises Maximal if the live count is higher.
				Current = current;
				Maximal = maximal;
			}
		}

		/// <summary>
		/// Shared event shape that lets detectors and counters sit in the same _events dictionary.
		/// </summary>
		public interface IUpdatedEvent
		{
			public event UnityAction OnUpdated;
		}
	}

	/// <summary>
	/// 数据考批器
	/// 检测比对数值数据机制
	/// </summary>
	public class CoveragePaintableCounter : IPaintableCounter
	{
		private readonly CWCoverageDetector _coverageDetector;
		private readonly string _hash;

		public CoveragePaintableCounter(CWCoverageDetector coverageDetector, string hash)
		{
			_coverageDetector = coverageDetector;
			_hash = hash;
		}
		
		/// <summary>
		/// HasChanged and HasValue both report whether the detector holds data for this key;
		/// Current asks it for that entry's covered pixels.
		/// </summary>
		public bool HasChanged => _coverageDetector.HasValue(_hash);
		public bool HasValue => _coverageDetector.HasValue(_hash);
		public long Current => _coverageDetector.GetCoverPixels(_hash);
	}
	
	/// <summary>
	/// Evaluates its delegate on every Current read, and always reports a value and a change.
	/// </summary>
	public class FuncCounter : IPaintableCounter
	{
		private readonly Func<long> _current;

		public FuncCounter(Func<long> current)
		{
			_current = current;
		}
		
		public bool HasChanged => true;
		public bool HasValue => true;
		public long Current => _current();
	}
}
