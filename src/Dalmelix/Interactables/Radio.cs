/*
 * Wraps a MusicPlayerBehaviour as a toggleable, hoverable radio. The toggle's enable and disable
 * events start and stop playback, hovering binds an input action that steps the volume, and the
 * streamer-mode preference picks which configured playlist is used. Changing that preference swaps
 * the playlist and restarts playback if it was running.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.UI;
using Dalmelix.UI.Interaction;
using MELRALIX;
using MELRALIX.ScenesManagment;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Dalmelix.Interactables
{
    public class Radio : ToggleInteractable, IToolInteractionDisplayInfo
    {
        [SerializeField] private MusicPlayerBehaviour _musicPlayer;
        
        [Header("Interactions")]
        [SerializeField] private PolymindGames.InteractionData _grabInteractionData;
        [SerializeField] private PolymindGames.InteractionData _changeVolumeInteractionData;

        public string InteractTitle => Title;
        public Sprite InteractIcon => Icon;

        /// <summary>
        /// The last applied streamer-mode setting, compared on each preference change.
        /// </summary>
        private bool _isStreamerMode;

        private RadioConfig RadioConfig => MELRALIX.Game.Instance.Database.Settings.RadioConfig;

        #region Unity
        
        protected override void Awake()
        {
            base.Awake();
            
            // Starts at full volume; the configured minimum applies only to input steps.
            Volume = 1f;

            _isStreamerMode = Game.Instance.Preferences.PlayerData.Settings.StreamerMode;
            // The playlist is set in Awake so Start can begin playback straight away.
            _musicPlayer.SetPlaylist(_isStreamerMode ? RadioConfig.StreamerModeSongs : RadioConfig.DefaultSongs);
        }

        protected override void Start()
        {
            base.Start();
            
            // Plays on start when the toggle is already on.
            if (IsActive && !IsPlaying) Play();
        }

        private void OnEnable()
        {
            OnEnabled.AddListener(Play);
            OnDisabled.AddListener(Stop);
            
            Game.Instance.Preferences.StreamerModeChanged += ReapplyStreamerMode;
        }

        private void OnDisable()
        {
            OnEnabled.RemoveListener(Play);
            OnDisabled.RemoveListener(Stop);
            
            // Also unhooked here, so a hover still open at disable time leaves no volume callback
            // behind.
            PolymindGames.InputSystem.InputHelper.UnregisterPerfomed(_changeVolumeInteractionData.InputAction, OnVolumeChanged);
            
            Game.Instance.Preferences.StreamerModeChanged -= ReapplyStreamerMode;
        }
        
        #endregion
        
        /// <summary>
        /// Interactions are offered as grab first, then the base toggle interactions, then volume.
        /// </summary>
        public override IEnumerable<PolymindGames.InteractionData> GetInteractions()
        {
            yield return _grabInteractionData;
            
            foreach (var interaction in base.GetInteractions())
            {
                yield return interaction;
            }
            
            yield return _changeVolumeInteractionData;
        }
        
        #region Public Methods

        public void Play()
        {
            if (IsPlaying) return;
            
            _musicPlayer.Play();
            // The hover display is refreshed so it reflects the new playing state.
            RequestHoverStateUpdate();
        }

        public void Stop()
        {
            if (!IsPlaying) return;
            _musicPlayer.Stop();
            RequestHoverStateUpdate();
        }

        /// <summary>
        /// Stopping first gets Play past its IsPlaying guard.
        /// </summary>
        public void RestartRadio()
        {
            Stop();
            Play();
        }
        
        protected override void HandleHoverStart(PolymindGames.ICharacter character)
        {
            base.HandleHoverStart(character);
            
            // The action is enabled and hooked on each hover start, and unhooked on hover end.
            PolymindGames.InputSystem.InputHelper.Enable(_changeVolumeInteractionData.InputAction);
            PolymindGames.InputSystem.InputHelper.RegisterPerformed(_changeVolumeInteractionData.InputAction, OnVolumeChanged);
        }

        protected override void HandleHoverEnd(PolymindGames.ICharacter character)
        {
            base.HandleHoverEnd(character);
            
            PolymindGames.InputSystem.InputHelper.UnregisterPerfomed(_changeVolumeInteractionData.InputAction, OnVolumeChanged);
        }

        #endregion
        
        #region Interactable Control Methods
        
        public float Volume
        {
            get => _musicPlayer.Volume;
            set => _musicPlayer.Volume = value;
        }

        public bool IsPlaying => _musicPlayer.IsPlaying;

        private void OnVolumeChanged(InputAction.CallbackContext context)
        {
            float inputValue = context.action.ReadValue<float>();

            // Input magnitudes up to 0.1 are ignored, and for larger input only the sign counts.
            if (Mathf.Abs(inputValue) > 0.1f)
            {
                // Each step moves by VolumeDelta within MinimalVolume..1: at 0.27 with a delta of
                // 0.05, a negative step gives 0.22, which clamps to 0.25.
                Volume = Mathf.Clamp(Volume + RadioConfig.VolumeDelta * Mathf.Sign(inputValue), RadioConfig.MinimalVolume, 1);
            }
        }
        
        #endregion
        
        #region Magic From Translators

        private void ReapplyStreamerMode()
        {
            // Only a real change swaps playlists, which reshuffles the order and resets it to the
            // start.
            if (_isStreamerMode == Game.Instance.Preferences.PlayerData.Settings.StreamerMode) return;
            
            _isStreamerMode = Game.Instance.Preferences.PlayerData.Settings.StreamerMode;
            _musicPlayer.SetPlaylist(_isStreamerMode ? RadioConfig.StreamerModeSongs : RadioConfig.DefaultSongs);
            
            // Restarting applies the new playlist without waiting for the current song to end.
            if (IsPlaying) RestartRadio();
        }

        #endregion
    }
}
