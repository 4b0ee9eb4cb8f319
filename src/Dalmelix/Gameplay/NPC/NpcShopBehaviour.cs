using Dalmelix.UI.Shop;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// A seller NPC: interacting opens its current shop config, raised to whatever shop panel is
    /// wired to OnShopOpened.
    /// </summary>
    public class NpcShopBehaviour : NpcInteractableBehaviour, INpcShopBehaviour
    {
        [SerializeField] private ShopConfig _config;

        public UnityEvent<ShopConfig> OnShopOpened = new();

        public ShopConfig Config => _config;

        public void SetConfig(ShopConfig config) => _config = config;

        public void OpenShop()
        {
            if (_config != null)
                OnShopOpened?.Invoke(_config);
        }

        public override void OnInteract(ICharacter character) => OpenShop();

        protected override bool HasInteraction() => _config != null;
    }
}
