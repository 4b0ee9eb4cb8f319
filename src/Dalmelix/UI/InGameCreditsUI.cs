/*
 * Wraps the credits window and adds background music plus an optional block on skipping with
 * escape. Music is silenced on attachment and fades in over 0.5 s on Show. When the window hides,
 * the music fades out and stops.
 */
using DG.Tweening;
using Dalmelix.UI.Settings;
using PolymindGames.InputSystem;
using Simplicity.SaveSystem.UI;
using UnityEngine;

namespace Dalmelix.UI
{
    public class InGameCreditsUI : InGameWindowAdapterUI<CreditsUI, CreditsConfig>
    {
        [SerializeField] private AudioSource _musicAudio;
        protected override void OnAttachment()
        {
            base.OnAttachment();

            _musicAudio.Stop();
            _musicAudio.volume = 0;
        }

        public override void Show(CreditsConfig config)
        {
            base.Show(config);

            if (!config.AllowSkip)
            {
                // The callback re-pushes itself each time it runs, so escape keeps being consumed
                // without closing the credits.
                InputManager.PushEscapeCallback(ConsumeEscapeCallback);
            }

            _musicAudio.volume = 0;
            _musicAudio.DOFade(1, 0.5f);
            _musicAudio.Play();
        }

        public override void OnWindowHidden()
        {
            base.OnWindowHidden();
            // Pops the blocking callback once when the window hides. This runs even when AllowSkip
            // was true.
            InputManager.PopEscapeCallback(ConsumeEscapeCallback);

            // The source is stopped only after the fade reaches 0, so the music does not cut off
            // abruptly.
            _musicAudio.DOFade(0, 0.5f).OnComplete(() => _musicAudio.Stop());
        }

        private void ConsumeEscapeCallback()
        {
            InputManager.PushEscapeCallback(ConsumeEscapeCallback);
        }
    }
}
