/*
 * Base types for panel menus. UIMenu wraps a PanelUI with Show and Hide, tracks IsActive, raises
 * Showed and Hidden, and listens for locale changes only while shown. UIMenu<TConfig> adds a Show
 * overload that runs Setup with a config first. The two UIStaticMenu variants publish the enabled
 * instance through a static, so other code can call ShowPanel or HidePanel without holding a
 * reference.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using PolymindGames.UISystem;
using UnityEngine.Localization.Settings;

namespace Dalmelix.UI
{
    public abstract class UIMenu<TConfig> : UIMenu
    {
        public virtual void Show(TConfig config)
        {
            // Setup runs before the panel opens, so subclasses already have the new config when
            // Show raises Showed.
            Setup(config);
            Show();
        }

        protected abstract void Setup(TConfig config);
    }

    public abstract class UIMenu : MonoBehaviour
    {
        [SerializeField] protected PanelUI m_Panel;
        
        public bool IsActive { get; protected set; }

        protected virtual void OnEnable()
        {

        }

        protected virtual void OnDisable()
        {
            // Unsubscribes in case the object is disabled while still shown.
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        public virtual void Show()
        {
            IsActive = true;
            m_Panel.Show(true);
            Showed?.Invoke();

            // Clears the UI selection so that no button from a previous screen stays selected.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            // Removing before adding keeps a repeated Show from subscribing the handler twice.
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        public virtual void Hide()
        {
            IsActive = false;
            m_Panel.Show(false);
            Hidden?.Invoke();

            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        public event UnityAction Showed;
        public event UnityAction Hidden;

        private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            OnLocaleChanged();
        }

        public virtual void OnLocaleChanged()
        {

        }
    }

    public abstract class UIStaticMenu<TInstance, TConfig> : UIMenu<TConfig> where TInstance : UIStaticMenu<TInstance, TConfig>
    {
        public static TInstance m_Instance;
        public static TInstance Instance => m_Instance;

        protected override void OnEnable()
        {
            // The most recently enabled object wins; disabling clears the static only if it still
            // holds this object.
            m_Instance = this as TInstance;
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (m_Instance == this)
                m_Instance = null;

            base.OnDisable();
        }

        public static void ShowPanel(TConfig config)
        {
            // Static calls are ignored while no instance is enabled.
            if (m_Instance != null) m_Instance.Show(config);
        }

        public static void HidePanel()
        {
            if (m_Instance != null) m_Instance.Hide();
        }
    }

    public abstract class UIStaticMenu<TInstance> : UIMenu where TInstance : UIStaticMenu<TInstance>
    {
        public static TInstance Instance { get; private set; }

        protected override void OnEnable()
        {
            Instance = this as TInstance;
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (Instance == this)
                Instance = null;

            base.OnDisable();
        }

        public static void ShowPanel()
        {
            if (Instance != null) Instance.Show();
        }

        public static void HidePanel()
        {
            if (Instance != null) Instance.Hide();
        }
    }
}
