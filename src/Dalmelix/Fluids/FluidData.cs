/*
 * Defines one fluid type as an asset: its mix properties, its tint, and the data shown in the shop
 * (localized name and description, price, icon and lock flag). Properties returns a new copy each
 * time it is read, so callers can blend or change the result without touching the asset. GetFluid
 * pairs this asset with an amount, and SpawnPrefab places the configured prefab at a given
 * position and rotation.
 */
using Dalmelix.UI.Shop;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Fluids
{
    [CreateAssetMenu(menuName = "Gameplay/Fluids/Create Fluid Data")]
    public class FluidData : UniqueScriptableObject, IShopItem
    {
        /// <summary>
        /// FormerlySerializedAs lets existing assets that saved these values under auto-property
        /// backing-field names load into the private fields.
        /// </summary>
        [SerializeField, FormerlySerializedAs("<Properties>k__BackingField")] private FluidProperty m_Properties;
        [SerializeField, FormerlySerializedAs("<Color>k__BackingField")] private Color m_Color = Color.white;
        [SerializeField] private bool m_IsShopLocked;
        [SerializeField] private LocalizedString m_FluidName;
        [SerializeField] private LocalizedString m_FluidDescription;
        [SerializeField] private int m_Price;
        [SerializeField] private Sprite m_Icon;
        [SerializeField] private GameObject m_Prefab;

        public bool IsShopLocked => m_IsShopLocked;
        public string ShopName => m_FluidName.GetLocalizedString();
        public string ShopDescription => m_FluidDescription.GetLocalizedString();
        public int Price => m_Price;
        public Sprite Icon => m_Icon;
        public bool IsDecoration => false;
        /// <summary>
        /// Because each read builds a new copy, a caller that calls Lerp on the result changes only
        /// its own instance and never the shared asset.
        /// </summary>
        public FluidProperty Properties => new FluidProperty(m_Properties);
        public Color Color => m_Color;

        public Fluid GetFluid(float amount) => new Fluid(this, amount);
        public GameObject SpawnPrefab(Vector3 position, Quaternion rotation) => m_Prefab.InstantiateSafe(position, rotation);
    }
}
