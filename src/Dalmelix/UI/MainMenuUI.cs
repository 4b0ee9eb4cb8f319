/*
 * Drives the main menu. While the menu object is enabled it frees the cursor. It switches the
 * Continue and Play buttons between two looks depending on whether any save exists, and routes
 * clicks to the save manager, the scene loader or another panel. Sub-panels are opened by hiding
 * this menu first and passing ShowPanel or a local callback, so the sub-panel can bring the main
 * menu back. The static ShowPanel comes from UIStaticMenu and only acts while this instance is
 * enabled.
 */
using MELRALIX;
using PolymindGames;
using Simplicity.SaveSystem.UI;
using UnityEngine;

namespace Dalmelix.UI
{
    public class MainMenuUI : UIStaticMenu<MainMenuUI>
    {
        [SerializeField] private GameObject _continueButton;
        [SerializeField] private GameObject _continueButtonDisabled;
        [SerializeField] private GameObject _playButtonHighlight;
        [SerializeField] private GameObject _playButtonNormal;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Registers this menu as a cursor unlocker, then forces the cursor visible and
            // confined; OnDisable reverses both and locks the cursor again.
            CursorLocker.AddCursorUnlocker(this);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.Confined;

            SetupButtons();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            CursorLocker.RemoveCursorUnlocker(this);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public override void Show()
        {
            // The buttons are refreshed on every Show as well as on enable, so the Continue state
            // matches the save list whenever the panel reappears, not only when the object was
            // enabled.
            SetupButtons();
            base.Show();
        }

        private void SetupButtons()
        {
            // Each branch turns on exactly one object of each pair: with a save, the live Continue
            // button and the plain Play button; without one, the disabled Continue look and a
            // highlighted Play button.
            if (Game.Instance.SaveManager.HasAnySave())
            {
                _continueButton.SetActive(true);
                _playButtonNormal.SetActive(true);

                _playButtonHighlight.SetActive(false);
                _continueButtonDisabled.SetActive(false);
            }
            else
            {
                _continueButton.SetActive(false);
                _playButtonNormal.SetActive(false);

                _playButtonHighlight.SetActive(true);
                _continueButtonDisabled.SetActive(true);
            }
        }


        public void OnContinue()
        {
            Game.Instance.SaveManager.LoadLastSave();
        }

        public void OnNewGame()
        {
            OnPlayNewGame(true);
        }

        public void OnLoadGame()
        {
            Hide();

            LoadGameWindowUI.ShowPanel(new LoadGameWindowUI.Config(OnLoadBack));

            // Local callback passed to the load window as its back action: it closes that window
            // and reopens this menu through the static instance.
            void OnLoadBack()
            {
                LoadGameWindowUI.HidePanel();
                ShowPanel();
            }
        }

        private void OnPlayNewGame(bool showPrologue)
        {
            // Clears any loaded save data so the new game starts without it, then has the save
            // manager prepare a fresh game.
            Game.Instance.GameInitializationData.SaveData = null;

            Game.Instance.SaveManager.SetupNewGame();

            // With the prologue, the Intro scene loads hidden and the method stops; only
            // showPrologue false goes straight to the game room scene.
            if (showPrologue)
            {
                Game.Instance.SceneLoader.LoadSceneHidden(Game.Instance.Database.Scenes.Intro);
                return;
            }

            Game.Instance.SceneLoader.LoadScene(Game.Instance.Database.Scenes.GameRoom, true, true);
        }

        public void OnPlay()
        {
            // Play continues the newest save when one exists; otherwise it clears the save data
            // and starts from the Intro scene.
            if (Game.Instance.SaveManager.HasAnySave() == true)
            {
                Game.Instance.SaveManager.LoadLastSave();
                return;
            }

            Game.Instance.GameInitializationData.SaveData = null;
            Game.Instance.SceneLoader.LoadSceneHidden(Game.Instance.Database.Scenes.Intro);
        }

        public void OnSettings()
        {
            Hide();

            Settings.SettingsUI.ShowPanel(ShowPanel);      
        }


        public void OnCredits()
        {
            Hide();

            Settings.CreditsUI.ShowPanel(Settings.CreditsConfig.Default);
        }

        public void OnReportBug()
        {
            Hide();

            BugReportUI.ShowPanel(ShowPanel);
        }

        public void OnExit()
        {
            // The null-conditional skips stopping audio when no audio controller exists; the quit
            // happens either way.
            Game.Instance.AudioController?.StopAllAudioSources();
            Application.Quit();
        }


    }
}
