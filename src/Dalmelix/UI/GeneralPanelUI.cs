/*
 * Tabbed general menu kept as a static singleton and opened or closed through Toggle. Show and
 * Hide share a quarter-second cooldown, so a call that arrives sooner is dropped. Show opens the
 * panel and settles the active tab. It then pushes cursor unlock, input context, escape callback,
 * tab-action handler, UI context and blur before raising Showed. Hide pops the same set and raises
 * Hidden.
 */
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Dalmelix.UI
{
    public class GeneralPanelUI : PlayerUIBehaviour
    {
        private static GeneralPanelUI m_Instance = null!;
        
        [SerializeField] private InputContextGroup m_InputContext = null!;
        [SerializeField] private UIContextGroup m_MenuContext = null!;

        [Space]
        [SerializeField] private PanelUI m_Panel = null!;
        [SerializeField] private List<LabelTabUI> m_Tabs = new();

        [Space]
        [SerializeField] private InputActionReference m_GeneralTabAction = null!;

        private readonly Cooldown m_ToggleCooldown = new Cooldown(0.25f);

        /// <summary>
        /// False while no instance is attached.
        /// </summary>
        public static bool IsVisible => m_Instance != null && m_Instance.m_Panel.IsVisible;
        public event UnityAction Showed, Hidden;

        public static void Toggle()
        {
            if(m_Instance == null) return;
            
            if(!IsVisible)
            {
                m_Instance.Show();
                return;
            }
                
            m_Instance.Hide();
        }

        protected override void OnAttachment() => m_Instance = this;
        protected override void OnDetachment()
        {
            // Cleared only if this is still the registered instance, so a newer instance stays in
            // place.
            if (m_Instance == this)
                m_Instance = null;
        }

        #region Callbacks

        private void Show()
        {
            if (!m_ToggleCooldown.IsReady)
                return;

            m_ToggleCooldown.Consume();

            m_Panel.Show(true);

            // If a tab is already on, it is refreshed; otherwise the first tab is switched on,
            // which needs at least one tab in the list.
            bool hasActiveTab = m_Tabs.Exists(tab => tab.IsOn);

            if (hasActiveTab)
            {
                foreach (LabelTabUI tab in m_Tabs)
                {
                    if (!tab.IsOn)
                        continue;

                    tab.Refresh();
                    break;
                }
            }
            else
            {
                m_Tabs[0].IsOn = true;
            }

            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(m_InputContext);
            InputManager.PushEscapeCallback(HideFromEscape);

            // While the menu is shown, performing the general tab action closes it through the
            // overload below.
            InputHelper.RegisterPerformed(m_GeneralTabAction, Hide);
            PlayerUIManager.PushContext(m_MenuContext);
            BlurUI.EnableBlur();
            
            Showed?.Invoke();
        }

        /// <summary>
        /// Adapts the input callback signature to the parameterless Hide.
        /// </summary>
        private void Hide(InputAction.CallbackContext obj) => Hide();

        /// <summary>
        /// Escape handler; the escape callback is consumed when invoked, so it is pushed back
        /// while the cooldown keeps the panel open.
        /// </summary>
        private void HideFromEscape()
        {
            if (!m_ToggleCooldown.IsReady)
            {
                InputManager.PushEscapeCallback(HideFromEscape);
                return;
            }

            Hide();
        }

        private void Hide()
        {
            // For example, if Toggle is called twice within 0.25 s, the panel opens and the second
            // call is ignored, so it stays open.
            if (!m_ToggleCooldown.IsReady)
                return;

            m_ToggleCooldown.Consume();

            // Pops happen in the same order as the pushes in Show.
            m_Panel.Show(false);

            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopContext(m_InputContext);
            InputManager.PopEscapeCallback(HideFromEscape);

            InputHelper.UnregisterPerfomed(m_GeneralTabAction, Hide);
            PlayerUIManager.PopContext(m_MenuContext);
            BlurUI.DisableBlur();
            
            Hidden?.Invoke();
        }
    }
    #endregion
}
