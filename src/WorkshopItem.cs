/*
 * Shop item asset for a workshop part. It supplies the shop's lock flag, localized name and
 * description, price and icon, plus the Prefab that a WorkshopItemContainer instantiates, or needs
 * set before it activates its own object, once the item is bought.
 */
using Dalmelix.UI.Shop;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Gameplay/Workshop/Create Workshop Item")]
public class WorkshopItem : UniqueScriptableObject, IShopItem
{
    /// <summary>
    /// Loads values saved under the field name m_IsUnlockable into this field.
    /// </summary>
    [FormerlySerializedAs("m_IsUnlockable")] [SerializeField]
    private bool m_IsShopLocked;
    [SerializeField] private LocalizedString m_PartName;
    [SerializeField] private LocalizedString m_PartDescription;
    [SerializeField] private int m_Price;
    [SerializeField] private Sprite m_Icon;
    
    
    public GameObject Prefab;
    public bool IsShopLocked => m_IsShopLocked;
    /// <summary>
    /// Asks the LocalizedString for its text on every read instead of caching it.
    /// </summary>
    public string ShopName   => m_PartName.GetLocalizedString();
    public string ShopDescription => m_PartDescription.GetLocalizedString();
    public int Price   => m_Price;
    public Sprite Icon => m_Icon;

    public bool IsDecoration => false;

    public GameObject SpawnPrefab(Vector3 position, Quaternion rotation)
    {
        Debug.Log("Removing Item B if present, spawning item A on its position");
        return null;
    }
}
