/*
 * Swaps one material slot of a Renderer for a localized material asset. AssetChanged is subscribed
 * only while the component is enabled. Each delivered material goes through ApplyMaterial. In the
 * editor, an Odin dropdown lists the renderer's slots so the slot index can be chosen.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;

public class LocalizedMaterial : MonoBehaviour
{
    [SerializeField] private Renderer m_renderer;
    [SerializeField, ValueDropdown(nameof(GetRendererMaterials))] private int m_index;
    [SerializeField] private LocalizedAsset<Material> m_localizedMaterial;

    private void OnEnable()
    {
        if (m_localizedMaterial != null)
        {
            m_localizedMaterial.AssetChanged += OnMaterialChanged;
        }
    }

    private void OnDisable()
    {
        if (m_localizedMaterial != null)
        {
            m_localizedMaterial.AssetChanged -= OnMaterialChanged;
        }
    }

    private void OnMaterialChanged(Material newMaterial)
    {
        ApplyMaterial(newMaterial);
    }

    private void ApplyMaterial(Material material)
    {
        // The index must point at an existing slot, so with two materials only 0 and 1 are written
        // and 2 is ignored.
        if (m_renderer != null && material != null && m_index >= 0 && m_index < m_renderer.sharedMaterials.Length)
        {
            // sharedMaterials hands back a copy of the array, so the edited copy has to be
            // assigned back for the change to take effect.
            var materials = m_renderer.sharedMaterials;
            materials[m_index] = material;
            m_renderer.sharedMaterials = materials;
        }
    }

    private void OnValidate()
    {
        if (m_renderer == null)
        {
            // Editor-time fallback to a Renderer on the same GameObject.
            m_renderer = this.GetComponent<Renderer>();
        }
    }

    private IEnumerable GetRendererMaterials()
    {
        var list = new ValueDropdownList<int>();

        if (m_renderer != null)
        {
            for (int i = 0; i < m_renderer.sharedMaterials.Length; i++)
            {
                var material = m_renderer.sharedMaterials[i];
                // Empty slots get no entry, so they cannot be picked from the dropdown.
                if (material != null)
                {
                    // Entries read as "[index]: material name" and store the slot index as their
                    // value.
                    list.Add($"[{i}]: " + material.name, i);
                }
            }
        }

        return list;
    }
}
