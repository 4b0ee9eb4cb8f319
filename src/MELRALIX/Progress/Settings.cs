/*
 * Field-serialized settings tree that is saved with the player preferences, grouped into audio,
 * screen, quality and gameplay. Several defaults act as markers: UserPreferences replaces a zero
 * resolution, QualityLevel.None and a non-positive render distance with runtime values when it
 * loads. The indexer on AudioSettings lets code address volumes by MixerChannel.
 */
using MELRALIX.Audio;
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace MELRALIX.Progress
{
    [JsonObject(memberSerialization: MemberSerialization.Fields)]
    [Serializable]
    public class Settings
    {
        public AudioSettings Audio = new AudioSettings();
        public ScreenSetting Screen = new ScreenSetting();
        /// <summary>
        /// This is this project's QualitySettings class, which is why UserPreferences names the
        /// engine class as UnityEngine.QualitySettings.
        /// </summary>
        public QualitySettings Quality = new QualitySettings();
        public GameplaySettings Gameplay = new GameplaySettings();
        /// <summary>
        /// Left empty until it is filled with the code of the selected locale.
        /// </summary>
        public string Language = string.Empty;
        public bool StreamerMode = false;
    }

    [JsonObject(memberSerialization: MemberSerialization.Fields)]
    [Serializable]
    public class AudioSettings
    {
        public float GlobalVolume = 1;
        public float MusicVolume = 1;
        public float GameplayVolume = 1;
        public float DialoguesVolume = 1;

        /// <summary>
        /// Maps each of the four MixerChannel values to its field. Any other channel reads as 0,
        /// and writes to it are ignored.
        /// </summary>
        public float this[MixerChannel mixer]
        {
            get
            {
                return mixer switch
                {
                    MixerChannel.Global => GlobalVolume,
                    MixerChannel.Gameplay => GameplayVolume,
                    MixerChannel.Music => MusicVolume,
                    MixerChannel.Dialogues => DialoguesVolume,
                    _ => 0
                };
            }
            set
            {
                switch (mixer)
                {
                    case MixerChannel.Global:
                        GlobalVolume = value;
                        break;
                    case MixerChannel.Gameplay:
                        GameplayVolume = value;
                        break;
                    case MixerChannel.Music:
                        MusicVolume = value;
                        break;
                    case MixerChannel.Dialogues:
                        DialoguesVolume = value;
                        break;
                }
            }
        }
    }

    [JsonObject(memberSerialization: MemberSerialization.Fields)]
    [Serializable]
    public class ScreenSetting
    {
        /// <summary>
        /// Width and Height stay 0 until they are filled from the current screen resolution.
        /// </summary>
        public int Width;
        public int Height;
        public FullScreenMode FullScreenMode = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// A negative value means vsync on. A value of 0 or more turns vsync off and becomes
        /// Application.targetFrameRate.
        /// </summary>
        public int FPSLimit = -1;
        public int FieldOfView = 90;
    }

    [JsonObject(memberSerialization: MemberSerialization.Fields)]
    [Serializable]
    public class QualitySettings
    {
        /// <summary>
        /// None means the engine's current quality level is adopted on load.
        /// </summary>
        public QualityLevel Level = QualityLevel.None;
        public bool ShadowsEnabled = true;
        /// <summary>
        /// -1 means the database default render distance is used.
        /// </summary>
        public float RenderDistance = -1f;
        /// <summary>
        /// Clamped to the 0–1 range on load.
        /// </summary>
        public float GrassDensity = 1f;
    }

    [JsonObject(memberSerialization: MemberSerialization.Fields)]
    [Serializable]
    public class GameplaySettings
    {
        public float MouseSensitivity = 1;
        public bool MouseInvert = false;
        public bool HeadBouncing = true;
        public bool Subtitles = true;
    }
}
