using UnityEngine;

namespace Dalmelix.UI.Shop
{
    /// <summary>
    /// One shop tab: the icon its tab button shows.
    /// </summary>
    [CreateAssetMenu(menuName = "Gameplay/Shop/Create Shop Tab Config")]
    public class ShopTabConfig : ScriptableObject
    {
        [SerializeField] private Sprite _icon;

        public Sprite Icon => _icon;
    }
}
