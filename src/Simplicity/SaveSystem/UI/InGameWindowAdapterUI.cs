/*
 * Wraps a UI menu so it can be opened during gameplay. Show unlocks the cursor, pushes input and
 * UI contexts and an escape callback, then shows the window. When the window raises Hidden,
 * OnWindowHidden undoes each of those registrations and raises this adapter's own Hidden. Hide
 * only asks the window to hide, so cleanup always goes through the window's Hidden event, however
 * the window was closed. The two classes differ only in whether Show passes a config.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using Dalmelix.UI;

namespace Simplicity.SaveSystem.UI
{
    public abstract class InGameWindowAdapterUI<T> : PlayerUIBehaviour where T : UIMenu
    {
        // ===== FIELDS ===== //
        
        [SerializeField] private T _windowUI;
        [SerializeField] private InputContextGroup _inputContext;
        [SerializeField] private UIContextGroup _uiContext;
        
        
        // ===== EVENTS ===== //
        
        public event UnityAction Hidden;
        
        
        // ===== UNITY MESSAGES ===== //

        protected virtual void OnEnable()
        {
            // The subscription exists only while this adapter is enabled, so a hide that happens
            // while it is disabled does not reach OnWindowHidden.
            _windowUI.Hidden += OnWindowHidden;
        }

        protected virtual void OnDisable()
        {
            _windowUI.Hidden -= OnWindowHidden;
        }

        protected virtual void Reset()
        {
            // On editor reset, picks up the window component from the same GameObject.
            _windowUI = GetComponent<T>();
        }

        
        // ===== METHODS ===== //
        
        public virtual void Show()
        {
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(_inputContext);
            PlayerUIManager.PushContext(_uiContext);
            // Escape calls Hide, which leads back to OnWindowHidden through the window's Hidden
            // event.
            InputManager.PushEscapeCallback(Hide);
            _windowUI.Show();
        }

        public virtual void OnWindowHidden()
        {
            // Releases everything Show registered, then notifies listeners of the adapter.
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopEscapeCallback(Hide);
            InputManager.PopContext(_inputContext);
            PlayerUIManager.PopContext(_uiContext);
            Hidden?.Invoke();
        }

        public void Hide()
        {
            _windowUI.Hide();
        }
    }
    
    /// <summary>
    /// Same flow as the class above, except Show forwards a config to the window.
    /// </summary>
    public abstract class InGameWindowAdapterUI<T, TConfig> : PlayerUIBehaviour where T : UIMenu<TConfig>
    {
        // ===== FIELDS ===== //
        
        [SerializeField] private T _windowUI;
        [SerializeField] private InputContextGroup _inputContext;
        [SerializeField] private UIContextGroup _uiContext;
        
        
        // ===== EVENTS ===== //
        
        public event UnityAction Hidden;
        
        
        // ===== UNITY MESSAGES ===== //

        protected virtual void OnEnable()
        {
            _windowUI.Hidden += OnWindowHidden;
        }

        protected virtual void OnDisable()
        {
            _windowUI.Hidden -= OnWindowHidden;
        }

        protected virtual void Reset()
        {
            _windowUI = GetComponent<T>();
        }

        
        // ===== METHODS ===== //
        
        public virtual void Show(TConfig config)
        {
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(_inputContext);
            PlayerUIManager.PushContext(_uiContext);
            InputManager.PushEscapeCallback(Hide);
            // The config is handed to the window only after the cursor and contexts are set up.
            _windowUI.Show(config);
        }

        public virtual void OnWindowHidden()
        {
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopEscapeCallback(Hide);
            InputManager.PopContext(_inputContext);
            PlayerUIManager.PopContext(_uiContext);
            Hidden?.Invoke();
        }

        public void Hide()
        {
            _windowUI.Hide();
        }
    }
}
