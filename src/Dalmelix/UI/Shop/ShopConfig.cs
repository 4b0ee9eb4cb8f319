using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI.Shop
{
    /// <summary>
    /// What a seller offers: a titled list of shop items at a price multiplier.
    /// </summary>
    [CreateAssetMenu(menuName = "Gameplay/Shop/Create Shop Config")]
    public class ShopConfig : ScriptableObject
    {
        [SerializeField] private LocalizedString _title;
        [SerializeField] private List<ScriptableObject> _items = new();
        [SerializeField] private float _pricesMultiplier = 1f;

        public string Title => _title == null || _title.IsEmpty ? name : _title.GetLocalizedString();
        public IReadOnlyList<IShopItem> Items => _items.OfType<IShopItem>().ToList();
        public float PricesMultiplier => _pricesMultiplier;
    }
}
