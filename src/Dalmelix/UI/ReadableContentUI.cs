/*
 * Displays a readable note's text, either all at once or revealed letter by letter, and plays its
 * audio. While a reveal runs, Escape is routed to Skip through the input manager's callback stack,
 * and OnDone pops that callback. A locale change or disabling the object stops the reveal and
 * audio and shows the full text.
 */
using MELRALIX.Audio;
using PolymindGames.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Dalmelix.UI
{
    public class ReadableContentUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _text;

        private DialogueStringByLetter _revealMessage;
        private AudioPlayer _audioPlayer;
        private ReadableConfig _config;

        private void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }
        
        /// <summary>
        /// Stop the audio so a hidden or destroyed note does not keep playing, and end any reveal
        /// with the full text shown.
        /// </summary>
        private void OnDisable()
        {
            if(_audioPlayer != null)
                _audioPlayer.Stop();
            
            _audioPlayer = null;

            if (_revealMessage != null)
            {
                _revealMessage.Stop();
                _revealMessage = null;
                OnDone();
                _text.text = _config.Message.GetLocalizedString();
            }

            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }
        
        public void Show(ReadableConfig config)
        {
            _config = config;
            
            if (_config.ShowLetterByLetter)
            {
                // A negative Duration with valid audio ties the reveal to the clip: Duration -1
                // with a 4 s clip gives 4 s. Otherwise Duration is used as it is.
                float duration = _config.Duration < 0 && _config.Audio != null && _config.Audio.IsValid
                    ? _config.Audio.Duration
                    : _config.Duration;

                _revealMessage = new DialogueStringByLetter();
                _revealMessage.SetData(_config.Message, duration, this, false);
                _revealMessage.OnChange += UpdateMessage;
                _revealMessage.OnDone += OnDone;
                // Pushed only for letter-by-letter notes, which matches the pop in OnDone.
                InputManager.PushEscapeCallback(Skip);
            }
            else
            {
                _text.text = _config.Message.GetLocalizedString();
            }

            if (_config.Audio != null)
            {
                // The player is kept so it can be stopped on disable or on a locale change.
                _audioPlayer = _config.Audio.Play();
            }
        }

        private void Skip()
        {
            _revealMessage.Skip();
        }

        private void OnDone()
        {
            InputManager.PopEscapeCallback(Skip);
        }

        private void UpdateMessage(string message)
        {
            _text.text = message;
        }

        /// <summary>
        /// The reveal and audio are stopped rather than restarted, and the whole message is shown
        /// in the newly selected locale.
        /// </summary>
        private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            if(_revealMessage != null)
                _revealMessage.Stop();

            if (_audioPlayer != null)
                _audioPlayer.Stop();
            
            _audioPlayer = null;
            
            OnDone();
            _text.text = _config.Message.GetLocalizedString();
        }
    }
}
