/*
 * Sets up a standalone car on Start: each albedo texture is activated, given the configured paint
 * color and cleared, then dents, rust and dirt decals are spawned in that order for each spawner
 * that is assigned. Inspector helpers list the child paintable objects and apply a chosen texture
 * size to one of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dalmelix.Vehicles;
using PaintCore;
using PaintIn3D;
using Dalmelix.Vehicles.Procedural;
using System.Collections;
using Sirenix.OdinInspector;

public class DummyCar : MonoBehaviour
{
    [SerializeField] private PaintCore.CwGroup _albedoGroup;
    [SerializeField] private SpawnProceduralDecal _rustDecals;
    [SerializeField] private SpawnProceduralDecal _dirtDecals;
    [SerializeField] private SpawnProceduralDecal _dentsDecals;

    [SerializeField] private PaintColorData _color;
    [SerializeField] private SetupDecalConfig _rust;
    [SerializeField] private SetupDecalConfig _dirt;
    [SerializeField] private SetupDecalConfig _dents;

    #region Utility Config
    [SerializeField] private GameObject _paintable;
    [SerializeField] private List<CwPaintableMeshTexture> _albedoReferences = new List<CwPaintableMeshTexture>();
    [SerializeField] private List<GroupToSuffixBinding> _suffixBindings = new List<GroupToSuffixBinding>();

    private void Start()
    {
        foreach (CwPaintableMeshTexture albedo in _albedoReferences)
        {
            albedo.Activate();
            albedo.Color = _color.Color;
            albedo.Clear();
        }

        // Unity's object check skips spawners left unassigned.
        if (_dentsDecals)
        {
            SpawnDecals(_dents, _dentsDecals.PaintAll, _dentsDecals.PaintDecals);
        }
        
        if (_rustDecals)
        {
            SpawnDecals(_rust, _rustDecals.PaintAll, _rustDecals.PaintDecals);
        }
        
        if (_dirtDecals)
        {
            SpawnDecals(_dirt, _dirtDecals.PaintAll, _dirtDecals.PaintDecals);
        }
    }
    private void SpawnDecals(SetupDecalConfig config, System.Action spawnAll, 
        System.Action<DecalConfig> spawnConfig)
    {
        // SpawnAll takes precedence; otherwise the config's decals are painted only when they pass
        // IsValid.
        if (config.SpawnAll)
            spawnAll?.Invoke();
        else
        {
            if (config.Decals.IsValid())
                spawnConfig?.Invoke(config.Decals);
        }
    }
    private IEnumerable GetPaintables()
    {
        // The HashSet keeps one entry per object even when it carries several paintable textures.
        HashSet<GameObject> paintables = GetComponentsInChildren<CwPaintableMeshTexture>()
            .Select(x => x.gameObject)
            .ToHashSet();

        ValueDropdownList<GameObject> list = new ValueDropdownList<GameObject>();
        foreach (GameObject paintable in paintables)
        {
            list.Add(paintable.name, paintable);
        }

        return list;
    }
    private void SetSize()
    {
        if (_paintable == null)
            return;

        foreach (CwPaintableMeshTexture asset in _paintable.GetComponents<CwPaintableMeshTexture>())
        {
            // Textures are kept square, with width and height both set to the chosen size.
            asset.Width = asset.Height = _size;
        }
    }
    #endregion

    /// <summary>
    /// Changing the value in the inspector calls SetSize on the chosen paintable.
    /// </summary>
    [SerializeField, ValueDropdown(nameof(_textureSizes)), OnValueChanged(nameof(SetSize))] private int _size = 1024;
    /// <summary>
    /// Dropdown choices for _size, powers of two from 32 to 2048.
    /// </summary>
    private static int[] _textureSizes = new int[]
    {
        32,
        64,
        128,
        256,
        512,
        1024,
        2048,
    };

    [System.Serializable]
    private class SetupDecalConfig
    {
        public bool SpawnAll;
        public DecalConfig Decals;
    }

    [System.Serializable]
    private class GroupToSuffixBinding
    {
        public PaintCore.CwGroup Group;
        public string Suffix;
    }
}
