/*
 * Shows a bought workshop item in the scene at this object's transform. While enabled it listens
 * to the shop manager's ItemBought event, and after gameplay setup it asks the manager whether its
 * item was already bought; both paths end in SetupElement. That method hides the replace object,
 * then either activates a prepared object or instantiates the item's Prefab at this position and
 * rotation.
 */
using Dalmelix.Managers;
using Dalmelix.UI.Shop;
using UnityEngine;
using UnityEngine.Serialization;

public class WorkshopItemContainer : MonoBehaviour
{
    private IShopManager m_ShopManager;

    [SerializeField] [FormerlySerializedAs("item")]
    WorkshopItem _item;

    [SerializeField] private GameObject _replaceObject;
    [SerializeField] private GameObject _activateObject;
    
    
    private void Awake()
    {
        // Unity runs Awake before OnEnable, so the manager is set before OnEnable subscribes to
        // it.
        m_ShopManager = GameplayManager.GetManager<IShopManager>();
    }
    
    private void OnEnable()
    {
        m_ShopManager.ItemBought += OnItemBought;
    }
    
    private void OnDisable()
    {
        m_ShopManager.ItemBought -= OnItemBought;
    }

    /// <summary>
    /// Checks at once when gameplay is set up and not loading, and otherwise waits for
    /// GameplayManager.SetupFinished.
    /// </summary>
    private void Start()
    {
        // An upgrade bought before a save is put in place once the scene's state is read.
        if (GameplayManager.IsInitialized && !GameplayManager.IsLoading)
            CheckState();
        else
            GameplayManager.SetupFinished += CheckState;
    }

    private void OnItemBought(IShopItem arg0, GameObject arg1)
    {
        // Only a purchase of this container's own asset reaches SetupElement; other shop items and
        // an unset _item are ignored.
        if(arg0 is not WorkshopItem asWorkshopPart || _item == null || asWorkshopPart != _item)
            return;
                 
        SetupElement();
    }

    private void CheckState()
    {
        // Covers purchases the manager already records from before this listener subscribed.
        if(_item != null && m_ShopManager.WasBought(_item))
            SetupElement();
    }
    
    public void SetupElement()
    {
        // Hidden before the null checks, so the replaced object goes away even when nothing can be
        // spawned.
        if (_replaceObject)
            _replaceObject.SetActive(false);
        
        if (_item == null || _item.Prefab == null)
        {
            Debug.LogWarning("Workshop item or prefab is null, cannot spawn item.");
            return;
        }
        Debug.Log($"Unlocking workshop item: {_item.Prefab.name} at position {transform.position} with rotation {transform.rotation}");
        // An assigned scene object is activated in place of the Prefab, though the Prefab must
        // still be set to get this far.
        if (_activateObject)
        {
            _activateObject.SetActive(true);
        }
        else
        {
            // Spawned with no parent, at the root of the scene hierarchy, using this container's
            // position and rotation.
            Instantiate(_item.Prefab, transform.position, transform.rotation);
        }
    }
}
