/*
 * Asset describing one car paint color and how it appears as a shop item. It supplies the color
 * and its localized name, and can create a child object carrying a CwColor set to that color.
 * Through IShopItem it exposes the shop fields: name, description, price, icon, lock state and a
 * prefab to spawn.
 */
using DalmelixExtensions;
using Dalmelix.Paintings;
using Dalmelix.UI.Shop;
using PaintCore;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.Vehicles
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Paint Color Data")]
    public class PaintColorData : UniqueScriptableObject, IShopItem
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the older field names when assets load.
        /// </summary>
        [FormerlySerializedAs("Color")]
        [SerializeField]
        private Color m_Color = Color.white;
        [FormerlySerializedAs("Label")]
        [SerializeField]
        private LocalizedString m_ColorName;

        [SerializeField]
        private LocalizedString m_SprayName;
        [SerializeField]
        private bool m_IsShopLocked;
        [SerializeField]
        private LocalizedString m_SprayDescription;
        [SerializeField]
        private int m_Price;
        [SerializeField]
        private Sprite m_Icon;
        [SerializeField]
        private GameObject m_Prefab;

        public Color Color => m_Color;
        /// <summary>
        /// Resolved from the localization tables on every access, so it follows the active locale.
        /// </summary>
        public string ColorName => m_ColorName.GetLocalizedString();

        /// <summary>
        /// Creates a new child named after the localized color, parented without keeping its world
        /// position, and returns its CwColor component set to this color.
        /// </summary>
        public CwColor SpawnColor(Transform parent)
        {
            GameObject instance = new GameObject(ColorName);
            instance.transform.SetParent(parent, false);
            instance.transform.Reset();

            var cwColor = instance.AddComponent<CwColor>();
            cwColor.Color = Color;

            return cwColor;
        }

        public bool IsShopLocked => m_IsShopLocked;

        public string ShopName => m_SprayName.GetLocalizedString();

        public string ShopDescription => m_SprayDescription.GetLocalizedString();

        public int Price => m_Price;

        public Sprite Icon => m_Icon;

        /// <summary>
        /// Paint colors always report false here.
        /// </summary>
        public bool IsDecoration => false;

        /// <summary>
        /// Spawns the prefab at the given position and rotation with no parent.
        /// </summary>
        public GameObject SpawnPrefab(Vector3 position, Quaternion rotation) => m_Prefab.InstantiateSafe(position, rotation, null);
    }
}
