/*
 * Car module that owns the body's paintable elements and decal spawners, repaints them, and totals
 * their pixel counts into progress values through a progress evaluator. EnableModule builds one
 * queuing action per PaintableProperty, registers those actions on every paintable element and
 * subscribes to the driving module's possession events. LateUpdate drains that queue, gated by a
 * 0.25 cooldown, and invokes the callbacks that outside code attached with RegisterUpdate.
 * RegisterPaintable and UnregisterPaintable keep each element's listeners in step with the element
 * list.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Procedural;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class CarBodyModule : CarModule, ICarBodyModule, ICarDecalsModule
{
    #region Impl. Interfaces
    public bool IsInitialized { get; private set; }
    #endregion

    #region Events
    public event UnityAction OnDamageInitialized;
    #endregion

    [SerializeField]
    private CarBodyProgressEvaluator _progressEvaluator;
    [SerializeField] private List<SpawnProceduralDecal> m_RustDecals = new List<SpawnProceduralDecal>();
    [SerializeField] private List<SpawnProceduralDecal> m_DirtDecals = new List<SpawnProceduralDecal>();
    [SerializeField] private List<SpawnProceduralDecal> m_DentsDecals = new List<SpawnProceduralDecal>();
    [SerializeField] private List<PaintableCarElement> m_StaticPaintables = new List<PaintableCarElement>();
    [SerializeField] private List<AdditionalPaintableElement> m_AdditionalPaintables = new List<AdditionalPaintableElement>();

    public IEnumerable<SpawnProceduralDecal> RustDecals => m_RustDecals;
    public IEnumerable<SpawnProceduralDecal> DirtDecals => m_DirtDecals;
    public IEnumerable<SpawnProceduralDecal> DentsDecals => m_DentsDecals;

    /// <summary>
    /// Extra renderer whose material vector property receives the body color; Index and Property
    /// are picked from the inspector dropdowns built below.
    /// </summary>
    [System.Serializable]
    private class AdditionalPaintableElement
    {
        public MeshRenderer Renderer;

        [ValueDropdown(nameof(PickMaterialProperty))]
        public string Property = string.Empty;

        [ValueDropdown(nameof(PickMaterialIndex))]
        public int Index = -1;

        private System.Collections.IEnumerable PickMaterialProperty()
        {
            // Needs a valid Index; with the default -1 the list stays empty.
            ValueDropdownList<string> list = new ValueDropdownList<string>();
            if (Index < 0)
                return list;
            string[] properties = Renderer.sharedMaterials[Index].GetPropertyNames(MaterialPropertyType.Vector);
            foreach (string property in properties)
            {
                list.Add(property);
            }
            return list;
        }
        /// <summary>
        /// Dropdown of the renderer's shared materials by name, led by a -1 entry that leaves the
        /// element disabled.
        /// </summary>
        private System.Collections.IEnumerable PickMaterialIndex()
        {
            int max = Renderer.sharedMaterials.Length;
            ValueDropdownList<int> list = new ValueDropdownList<int>();
            list.Add("Non", -1);
            for (int i = 0; i < max; i++)
            {
                list.Add(Renderer.sharedMaterials[i].name, i);
            }
            return list;
        }

        public void SetColor(Color color)
        {
            // An unset renderer, index or property turns painting into a silent no-op.
            if (Renderer == null || Index < 0 || string.IsNullOrEmpty(Property))
                return;

            // Going through materials rather than sharedMaterials edits this renderer's own
            // material instance, not the shared asset.
            Renderer.materials[Index].SetColor(Property, color);
        }
    }

    /// <summary>
    /// Looked up in EnableModule, and again in OnEnable after a disable; OnDisable nulls it so that
    /// resubscription can happen.
    /// </summary>
    private ICarDrivingModule _drivingModule;
    private List<PaintableCarElement> m_PaintableElements = new List<PaintableCarElement>();
    /// <summary>
    /// One queuing action per PaintableProperty, registered on each paintable element so that
    /// element changes land in _changedProperties.
    /// </summary>
    private readonly Dictionary<PaintableProperty, UnityEngine.Events.UnityAction> _localActions 
        = new Dictionary<PaintableProperty, UnityAction>();
    /// <summary>
    /// Outside callbacks per property; the keys exist only after EnableModule, so RegisterUpdate
    /// calls made before it are dropped.
    /// </summary>
    private readonly Dictionary<PaintableProperty, UnityAction> _propertyActions
        = new Dictionary<PaintableProperty, UnityAction>();
    /// <summary>
    /// Pending properties, kept free of duplicates by the local actions and drained in LateUpdate.
    /// </summary>
    private readonly List<PaintableProperty> _changedProperties = new List<PaintableProperty>();
    private Color _baseColor = Color.black;
    private readonly Cooldown _updatePropertyDelay = new Cooldown(0.25f);

    protected override void OnEnable()
    {
        base.OnEnable();

        // Only resubscribes after a disable/enable cycle; the first subscription is made by
        // EnableModule, and OnDisable nulls the module so this branch can run again.
        if (IsInitialized && _drivingModule == null && Car.TryGetModule(out _drivingModule))
        {
            _drivingModule.VehiclePossessed += OnVehiclePossessed;
            _drivingModule.VehicleLeaved += OnVehicleLeaved;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (_drivingModule != null)
        {
            _drivingModule.VehiclePossessed -= OnVehiclePossessed;
            _drivingModule.VehicleLeaved -= OnVehicleLeaved;
        }

        _drivingModule = null;
    }

    private void LateUpdate()
    {
        // While the cooldown is not ready, changes keep piling up in the queue and fire together
        // later.
        if (!_updatePropertyDelay.IsReady) return;
        // Walks the queue from the end, so properties fire in reverse order of their first change.
        for (int i = _changedProperties.Count - 1; i >= 0; i--)
        {
            PaintableProperty changedProperty = _changedProperties[i];
            PropertyUpdated(changedProperty);
        }
        // Clearing after the loop means each queued property fires once per flush.
        _changedProperties.Clear();
        _updatePropertyDelay.Consume();
    }

    public override void EnableModule(Car car)
    {
        base.EnableModule(car);

        // base.EnableModule runs on every call, but the listener and subscription setup below
        // happens only once.
        if (IsInitialized)
            return;

        foreach (var paintProperty in System.Enum.GetValues(typeof(PaintableProperty)))
        {
            var property = (PaintableProperty)paintProperty;
            // property is declared inside the loop, so each lambda captures its own value; the
            // Contains check stops repeated changes from queuing twice.
            _localActions[property] = () =>
            {
                if (!_changedProperties.Contains(property))
                    _changedProperties.Add(property);
            };
            // A null entry creates the key so RegisterUpdate can combine delegates into it with
            // +=.
            _propertyActions[property] = null;
        }

        if (Car.TryGetModule(out _drivingModule))
        {
            _drivingModule.VehiclePossessed += OnVehiclePossessed;
            _drivingModule.VehicleLeaved += OnVehicleLeaved;
        }

        // Static elements are bound to the car and listed once, even if RegisterPaintable already
        // added them.
        foreach (var staticPaintable in m_StaticPaintables)
        {
            staticPaintable.Bind(Car);
            if (!m_PaintableElements.Contains(staticPaintable))
                m_PaintableElements.Add(staticPaintable);
        }

        // Covers the static elements and any registered earlier, which got no listeners then
        // because _localActions was still empty.
        foreach (var paintable in m_PaintableElements)
        {
            paintable.Initialize();
            foreach (var localActions in _localActions)
            {
                paintable.RegisterOnUpdate(localActions.Key, localActions.Value);
            }
        }

        IsInitialized = true;

        // Raised once, after every element is initialized and listening.
        OnDamageInitialized?.Invoke();
    }

    public IEnumerable<PaintableCarElement> GetPaintableElements() => m_PaintableElements;
    public PaintableCarElement GetPaintableElement(CarSlotIdentifier identifier)
    {
        // Returns the first element with the identifier, or null when none matches.
        return m_PaintableElements.Find(x => x.Identifier == identifier);
    }

    private void PropertyUpdated(PaintableProperty property)
    {
        if (_propertyActions.ContainsKey(property))
        {
            _propertyActions[property]?.Invoke();
        }
    }

    /// <summary>
    /// Each rust spawner paints the same config; dents and dirt below do the same with their own
    /// lists.
    /// </summary>
    public void SpawnRust(DecalConfig config)
    {
        foreach (var decal in m_RustDecals)
        {
            decal.PaintDecals(config);
        }
    }
    public void SpawnDents(DecalConfig config)
    {
        foreach (var decal in m_DentsDecals)
        {
            decal.PaintDecals(config);
        }
    }
    public void SpawnDirt(DecalConfig config)
    {
        foreach (var decal in m_DirtDecals)
        {
            decal.PaintDecals(config);
        }
    }

    public void Paint(Color color)
    {
        _baseColor = color;
        foreach (var paintable in m_PaintableElements)
        {
            paintable.Paint(color);
        }

        // Additional renderers receive the same color; unconfigured ones skip it.
        foreach (var paintable in m_AdditionalPaintables)
        {
            paintable.SetColor(color);
        }
    }
    #region Checking
    /// <summary>
    /// Any single element with the property is enough; an empty element list returns false.
    /// </summary>
    public bool Has(PaintableProperty property)
    {
        foreach (var paintable in m_PaintableElements)
        {
            if (paintable.Has(property))
                return true;
        }
        return false;
    }
    public bool PartHas(CarSlotIdentifier identifier, PaintableProperty property)
    {
        PaintableCarElement element = m_PaintableElements.Find(x => x.Identifier == identifier);
        return element != null && element.Has(property);
    }
    /// <summary>
    /// Returns 0 when no element has the property; otherwise that property's pixels, summed over
    /// the elements that have it, are passed with the body's Total pixels to the evaluator.
    /// </summary>
    public float CalculateNormalizedAmount(PaintableProperty property)
    {
        if (!Has(property))
            return 0;

        long current = CalculatePixels(property);
        long total = GetTotalPixels();
        return _progressEvaluator.Evaluate(property, current, total);
    }
    /// <summary>
    /// True as soon as any one element reports a change for the property.
    /// </summary>
    public bool HasChanged(PaintableProperty property)
    {
        foreach (var paintable in m_PaintableElements)
        {
            if (paintable.HasChanged(property))
                return true;
        }
        return false;
    }

    public long GetPaintPixels(PaintColorData color)
    {
        SumCounter<long> sum = new SumCounter<long>();
        foreach (var paintable in m_PaintableElements)
        {
            sum.Add(paintable.GetPaintPixels(color));
        }
        return sum.Sum;
    }
    #endregion
    #region Binding
    /// <summary>
    /// Duplicates are ignored; a new element is initialized and gets every local action, though
    /// before EnableModule that set is empty.
    /// </summary>
    public void RegisterPaintable(PaintableCarElement paintable)
    {
        if (m_PaintableElements.Contains(paintable))
            return;

        m_PaintableElements.Add(paintable);
        paintable.Initialize();

        // Add all listeners to the paintable element
        foreach (var localActions in _localActions)
        {
            paintable.RegisterOnUpdate(localActions.Key, localActions.Value);
        }
    }
    /// <summary>
    /// Listeners are removed only if the element was actually in the list.
    /// </summary>
    public void UnregisterPaintable(PaintableCarElement paintable)
    {
        if (!m_PaintableElements.Remove(paintable))
            return;

        // Remove all listeners to the paintable element
        foreach (var localActions in _localActions)
        {
            paintable.UnregisterOnUpdate(localActions.Key, localActions.Value);
        }
    }
    #endregion

    /// <summary>
    /// The evaluator gets the color's pixels against each element's full pixel count, e.g. 300 of
    /// 1000 pixels gives (300, 1000); each element's own total is summed here, unlike
    /// GetTotalPixels, which counts only elements reporting Total.
    /// </summary>
    public float CalculateTotalPaintProgress(PaintColorData color)
    {
        SumCounter<long> specificSum = new SumCounter<long>();
        SumCounter<long> totalSum = new SumCounter<long>();
        foreach (var paintable in m_PaintableElements)
        {
            long specific = paintable.GetPaintPixels(color);
            long total = paintable.GetTotalPixels();
            specificSum.Add(specific);
            totalSum.Add(total);
        }
        return _progressEvaluator.PaintEvaluate(specificSum.Sum, totalSum.Sum);
    }

    /// <summary>
    /// Same sums, but against painted pixels only: 300 color pixels out of 400 painted gives (300,
    /// 400), the color's share of the existing paint.
    /// </summary>
    public float CalculatePaintAmountProgress(PaintColorData color)
    {
        SumCounter<long> specificSum = new SumCounter<long>();
        SumCounter<long> totalSum = new SumCounter<long>();
        foreach (var paintable in m_PaintableElements)
        {
            long specific = paintable.GetPaintPixels(color);
            long total = paintable.GetTotalPaintedPixels();
            specificSum.Add(specific);
            totalSum.Add(total);
        }
        return _progressEvaluator.PaintEvaluate(specificSum.Sum, totalSum.Sum);
    }

    /// <summary>
    /// Single-part variant; a missing part yields 0 without calling the evaluator.
    /// </summary>
    public float CalculatePartPaintProgress(CarSlotIdentifier identifier, PaintColorData color)
    {
        var element = m_PaintableElements.Find(x => x.Identifier == identifier);
        if (element == null)
            return 0f;
        long specific = element.GetPaintPixels(color);
        long total = element.GetTotalPixels();
        return _progressEvaluator.PaintPartEvaluate(specific, total);
    }

    public float CalculatePartPaintAmountProgress(CarSlotIdentifier identifier, PaintColorData color)
    {
        var element = m_PaintableElements.Find(x => x.Identifier == identifier);
        if (element == null)
            return 0f;
        long specific = element.GetPaintPixels(color);
        long total = element.GetTotalPaintedPixels();
        return _progressEvaluator.PaintPartEvaluate(specific, total);
    }

    /// <summary>
    /// Callbacks fire from LateUpdate after a queued change, not at the moment of the change;
    /// properties without a key are ignored.
    /// </summary>
    public void RegisterUpdate(PaintableProperty property, UnityAction callback)
    {
        if (_propertyActions.ContainsKey(property))
        {
            _propertyActions[property] += callback;
        }
    }

    public void UnregisterUpdate(PaintableProperty property, UnityAction callback)
    {
        if (_propertyActions.ContainsKey(property))
        {
            _propertyActions[property] -= callback;
        }
    }

    #region Utility
    /// <summary>
    /// Goes through the Total property, so elements that do not report Total add nothing.
    /// </summary>
    public long GetTotalPixels()
    {
        return CalculatePixels(PaintableProperty.Total);
    }
    /// <summary>
    /// Elements lacking the property are skipped rather than asked, e.g. two elements with 500 and
    /// 300 rust pixels and one without rust give 800.
    /// </summary>
    public long CalculatePixels(PaintableProperty property)
    {
        SumCounter<long> sum = new SumCounter<long>();

        foreach (var paintable in m_PaintableElements)
        {
            if (paintable.Has(property))
                sum.Add(paintable.GetCurrentPixels(property));
        }

        return sum.Sum;
    }
    /// <summary>
    /// Returns 0 for an unknown part or for one lacking the property.
    /// </summary>
    public long CalculatePartPixels(CarSlotIdentifier identifier, PaintableProperty property)
    {
        PaintableCarElement element = m_PaintableElements.Find(x => x.Identifier == identifier);
        if (element == null)
            return 0;

        if (!element.Has(property))
            return 0;

        return element.GetCurrentPixels(property);
    }
    #endregion
    #region Event Handlers
    /// <summary>
    /// Forwards possession from the driving module to each element; leaving forwards false.
    /// </summary>
    private void OnVehiclePossessed()
    {
        foreach (var paintable in m_PaintableElements)
        {
            paintable.MarkCarPossessed(true);
        }
    }
    private void OnVehicleLeaved()
    {
        foreach (var paintable in m_PaintableElements)
        {
            paintable.MarkCarPossessed(false);
        }
    }
    #endregion
}
