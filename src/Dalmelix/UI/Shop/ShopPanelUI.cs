using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Shop
{
    /// <summary>
    /// Shop screen opened by a seller with its config: one row per item (icon, name, price times
    /// the config's multiplier); a clicked row buys the item at the spawn point. Escape closes it.
    /// </summary>
    public class ShopPanelUI : PlayerUIBehaviour
    {
        [SerializeField] private InputContextGroup m_InputContext;
        [SerializeField] private UIContextGroup m_MenuContext;
        [Space]
        [SerializeField] private PanelUI m_Panel;
        [SerializeField] private Transform m_SpawnPoint;

        // Row copied for each item: among its children an Image for the icon, then a text for
        // the name and one for the price.
        [Header("References")]
        public Button ItemTemplate;
        public Transform ItemsContainer;

        public TextMeshProUGUI Header;

        private ShopConfig _config;

        public void Show(ShopConfig config)
        {
            _config = config;

            // The rows are rebuilt before the panel opens, so unlocks since the last opening show.
            SetupPanel();

            m_Panel.Show(true);

            // Each push here is undone by a matching pop in HidePanel.
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(m_InputContext);
            InputManager.PushEscapeCallback(HidePanel);

            PlayerUIManager.PushContext(m_MenuContext);
        }

        private void SetupPanel()
        {
            Header.text = _config.Title;

            foreach (Transform row in ItemsContainer)
                Destroy(row.gameObject);

            var shopManager = GameplayManager.GetManager<IShopManager>();

            foreach (IShopItem item in _config.Items)
            {
                // A shop-locked item is offered only once something has unlocked it.
                if (item.IsShopLocked && !shopManager.IsUnlocked(item as ScriptableObject))
                    continue;

                Button row = Instantiate(ItemTemplate, ItemsContainer);
                row.gameObject.SetActive(true);
                row.GetComponentInChildren<Image>().sprite = item.Icon;

                TMP_Text[] texts = row.GetComponentsInChildren<TMP_Text>();
                texts[0].text = item.ShopName;
                // Shown as the shop manager charges it, rounded up.
                texts[1].text = Mathf.CeilToInt(item.Price * _config.PricesMultiplier).ToString();

                row.onClick.AddListener(() => shopManager.Buy(item, _config.PricesMultiplier, m_SpawnPoint.position, m_SpawnPoint.rotation));
            }
        }

        /// <summary>
        /// Undoes every push made in Show.
        /// </summary>
        private void HidePanel()
        {
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopContext(m_InputContext);

            PlayerUIManager.PopContext(m_MenuContext);

            InputManager.PopEscapeCallback(HidePanel);

            m_Panel.Show(false);
        }
    }
}
