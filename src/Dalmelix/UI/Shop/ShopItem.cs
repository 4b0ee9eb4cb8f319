/*
 * Shop item asset that supplies the shop with a localized name and description, a price, an icon
 * and a lock flag, and spawns its Prefab. SpawnPrefab instantiates the prefab, returns it at once,
 * and on the next frame runs each configured initialize action on the spawned object. Those
 * actions are skipped if the object was destroyed in the meantime.
 */
using MELRALIX.Utilities.Actions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Dalmelix.UI.Shop
{
    [CreateAssetMenu(menuName = "UI/Shop/Create Generic Shop Item")]
    public class ShopItem : UniqueScriptableObject, IShopItem
    {
        [SerializeReference]
        private List<ITargetAction<GameObject>> _initializeActions = new();
        
        /// <summary>
        /// Assets serialized with the field name m_IsUnlockable load their value into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_IsUnlockable")]
        private bool m_IsShopLocked;
        [SerializeField] 
        private LocalizedString m_PartName;
        [SerializeField] 
        private LocalizedString m_PartDescription;
        [SerializeField] 
        private int m_Price;
        [SerializeField] 
        private Sprite m_Icon;

        public GameObject Prefab;

        #region Public properties
        public bool IsShopLocked => m_IsShopLocked;
        /// <summary>
        /// The localized strings are resolved on every read.
        /// </summary>
        public string ShopName => m_PartName.GetLocalizedString();
        public string ShopDescription => m_PartDescription.GetLocalizedString();
        public int Price => m_Price;
        public Sprite Icon => m_Icon;
        public bool IsDecoration => false;

        public GameObject SpawnPrefab(Vector3 position, Quaternion rotation)
        {
            var spawned = UnityEngineExtensions.InstantiateSafe(Prefab, position, rotation, null);

            // Because the actions are deferred by one frame, the caller gets the object back and
            // can configure it before any initialize action runs.
            Invoker.InvokeNextFrame(() =>
            {
                // Unity's null check also catches an object destroyed before the next frame.
                if (!spawned)
                {
                    return;
                }

                foreach (ITargetAction<GameObject> action in _initializeActions)
                {
                    action.Execute(spawned);
                }
            });

            return spawned;
        }
        #endregion
    }
}
