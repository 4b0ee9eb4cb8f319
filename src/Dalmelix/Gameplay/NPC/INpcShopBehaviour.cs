/*
 * Interactable NPC behaviour for a shop, configured with a ShopConfig and opened through OpenShop.
 */
using Dalmelix.Gameplay.NPC.Trading;
using Dalmelix.UI.Shop;
using PolymindGames;
using Sirenix.OdinInspector;
using Toolbox;

namespace Dalmelix.Gameplay.NPC
{
    public interface INpcShopBehaviour : IInteractableNpcBehaviour, INpcBehaviour
    {
        void SetConfig(ShopConfig config);
        void OpenShop();
    }
}
