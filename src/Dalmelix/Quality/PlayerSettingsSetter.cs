/*
 * Pushes the saved field of view, mouse sensitivity and invert setting onto the player's camera
 * and look modules. It applies them once the player is initialized, or at once if it already is.
 * It applies them again whenever preferences are saved, reading each value fresh from the
 * preferences every time.
 */
using MELRALIX;
using MELRALIX.Progress;
using PG;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quality
{
    public class PlayerSettingsSetter : MonoBehaviour
    {
        [SerializeField]
        private PolymindGames.Player _player;

        private int TargetFOV => Game.Instance.Preferences.PlayerData.Settings.Screen.FieldOfView;
        private float MouseSensivity => Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseSensitivity;
        private bool MouseInvert => Game.Instance.Preferences.PlayerData.Settings.Gameplay.MouseInvert;

        private void OnEnable()
        {
            _player.Initialized += OnInitialized;
            Game.Instance.Preferences.SettingsSaved += UpdateSettings;

            // Covers a player that was already initialized before this component was enabled.
            if (_player.IsInitialized)
            {
                OnInitialized();
            }
        }

        private void OnDisable()
        {
            _player.Initialized -= OnInitialized;
            Game.Instance.Preferences.SettingsSaved -= UpdateSettings;
        }

        private void OnInitialized()
        {
            UpdateSettings();
        }

        private void UpdateSettings()
        {
            // Saved settings are ignored until the player is initialized; OnInitialized applies
            // them then.
            if (_player == null || _player.IsInitialized == false) return;

            if (_player.TryGetModule<ICameraFOVHandler>(out var fovHandler))
            {
                fovHandler.SetTargetFOV(TargetFOV);
            }

            if (_player.TryGetModule<ILookHandler>(out var lookHandler))
            {
                lookHandler.SetSensitivity(MouseSensivity);
                lookHandler.SetInvert(MouseInvert);
            }

            // Searches the scene on every apply and also gives the sensitivity as a multiplier to
            // one CameraController found there, if any.
            var cam = FindAnyObjectByType<CameraController>();
            if (cam != null)
            {
                cam.SetSensitivityMultiplier(MouseSensivity);
            }
        }
    }
}
