/*
 * Tests for the settings screen and the stored user preferences, run against a started game. Each
 * test starts the game, keeps a copy of the encrypted preferences file, changes rows on the
 * settings panel or the stored settings, and checks the effects. The checks cover the panel labels
 * and widgets, the live scene (camera, terrain, sun, mixer, locale) and the file that a new
 * UserPreferences component reads at the next start. Stepping a row only previews its value: Save
 * or leaving the in-game screen applies and writes it, and Revert undoes it. Dispose puts the
 * original file back, reloads it and applies it, so tests don't depend on each other.
 */
using System;
using System.IO;
using Cinemachine;
using Dalmelix.Quality;
using Dalmelix.UI.Settings;
using MELRALIX;
using MELRALIX.Audio;
using MELRALIX.Encryption;
using MELRALIX.Progress;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PolymindGames;
using PolymindGames.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Name of the encrypted file under Application.persistentDataPath; EncryptedFile reads and
        /// writes it by this bare name.
        /// </summary>
        private const string PreferencesFile = "userPreferences.dat";
        /// <summary>
        /// Raw bytes of the preferences file as it was right after the game started. Dispose writes
        /// them back, and the revert test compares the file against them byte for byte.
        /// </summary>
        private readonly byte[] _file;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the resolution list
        /// before TestGame.Start runs; one test replaces Screen.resolutions.
        /// </summary>
        private readonly Resolution[] _resolutions = Screen.resolutions;

        public SettingsTests()
        {
            TestGame.Start();
            // The snapshot is taken after Start, so it holds the file as the started game left it,
            // including any repairs made on load.
            _file = File.ReadAllBytes(FilePath);
        }

        // Every test leaves the preferences, screen, quality and locale as it found them.
        public void Dispose()
        {
            Screen.resolutions = _resolutions;
            File.WriteAllBytes(FilePath, _file);
            // The file is written back before it is loaded and applied, so the game state is
            // rebuilt from the restored bytes and not from what the test left in memory.
            Prefs.Load();
            Prefs.ApplySettings(Prefs.PlayerData.Settings);
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, PreferencesFile);
        private static UserPreferences Prefs => Game.Instance.Preferences;
        private static Settings Stored => Prefs.PlayerData.Settings;
        /// <summary>
        /// Settings rows are direct children of the panel, found by object name; a missing child
        /// makes Find return null and the test fails there.
        /// </summary>
        private static T Row<T>(string name) => SettingsUI.Instance.transform.Find(name).GetComponent<T>();
        /// <summary>
        /// Reads the visible text of a row's "Label" child, which is how localized and formatted
        /// values are checked.
        /// </summary>
        private static string Label(string row) => SettingsUI.Instance.transform.Find(row + "/Label").GetComponent<TMP_Text>().text;
        /// <summary>
        /// Scene objects such as Camera, Terrain, Sun and Canvas are siblings of the settings panel
        /// under its parent, not children of it.
        /// </summary>
        private static T Scene<T>(string name) => SettingsUI.Instance.transform.parent.Find(name).GetComponent<T>();

        [Fact]
        public void Open_ShowsEachRowWithItsStoredValue()
        {
            // The stored values are changed before the panel opens, so the labels below show that
            // the panel reads from the stored settings when it is shown.
            Stored.Screen.FPSLimit = 60;
            Stored.Quality.Level = QualityLevel.Medium;
            Stored.Quality.ShadowsEnabled = false;
            Stored.Screen.FieldOfView = 85;
            Stored.Audio.MusicVolume = 0.5f;
            bool closed = false;

            SettingsUI.ShowPanel(() => closed = true);

            Assert.True(SettingsUI.Instance.IsActive);
            Assert.Equal("60 FPS", Label("FrameRate"));
            Assert.Equal("Medium", Label("Quality"));
            Assert.Equal("Borderless", Label("WindowType"));
            Assert.Equal($"{Screen.width}x{Screen.height}", Label("Resolution"));
            Assert.Equal(LocalizationSettings.SelectedLocale.LocaleName, Label("Language"));
            Assert.False(Row<Toggle>("Shadows").isOn);
            // The field of view slider is normalized. With 0 giving 50, 0.5 giving 85 and 1 giving
            // 120 across these tests, the values fit a linear 50 + t × 70 range, for example 50 +
            // 0.5 × 70 = 85.
            Assert.Equal(0.5f, Row<Slider>("FieldOfView").value, 3);
            Assert.Equal("85", Label("FieldOfView"));
            Assert.Equal(0.5f, Row<VolumeSettingProvider>("MusicVolume").Value);
            // The volume bar's x scale follows the volume value.
            Assert.Equal(0.5f, SettingsUI.Instance.transform.Find("MusicVolume/Bar").localScale.x);

            SettingsUI.Instance.Close();
            Assert.False(SettingsUI.Instance.IsActive);
            Assert.True(closed);
        }

        [Fact]
        public void Step_PreviewsLanguageResolutionWindowVolumeDistanceAndGrass()
        {
            SettingsUI.ShowPanel(null);
            // Captured after opening so the test can show that stepping the frame rate changes
            // only the label, not Application.targetFrameRate, until the settings are saved.
            int fps = Application.targetFrameRate;

            Row<LanguageSettingProvider>("Language").NextValue();
            Row<ScreenResolutionSettingProvider>("Resolution").NextValue();
            Row<WindowTypeSettingProvider>("WindowType").NextValue();
            Row<FPSSettingProvider>("FrameRate").NextValue();
            // Goes through the button's onClick instead of calling the provider, so the button
            // wiring is exercised as well.
            SettingsUI.Instance.transform.Find("GlobalVolume/Previous").GetComponent<Button>().onClick.Invoke();
            Row<RenderDistanceSettingProvider>("RenderDistance").PreviousValue();
            Row<GrassDensitySettingProvider>("GrassDensity").PreviousValue();
            Row<Slider>("MouseSensitivity").value = 1f;

            Assert.Equal("pl", LocalizationSettings.SelectedLocale.Identifier.Code);
            // The Quality row was not stepped, but its label changes with the previewed locale, so
            // labels are re-rendered when the language changes.
            Assert.Equal("Wysoka", Label("Quality"));
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
            Assert.Equal("30 kl./s", Label("FrameRate"));
            // The frame rate is not previewed: the label changed but the engine target did not.
            Assert.Equal(fps, Application.targetFrameRate);
            // One volume step down from 1 gives 0.95, so the step is 0.05. The mixer gets the
            // preview, but the stored value stays 1 until save.
            Assert.Equal(0.95f, Game.Instance.AudioController.GetVolume(MixerChannel.Global), 3);
            Assert.Equal(1f, Stored.Audio.GlobalVolume);
            // One render distance step down from 500 gives 450, applied straight to the virtual
            // camera's far clip plane.
            Assert.Equal(450f, Scene<CinemachineVirtualCamera>("Camera").m_Lens.FarClipPlane);
            // One grass density step down from 1 gives 0.95 on the terrain's detail density.
            Assert.Equal(0.95f, Scene<Terrain>("Terrain").detailObjectDensity, 3);
            Assert.Equal("2.00", Label("MouseSensitivity"));
            Assert.Equal(1f, Stored.Gameplay.MouseSensitivity);
        }

        [Fact]
        public void Save_OnLeavingInGame_AppliesWritesAndIsReadAtTheNextStart()
        {
            var inGame = Object.FindAnyObjectByType<InGameSettingsUI>();
            bool locked = CursorLocker.IsCursorLocked;
            int saved = 0;
            // Kept in a variable so the same delegate instance can be unsubscribed later.
            UnityEngine.Events.UnityAction onSaved = () => saved++;
            Prefs.SettingsSaved += onSaved;
            inGame.Show();
            Assert.False(CursorLocker.IsCursorLocked);
            Row<FPSSettingProvider>("FrameRate").NextValue();
            Row<QualitySettingProvider>("Quality").NextValue();
            Row<LanguageSettingProvider>("Language").NextValue();
            Row<Toggle>("Subtitles").isOn = false;
            Row<Slider>("FieldOfView").value = 1f;
            Row<VolumeSettingProvider>("DialoguesVolume").PreviousValue();

            // Escape must be handled by the open settings screen; leaving this way both applies
            // and saves.
            Assert.True(InputManager.PressEscape());

            Assert.False(SettingsUI.Instance.IsActive);
            // The handler is removed before the assertions, so a failing assertion does not leave
            // it attached to the shared preferences.
            Prefs.SettingsSaved -= onSaved;
            Assert.Equal(locked, CursorLocker.IsCursorLocked);
            // Exactly one save event is expected for the whole exit, not one per changed row.
            Assert.Equal(1, saved);
            Assert.Equal(30, Application.targetFrameRate);
            // vSync is expected off alongside the 30 FPS limit, so the frame cap is not overridden
            // by vertical sync.
            Assert.Equal(0, UnityEngine.QualitySettings.vSyncCount);
            Assert.Equal((int)QualityLevel.Ultra, UnityEngine.QualitySettings.GetQualityLevel());
            Assert.Equal("pl", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Equal(0.95f, Game.Instance.AudioController.GetVolume(MixerChannel.Dialogues), 3);
            // A new UserPreferences component loads the file the way the next start would;
            // comparing its JSON with the live data shows that the file holds exactly what is in
            // memory.
            var fresh = new GameObject("NextStart").AddComponent<UserPreferences>();
            Assert.Equal(JsonConvert.SerializeObject(Prefs.PlayerData), JsonConvert.SerializeObject(fresh.PlayerData));
            Assert.Equal((30, QualityLevel.Ultra, "pl", false, 120), (fresh.PlayerData.Settings.Screen.FPSLimit,
                fresh.PlayerData.Settings.Quality.Level, fresh.PlayerData.Settings.Language, fresh.PlayerData.Settings.Gameplay.Subtitles,
                fresh.PlayerData.Settings.Screen.FieldOfView));
            Object.Destroy(fresh.gameObject);
        }

        [Fact]
        public void Revert_UndoesPreviewsAndWritesNothing()
        {
            SettingsUI.ShowPanel(null);
            // Captured after opening and before any preview, as the state Revert must return to.
            var screen = (Screen.width, Screen.height, Screen.fullScreenMode);
            Row<LanguageSettingProvider>("Language").NextValue();
            Row<ScreenResolutionSettingProvider>("Resolution").NextValue();
            Row<WindowTypeSettingProvider>("WindowType").NextValue();
            Row<VolumeSettingProvider>("GameplayVolume").PreviousValue();
            Row<RenderDistanceSettingProvider>("RenderDistance").NextValue();
            Row<GrassDensitySettingProvider>("GrassDensity").PreviousValue();

            SettingsUI.Instance.Revert();

            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            Assert.Equal(screen, (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal(1f, Game.Instance.AudioController.GetVolume(MixerChannel.Gameplay));
            Assert.Equal(500f, Scene<CinemachineVirtualCamera>("Camera").m_Lens.FarClipPlane);
            Assert.Equal(1f, Scene<Terrain>("Terrain").detailObjectDensity);
            // Revert writes nothing, so the file still matches the snapshot taken at construction.
            Assert.Equal(_file, File.ReadAllBytes(FilePath));
        }

        [Fact]
        public void Revert_AfterResolutionPreview_KeepsTheOriginalResolutionInPreferences()
        {
            SettingsUI.ShowPanel(null);
            int width = Stored.Screen.Width;
            Row<ScreenResolutionSettingProvider>("Resolution").NextValue();

            SettingsUI.Instance.Revert();
            // Saving after Revert shows that the resolution preview did not leak into the stored
            // width.
            Prefs.Save();

            Assert.Equal(width, EncryptedFile.ReadFile<PlayerData>(PreferencesFile).Settings.Screen.Width);
        }

        [Fact]
        public void Scene_FollowsPreferenceEventsAndLocale()
        {
            var player = Object.FindAnyObjectByType<PolymindGames.Player>();
            var look = (LookHandler)player.GetModule<ILookHandler>();
            var fov = (CameraFOVHandler)player.GetModule<ICameraFOVHandler>();
            var vehicleCamera = Object.FindAnyObjectByType<PG.CameraController>();
            // A fixed two-entry list makes the resolution step deterministic, whatever the
            // display.
            Screen.resolutions = new[] { new Resolution { width = 1280, height = 1024 }, new Resolution { width = 1920, height = 1080 } };
            var text = Localized<LocalizedFont, TextMeshProUGUI>("_text", "_localizedFont", "Font", new LocalizedAsset<TMP_FontAsset>());
            var image = Localized<LocalizedRawImage, RawImage>("m_rawImage", "m_localizedTexture", "Poster", new LocalizedAsset<Texture>());
            var sign = Localized<LocalizedMaterial, MeshRenderer>("m_renderer", "m_localizedMaterial", "Sign", new LocalizedAsset<Material>());
            // One empty slot gives the localized material a place at index 0 to fill.
            sign.sharedMaterials = new Material[1];
            // The objects are activated only after their private fields are set, so the localized
            // components start with their target and asset in place.
            foreach (Component target in new Component[] { text, image, sign })
                target.gameObject.SetActive(true);
            // Before any change, the English locale's assets are loaded.
            Assert.Equal(("FontLatin", "PosterEnglish", "SignEnglish"), (text.font.name, image.texture.name, sign.sharedMaterials[0].name));

            SettingsUI.ShowPanel(null);
            Row<ScreenResolutionSettingProvider>("Resolution").NextValue();
            Row<LanguageSettingProvider>("Language").NextValue();
            Row<Toggle>("Shadows").isOn = false;
            Row<Toggle>("InvertMouse").isOn = true;
            Row<Slider>("MouseSensitivity").value = 0f;
            Row<Slider>("FieldOfView").value = 0f;
            SettingsUI.Instance.Save();

            // After stepping the resolution and saving, the canvas scaler's match value is 0.
            Assert.Equal(0f, Scene<CanvasScaler>("Canvas").matchWidthOrHeight);
            Assert.Equal(("FontPolish", "PosterPolish", "SignPolish"), (text.font.name, image.texture.name, sign.sharedMaterials[0].name));
            Assert.Equal(LightShadows.None, Scene<Light>("Sun").shadows);
            // The sensitivity slider at 0 gives 0.1 to both the player look handler and the
            // vehicle camera; the field of view slider at 0 gives 50.
            Assert.Equal((0.1f, true, 50f, 0.1f), (look.Sensitivity, look.IsInverted, fov.TargetFOV, vehicleCamera.SensitivityMultiplier));
            foreach (Component target in new Component[] { text, image, sign, vehicleCamera })
                Object.Destroy(target.gameObject);
        }

        /// <summary>
        /// Builds an inactive object with a target component and a localized component, then sets
        /// the localized component's private target and asset fields by reflection. It returns the
        /// target so the test can read what was loaded into it. Each asset is looked up in the
        /// "SettingsAssets" table under the entry name.
        /// </summary>
        private static TTarget Localized<TLocalized, TTarget>(string targetField, string assetField, string entry, LocalizedReference asset)
            where TLocalized : MonoBehaviour where TTarget : Component
        {
            var go = new GameObject(entry);
            // Unity does not run Awake or OnEnable on an inactive object, so the fields below are
            // set before the component first runs.
            go.SetActive(false);
            var target = go.AddComponent<TTarget>();
            var localized = go.AddComponent<TLocalized>();
            asset.TableReference = "SettingsAssets";
            asset.TableEntryReference = entry;
            // GetField returns null if the private field name does not match the component, and
            // SetValue then throws, so a renamed field fails the test here.
            typeof(TLocalized).GetField(targetField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(localized, target);
            typeof(TLocalized).GetField(assetField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(localized, asset);
            return target;
        }

        [Theory]
        [InlineData(QualityLevel.Low, "Low", LightShadows.Hard, 0, false, false)]
        [InlineData(QualityLevel.Medium, "Medium", LightShadows.Soft, 1, true, false)]
        [InlineData(QualityLevel.High, "High", LightShadows.Soft, 2, true, true)]
        [InlineData(QualityLevel.Ultra, "Ultra", LightShadows.Soft, 3, true, true)]
        public void QualityLevel_AppliesItsEntryInTheScene(QualityLevel level, string profile, LightShadows shadows, int contact, bool flare, bool volumetrics)
        {
            Stored.Quality.Level = level;
            Prefs.SetQualityLevel();
            Host.Program.LoadGameRoom();
            Assert.Equal(profile, Scene<Volume>("PostProcess").profile.name);
            // Switches to another level and back (for Ultra, 3 goes to 0 and then to 3), so the
            // scene must follow quality changes made after load, not only at load.
            UnityEngine.QualitySettings.SetQualityLevel(((int)level + 1) % 4);
            UnityEngine.QualitySettings.SetQualityLevel((int)level);

            Assert.Equal(profile, Scene<Volume>("PostProcess").profile.name);
            Assert.Equal(shadows, Scene<Light>("Sun").shadows);
            // Shadow resolution and contact shadow levels are both expected to equal the data
            // row's index, from 0 for Low to 3 for Ultra.
            Assert.Equal((contact, contact), (Scene<HDAdditionalLightData>("Sun").shadowResolution.level, Scene<HDAdditionalLightData>("Sun").useContactShadow.level));
            Assert.Equal(flare, Scene<LensFlareComponentSRP>("Sun").enabled);
            var camera = Scene<HDAdditionalCameraData>("Camera");
            Assert.True(camera.customRenderingSettings);
            // Volumetrics are expected on only for High and Ultra, and only where
            // Game.VolumetricsAvailable is true.
            Assert.Equal(volumetrics && Game.VolumetricsAvailable, camera.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Volumetrics));
        }

        [Theory]
        [InlineData("Settings", "null", "Settings.Gameplay.MouseSensitivity", "1.0")]
        [InlineData("Settings.Audio", "null", "Settings.Audio.MusicVolume", "1.0")]
        [InlineData("Settings.Screen", "null", "Settings.Screen.FPSLimit", "-1")]
        [InlineData("Settings.Quality", "null", "Settings.Quality.RenderDistance", "500.0")]
        [InlineData("Settings.Gameplay", "null", "Settings.Gameplay.HeadBouncing", "true")]
        [InlineData("Settings.Language", "\"\"", "Settings.Language", "\"en\"")]
        [InlineData("Settings.Screen.Width", "0", "Settings.Screen.Width", "1920")]
        [InlineData("Settings.Screen.Height", "-5", "Settings.Screen.Height", "1080")]
        [InlineData("Settings.Quality.Level", "-1", "Settings.Quality.Level", "2")]
        [InlineData("Settings.Quality.RenderDistance", "0.0", "Settings.Quality.RenderDistance", "500.0")]
        [InlineData("Settings.Quality.GrassDensity", "3.0", "Settings.Quality.GrassDensity", "1.0")]
        [InlineData("Settings.Quality.GrassDensity", "-2.0", "Settings.Quality.GrassDensity", "0.0")]
        [InlineData("Settings.Screen.FieldOfView", "0", "Settings.Screen.FieldOfView", "90")]
        [InlineData("Settings.Gameplay.MouseSensitivity", "-1.0", "Settings.Gameplay.MouseSensitivity", "1.0")]
        public void Start_RepairsMissingSectionsAndOutOfRangeValuesAndSavesThem(string path, string bad, string check, string expected)
        {
            // The live data is round-tripped through JSON so one token can be replaced by a path,
            // such as a whole section set to null or a field set out of range.
            JObject data = JObject.FromObject(Prefs.PlayerData);
            data.SelectToken(path).Replace(JToken.Parse(bad));
            EncryptedFile.WriteFile(PreferencesFile, data);

            // Loading through a new component repairs the data. For example, GrassDensity 3.0
            // becomes 1.0 and -2.0 becomes 0.0, and a Width of 0 becomes 1920.
            var fresh = new GameObject("NextStart").AddComponent<UserPreferences>();

            Assert.True(JToken.DeepEquals(JToken.Parse(expected), JObject.FromObject(fresh.PlayerData).SelectToken(check)));
            // The repair must also be written back, so the file read directly holds the same fixed
            // value.
            Assert.True(JToken.DeepEquals(JToken.Parse(expected), JObject.FromObject(EncryptedFile.ReadFile<PlayerData>(PreferencesFile)).SelectToken(check)));
            Object.Destroy(fresh.gameObject);
        }

        [Fact]
        public void Language_WithoutItsLocale_KeepsTheSelectedOneAndTheScreenOpens()
        {
            // No locale has this code, so applying it must leave the current locale selected.
            Stored.Language = "xx";

            Prefs.SetGameLanguage();
            SettingsUI.ShowPanel(null);

            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            // The panel still opens and labels the language with the locale that is actually
            // selected.
            Assert.Equal(LocalizationSettings.SelectedLocale.LocaleName, Label("Language"));
        }
    }
}
