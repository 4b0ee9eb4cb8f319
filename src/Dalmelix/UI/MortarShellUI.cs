/*
 * Runs a single world-space indicator shared through a static instance. Show points it at a
 * MortarShell and hooks the shell's damage and explosion events, which refresh a progress bar from
 * the shell's Duration. Update keeps the canvas at the shell's position plus an offset. Hide
 * unhooks the listeners and disables the canvas, the panel and the camera facing. The static calls
 * do nothing until OnAttachment has stored the instance.
 */
using Dalmelix.Interactables;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class MortarShellUI : PlayerUIBehaviour
    {
        private static MortarShellUI s_Instance;

        [SerializeField] private Canvas _canvas;
        [SerializeField] private PanelUI _panel;
        [SerializeField] private LookAtCamera _lookAtCamera;
        [SerializeField] private Image _progressBar;
        [SerializeField] private Vector3 _positionOffset = new Vector3(0f, 0.5f, 0f);

        private MortarShell _target;

        public static void Show(MortarShell shell)
        {
            if (s_Instance != null)
                s_Instance.ShowInternal(shell);
        }

        public static void Hide()
        {
            if (s_Instance != null)
                s_Instance.HideInternal();
        }

        protected override void OnAttachment()
        {
            s_Instance = this;

            // Starts hidden with a full bar until the first Show.
            _canvas.enabled = false;
            _panel.Show(false);

            _progressBar.fillAmount = 1f;
        }

        private void ShowInternal(MortarShell shell)
        {
            RemoveTargetListeners();
            _target = shell;

            // Listeners are added per Show and removed on Hide or when the next Show replaces the target.
            _target.OnDamaged.AddListener(UpdateProgressBar);
            _target.OnExplosion.AddListener(UpdateProgressBar);

            // Duration is used directly as the fill amount and is applied at once, without waiting
            // for the first event; Image clamps fillAmount to 0..1, so values outside that range
            // show as empty or full.
            _progressBar.fillAmount = _target.Duration;

            _lookAtCamera.enabled = true;
            _canvas.enabled = true;
            _panel.Show(true);
        }

        private void HideInternal()
        {
            RemoveTargetListeners();
            _target = null;

            _lookAtCamera.enabled = false;
            _canvas.enabled = false;
            _panel.Show(false);
        }

        private void RemoveTargetListeners()
        {
            if (_target == null)
                return;

            _target.OnDamaged.RemoveListener(UpdateProgressBar);
            _target.OnExplosion.RemoveListener(UpdateProgressBar);
        }

        private void UpdateProgressBar()
        {
            // Unity's null check also catches a shell whose object was destroyed while still set
            // as the target.
            if (!_target)
                return;

            _progressBar.fillAmount = _target.Duration;
        }

        private void Update()
        {
            // Follows the shell every frame; the default offset of 0.5 on Y lifts the UI above it.
            if (_target != null)
                transform.position = _target.transform.position + _positionOffset;
        }
    }
}
