/*
 * A shop tab button that shows one tab at a time as active. Selecting a tab stores it in the
 * static Selected field and broadcasts it through the static OnSelected delegate. Every enabled
 * tab is subscribed to that delegate and switches between its active and inactive panels
 * accordingly.
 */
using MELRALIX.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalmelix.UI.Shop
{
    public class ShopTabUI : ExtendedButton
    {
        /// <summary>
        /// Shared by all tabs and holds the last tab selected.
        /// </summary>
        public static ShopTabUI Selected;
        public static UnityAction<ShopTabUI> OnSelected;

        [SerializeField] private Image m_Icon;
        [SerializeField] private RectTransform m_InactivePanel;
        [SerializeField] private RectTransform m_ActivePanel;

        private ShopTabConfig m_Config;

        public ShopTabConfig Config => m_Config;

        #region BEHAVIOUR

        protected override void OnEnable()
        {
            OnSelected += OnTabSelected;
        }

        protected override void OnDisable()
        {
            OnSelected -= OnTabSelected;
        }

        protected override void Awake()
        {
            // Every tab shows its inactive panel until a selection is broadcast.
            SetState(false);
        }

        #endregion

        public void Setup(ShopTabConfig tab)
        {
            m_Config = tab;
            m_Icon.sprite = m_Config.Icon;
        }

        public void SetState(bool active)
        {
            m_InactivePanel.gameObject.SetActive(!active);
            m_ActivePanel.gameObject.SetActive(active);
        }

        #region CALLBACKS

        public override void OnPanelSelected()
        {
            // Reselecting the current tab neither broadcasts nor calls the base handler.
            if (Selected == this)
            {
                return;
            }

            Selected = this;
            OnSelected?.Invoke(this);

            base.OnPanelSelected();
        }

        private void OnTabSelected(ShopTabUI selected)
        {
            SetState(selected == this);
        }

        #endregion
    }
}
