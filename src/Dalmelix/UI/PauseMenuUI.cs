using Dalmelix.Managers;
using Dalmelix.UI.Settings;
using MELRALIX;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using Simplicity.SaveSystem.UI;
using UnityEngine;

namespace Dalmelix.UI
{
    /// <summary>
    /// Pause menu of the game room. Its escape callback sits under those of the windows, so Escape
    /// opens it only while no other window is open; while shown, game time stands still.
    /// </summary>
    public class PauseMenuUI : UIStaticMenu<PauseMenuUI>
    {
        [SerializeField] private InputContextGroup m_InputContext;
        [SerializeField] private UIContextGroup m_UIContext;

        [Header("Windows")]
        [SerializeField] private InGameSaveGameWindowUIAdapter _saveWindow;
        [SerializeField] private InGameLoadGameWindowUIAdapter _loadWindow;
        [SerializeField] private InGameSettingsUI _settings;
        [SerializeField] private InGameBugReportUI _bugReport;
        [SerializeField] private InGameModalWindowUIAdapter _leaveWindow;

        protected override void OnEnable()
        {
            base.OnEnable();
            InputManager.PushEscapeCallback(Show);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            InputManager.PopEscapeCallback(Show);

            // Leaving the room while paused (a load, the main menu) lets time run again and undoes what Show pushed.
            if (IsActive)
            {
                Time.timeScale = 1f;
                CursorLocker.RemoveCursorUnlocker(this);
                InputManager.PopContext(m_InputContext);
                PlayerUIManager.PopContext(m_UIContext);
                InputManager.PopEscapeCallback(Hide);
            }
        }

        public override void Show()
        {
            Time.timeScale = 0f;
            CursorLocker.AddCursorUnlocker(this);
            InputManager.PushContext(m_InputContext);
            PlayerUIManager.PushContext(m_UIContext);
            InputManager.PushEscapeCallback(Hide);

            base.Show();
            GameplayManager.GetManager<IEventBus>().Rise(new PauseChangedEvent(true));
        }

        /// <summary>
        /// Resumes: undoes what Show pushed and puts the pause callback back.
        /// </summary>
        public override void Hide()
        {
            Time.timeScale = 1f;
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopContext(m_InputContext);
            PlayerUIManager.PopContext(m_UIContext);
            InputManager.PopEscapeCallback(Hide);
            InputManager.PushEscapeCallback(Show);

            base.Hide();
            GameplayManager.GetManager<IEventBus>().Rise(new PauseChangedEvent(false));
        }

        public void OnSave()
        {
            Open(SaveGameWindowUI.Instance);
            _saveWindow.Show(new SaveGameWindowUI.Config(null));
        }

        public void OnLoad()
        {
            Open(LoadGameWindowUI.Instance);
            _loadWindow.Show(new LoadGameWindowUI.Config(null));
        }

        public void OnSettings()
        {
            Open(SettingsUI.Instance);
            _settings.Show();
        }

        public void OnReportBug()
        {
            Open(BugReportUI.Instance);
            _bugReport.Show();
        }

        /// <summary>
        /// The leave confirm shows over the menu; cancelling or Escape closes only the confirm.
        /// </summary>
        public void OnLeave()
        {
            _leaveWindow.Show(new ModalWindowUI.Config(LeaveGame, _leaveWindow.Hide));
        }

        private void LeaveGame()
        {
            _leaveWindow.Hide();
            Hide();
            Game.Instance.SceneLoader.LoadScene(Game.Instance.Database.Scenes.MainMenu, true, true, true);
        }

        /// <summary>
        /// The menu hides while a window opened from it is shown, and shows again once the window
        /// hides, however it was closed.
        /// </summary>
        private void Open(UIMenu window)
        {
            m_Panel.Show(false);
            window.Hidden += OnWindowHidden;

            void OnWindowHidden()
            {
                window.Hidden -= OnWindowHidden;
                m_Panel.Show(true);
            }
        }
    }
}
