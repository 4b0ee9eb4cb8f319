/*
 * Demo end screen that plays a jingle half a second after Start and keeps escape input and a
 * cursor unlocker active while enabled. Its buttons open localized form and wishlist URLs, open a
 * bug report or return to the main menu. The URL and menu actions are ignored while Game reports a
 * scene load.
 */
using MELRALIX;
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    public class DemoPanelUI : MonoBehaviour
    {
        [SerializeField] private InputActionReference m_EscapeInput = null!;
        [SerializeField] private AudioReference _jingleAudio;
        [SerializeField] private LocalizedString _demoFormURL = null!;
        [SerializeField] private LocalizedString _demoWishlistURL = null!;
        
        [SerializeField] private BugReportUI _bugReportUI = null!;
        [SerializeField] private PanelUI _panelUI = null!;

        public bool IsInteractionEnabled => !Game.IsSceneLoading; 
        
        private IEnumerator Start()
        {
            yield return new WaitForSeconds(.5f);
            _jingleAudio.Play();
        }

        private void OnEnable()
        {
            // Input is enabled before the handler is registered; OnDisable undoes both in reverse
            // order.
            InputHelper.Enable(m_EscapeInput);
            InputHelper.RegisterPerformed(m_EscapeInput, OnEscape);
            // The cursor unlocker is added on enable and removed on disable.
            CursorLocker.AddCursorUnlocker(this);
        }

        private void OnDisable()
        {
            InputHelper.UnregisterPerfomed(m_EscapeInput, OnEscape);
            InputHelper.TryDisable(m_EscapeInput);
            CursorLocker.RemoveCursorUnlocker(this);
        }

        public void OpenForm()
        {
            if (!IsInteractionEnabled) return;
            
            Application.OpenURL(_demoFormURL.GetLocalizedString());
        }

        public void OpenWishlisty()
        {
            if (!IsInteractionEnabled) return;
            
            Application.OpenURL(_demoWishlistURL.GetLocalizedString());
        }

        public void OpenBugReport()
        {
            // The panel hides while the report is open. BugReportHided is passed as the close
            // callback, which BugReportUI.Hide invokes to show the panel again.
            _panelUI.Show(false);
            _bugReportUI.Show(BugReportHided);
        }

        private void BugReportHided() => _panelUI.Show(true);

        /// <summary>
        /// Escape closes an open bug report first, so a second press is needed to leave for the
        /// main menu.
        /// </summary>
        private void OnEscape(InputAction.CallbackContext obj)
        {
            if (_bugReportUI.IsActive)
            {
                _bugReportUI.Hide();
                return;
            }
            
            BackToMenu();
        }

        public void BackToMenu()
        {
            if (!IsInteractionEnabled) return;
            Game.Instance.SceneLoader.LoadScene(Game.Instance.Database.Scenes.MainMenu, true, true, true);
        }
    }
}
