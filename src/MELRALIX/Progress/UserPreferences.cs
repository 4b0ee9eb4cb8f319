/*
 * Loads, repairs, applies and saves the player's settings, which are kept in an encrypted local
 * file. Awake starts from a fresh PlayerData and replaces it with the file contents when the file
 * exists. It then fills null groups and invalid values with defaults, writes the result back, and
 * pushes screen, quality, refresh, language and audio settings into the engine. The individual
 * setters apply stored values, and Save writes the whole PlayerData. The callback fields are never
 * invoked by this class.
 */
using MELRALIX.Audio;
using MELRALIX.Data;
using MELRALIX.Encryption;
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Events;

namespace MELRALIX.Progress
{
    public class UserPreferences : Singleton<UserPreferences>
    {
        private const string PREFERENCES_PATH = "userPreferences.dat";

        public PlayerData PlayerData { get; private set; }

        public UnityAction SettingsSaved;
        public UnityAction RenderDistanceChanged;
        public UnityAction GrassDensityChanged;
        public UnityAction StreamerModeChanged;
        public UnityAction FOVChanged;
        public UnityAction ResolutionChanged;

        public void Awake()
        {
            // A fresh default, so a missing file leaves these values in place for
            // SetupDefaultData.
            PlayerData = new PlayerData();

            InitializePlayerData();
            SetScreenSettings();
            SetGameLanguage();
            SetVolumeSettings();
        }

        public void Load()
        {
            bool exists = EncryptedFile.Exists(PREFERENCES_PATH);
            if (exists)
            {
                // Replaces the whole object. Groups read back as null are rebuilt in
                // SetupDefaultData.
                PlayerData = EncryptedFile.ReadFile<PlayerData>(PREFERENCES_PATH);
            }
            else
            {
                Debug.Log("User Preferences not exists");
            }
        }


        private void InitializePlayerData()
        {
            Load();
            SetupDefaultData();
        }

        private void SetupDefaultData()
        {
            PlayerData.Settings ??= new Settings();
            PlayerData.Settings.Gameplay ??= new GameplaySettings();
            PlayerData.Settings.Audio ??= new AudioSettings();
            PlayerData.Settings.Screen ??= new ScreenSetting();
            PlayerData.Settings.Quality ??= new QualitySettings();

            if (string.IsNullOrEmpty(PlayerData.Settings.Language))
            {
                // Blocks until the selected locale is known and stores its code, for example "en".
                PlayerData.Settings.Language = LocalizationSettings.SelectedLocaleAsync.WaitForCompletion().Identifier.Code;
            }

            // If either dimension is not positive, both are replaced with the current screen
            // resolution.
            if (PlayerData.Settings.Screen.Width <= 0 || PlayerData.Settings.Screen.Height <= 0)
            {
                PlayerData.Settings.Screen.Width = Screen.currentResolution.width;
                PlayerData.Settings.Screen.Height = Screen.currentResolution.height;
            }

            if (PlayerData.Settings.Quality.Level == QualityLevel.None)
            {
                // The enum value is used as the engine's quality index, cast both here and in
                // SetQualityLevel.
                PlayerData.Settings.Quality.Level = (QualityLevel)UnityEngine.QualitySettings.GetQualityLevel();
            }

            if (PlayerData.Settings.Quality.RenderDistance <= 0f)
            {
                PlayerData.Settings.Quality.RenderDistance = Game.Instance.Database.Settings.DefaultRenderDistance;
            }

            // For example, 1.5 becomes 1 and -0.2 becomes 0.
            PlayerData.Settings.Quality.GrassDensity = Mathf.Clamp01(PlayerData.Settings.Quality.GrassDensity);

            if (PlayerData.Settings.Screen.FieldOfView <= 0)
            {
                PlayerData.Settings.Screen.FieldOfView = 90;
            }

            if (PlayerData.Settings.Gameplay.MouseSensitivity <= 0f)
            {
                PlayerData.Settings.Gameplay.MouseSensitivity = 1f;
            }

            // Saves every time, so the first run creates the file with the repaired defaults.
            Save();
        }

        /// <summary>
        /// Applies whatever is stored in PlayerData.Settings, so callers must write their changes
        /// there before calling this.
        /// </summary>
        public void ApplySettings(Settings settings)
        {
            SetScreenSettings();
            SetGameLanguage();
            SetVolumeSettings();

            Save();
        }

        public void SetScreenSettings()
        {
            SetScreenResolution();
            SetScreenRefresh();
            SetQualityLevel();
        }

        public void SetQualityLevel()
        {
            UnityEngine.QualitySettings.SetQualityLevel((int)PlayerData.Settings.Quality.Level);
        }

        public void SetScreenResolution()
        {
            // Treats Screen.resolutions[0] as the floor. For example, a stored 640×480 with a
            // first entry of 800×600 is replaced by 800×600.
            if (PlayerData.Settings.Screen.Width < Screen.resolutions[0].width || PlayerData.Settings.Screen.Height < Screen.resolutions[0].height)
            {
                PlayerData.Settings.Screen.Width = Screen.resolutions[0].width;
                PlayerData.Settings.Screen.Height = Screen.resolutions[0].height;
            }

            int width = PlayerData.Settings.Screen.Width;
            int height = PlayerData.Settings.Screen.Height;
            SetScreenResolution(width, height);
        }

        public void SetScreenResolution(int width, int height)
        {
            // Skips SetResolution when size and mode already match.
            if (Screen.width != width || Screen.height != height || Screen.fullScreenMode != PlayerData.Settings.Screen.FullScreenMode)
            {
                Screen.SetResolution(width, height, PlayerData.Settings.Screen.FullScreenMode);
            }
        }

        public void SetScreenRefresh()
        {
            if (PlayerData.Settings.Screen.FPSLimit < 0)
            {
                UnityEngine.QualitySettings.vSyncCount = 1;
            }
            else
            {
                UnityEngine.QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = PlayerData.Settings.Screen.FPSLimit;
            }
        }

        public void SetGameLanguage()
        {
            SelectLanguage(PlayerData.Settings.Language);
        }

        public void SelectLanguage(string language)
        {
            // Waits for localization to initialize so that the locale list is complete.
            LocalizationSettings.InitializationOperation.WaitForCompletion();
            Locale selectedLocale = LocalizationSettings.AvailableLocales.Locales.Find(x => x.Identifier.Code == language);

            // An unknown language code keeps the current locale.
            if (selectedLocale == null)
            {
                selectedLocale = LocalizationSettings.SelectedLocale;
            }

            LocalizationSettings.SelectedLocale = selectedLocale;
        }

        public void SetVolumeSettings()
        {
            // Pushes each of the four stored channel volumes to the audio controller.
            Game.Instance.AudioController.SetVolume(MixerChannel.Global, PlayerData.Settings.Audio[MixerChannel.Global]);
            Game.Instance.AudioController.SetVolume(MixerChannel.Music, PlayerData.Settings.Audio[MixerChannel.Music]);
            Game.Instance.AudioController.SetVolume(MixerChannel.Gameplay, PlayerData.Settings.Audio[MixerChannel.Gameplay]);
            Game.Instance.AudioController.SetVolume(MixerChannel.Dialogues, PlayerData.Settings.Audio[MixerChannel.Dialogues]);
        }

        public void Save()
        {
            SaveLocal();
        }

        public void Clear()
        {
            // Saves constructor defaults without running SetupDefaultData, so values such as a 0
            // width are written as-is and repaired on the next Awake.
            PlayerData = new PlayerData();
            Save();
        }

        protected void SaveLocal()
        {
            // Writes the whole PlayerData to the encrypted file, replacing its previous contents.
            EncryptedFile.WriteFile(PREFERENCES_PATH, PlayerData);
        }
    }
}
