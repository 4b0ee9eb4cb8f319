/*
 * Singleton panel that opens a readable note. The static Show forwards to whichever instance is
 * attached, which spawns the note's view prefab in a holder and plays the appear animation and
 * sound. On the first open it unlocks the cursor, pushes input and UI contexts, enables blur and
 * registers Hide as the Escape callback. Showing another note while one is open only replaces the
 * view. Hide reverses those steps, destroys the view and invokes the finished callback.
 */
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.UI
{
    public class ReadablePanelUI : PlayerUIBehaviour
    {
        private static ReadablePanelUI m_Instance;
        
        [SerializeField]
        private InputContextGroup _inputContext;

        [SerializeField]
        private UIContextGroup _menuContext;

        [Space]
        [SerializeField]
        private PanelUI _panel;

        [SerializeField]
        private RectTransform _holder;

        [SerializeField]
        private NewsPaperApearAnimation _appearAnimation;

        [SerializeField]
        private AudioReference _appearAudio;
        
        private ReadableContentUI _spawned;
        private ReadableConfig _activeConfig;
        private UnityAction _readingFinished;
        
        public static void Show(ReadableConfig config, UnityAction finished)
        {
            // Requests made while no instance is attached are dropped, and their callback is never
            // invoked.
            if(m_Instance == null)
                return;

            // A newer call replaces the callback, so only the latest caller is notified.
            m_Instance._readingFinished = finished;
            m_Instance.InternalShow(config);
        }

        private void InternalShow(ReadableConfig config)
        {
            _activeConfig = config;
            
            // If a note is already open, only its view is replaced. The contexts, cursor unlock
            // and blur from the first open stay in place and are not pushed again.
            bool wasOpen = _spawned != null;
            if(wasOpen)
                Destroy(_spawned.gameObject);

            _panel.Show();

            if (config.PlayApearAnimation)
            {
                _appearAnimation.Play();
            }
            else
            {
                // Without the animation, the holder's rotation and scale are reset so any pose
                // left by an earlier animation is cleared.
                _holder.rotation = Quaternion.identity;
                _holder.localScale = Vector3.one;
            }

            // Restarts the 0.5 s cooldown. Hide will not close the panel until it has elapsed.
            _hideCooldown.Consume();
            
            if (!wasOpen)
            {
                CursorLocker.AddCursorUnlocker(this);
                InputManager.PushContext(_inputContext);
                InputManager.PushEscapeCallback(Hide);
                PlayerUIManager.PushContext(_menuContext);
                BlurUI.EnableBlur();
            }
            
            _spawned = Instantiate(config.ViewPrefab, _holder);
            _spawned.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            _spawned.Show(config);

            _appearAudio.Play();
        }

        protected override void OnAttachment()
        {
            m_Instance = this;
        }

        protected override void OnDetachment()
        {
            if (m_Instance == this)
                m_Instance = null;
        }

        private void Hide()
        {
            // Before the cooldown ends, the note stays open and Hide is pushed again so a later
            // Escape can close it.
            if (_hideCooldown.IsReady == false)
            {
                InputManager.PushEscapeCallback(Hide);
                return;
            }
            
            _panel.Show(false);
            
            CursorLocker.RemoveCursorUnlocker(this);
            InputManager.PopContext(_inputContext);
            InputManager.PopEscapeCallback(Hide);
            PlayerUIManager.PopContext(_menuContext);
            BlurUI.DisableBlur();
            
            if (_spawned)
            {
                // The view is destroyed after a 0.1 s delay, but the reference is cleared now so
                // the next Show counts as a fresh open.
                Destroy(_spawned.gameObject, 0.1f);
                _spawned = null;
            }
            
            // The callback is cleared after use so it fires only once per show.
            _readingFinished?.Invoke();
            _readingFinished = null;
        }

        private readonly Cooldown _hideCooldown = new Cooldown(0.5f);
    }
}
