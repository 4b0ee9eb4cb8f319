/*
 * Runs a timed fuse-box puzzle. Once activated, the doors can be opened; pulling the handle cuts
 * power and starts a countdown, after which the cables must be connected in their list order
 * before time runs out. Cable toggles report through cached listeners to OnCableConnected, which
 * compares each connection against the head of a queue filled from the cable list. Emptying the
 * queue stops the countdown, locks every part and raises OnCompleted. A wrong cable or an expired
 * timer resets the cables and handle and raises OnFailed, so the handle can be pulled again.
 * LoadState restores either the finished layout or an unfinished one.
 */
using Dalmelix.Managers;
using MELRALIX;
using Polymind.Tutorials;
using PolymindGames.UISystem;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalmelix.Interactables
{
    public class FuseBox : MonoBehaviour
    {
        public UnityEvent OnCompleted = new();
        public UnityEvent OnFailed = new();
        public bool IsCompleted { get; set; }
        public ToggleInteractable Doors => _doors;

        public List<ToggleInteractable> Cables => _cables;
        public ToggleInteractable Handle => _handle;

        [SerializeField]
        private ToggleInteractable _doors;
        [SerializeField]
        private List<ToggleInteractable> _cables = new();
        [SerializeField]
        private ToggleInteractable _handle;

        [Header("Data")]
        [SerializeField]
        private float _powerDisabledDuration = 5f;

        [Header("UI")]
        [SerializeField]
        private Canvas _panelCanvas;
        [SerializeField]
        private PanelUI _panelUI;
        [SerializeField]
        private Image _progressBar;
        [SerializeField]
        private TMP_Text _timeLabel;

        private Coroutine _countdownCoroutine;
        private readonly List<ExtendedInteractable> _connectionsLeft = new();
        /// <summary>
        /// Keeps the exact delegate added for each cable so OnDisable can remove it; a fresh lambda
        /// would not match the registered one.
        /// </summary>
        private readonly Dictionary<ToggleInteractable, UnityAction> _cableListeners = new();

        private void OnEnable()
        {
            _panelCanvas.enabled = false;

            // While the game is loading, the doors and cables are not reset here, so LoadState can
            // apply their saved states.
            if (!GameplayManager.IsLoading)
            {
                Doors.InteractionEnabled = false;
            }

            foreach (var cable in _cables)
            {
                if(!GameplayManager.IsLoading)
                {
                    cable.SetState(false);
                    cable.InteractionEnabled = false;
                }

                // One listener per cable is added on enable and removed on disable.
                if (!_cableListeners.TryGetValue(cable, out var listener))
                {
                    listener = () => OnCableConnected(cable);
                    _cableListeners[cable] = listener;
                }
                cable.OnEnabled.AddListener(listener);
            }

            // Switching the handle off is what starts the puzzle.
            _handle.OnDisabled.AddListener(OnPowerDisabled);
        }

        private void OnDisable()
        {
            foreach (var cable in _cables)
            {
                if (_cableListeners.TryGetValue(cable, out var listener))
                {
                    cable.OnEnabled.RemoveListener(listener);
                }
            }

            _handle.OnDisabled.RemoveListener(OnPowerDisabled);
        }

        public void ActivateBox()
        {
            Doors.InteractionEnabled = true;
        }

        private void OnPowerDisabled()
        {
            foreach (var cable in _cables)
            {
                cable.InteractionEnabled = true;
            }

            _handle.InteractionEnabled = false;

            _countdownCoroutine = StartCoroutine(PowerDisabledCountdownEnumerator());

            // Queue of cables still to connect, in the order of _cables; its head is the only
            // cable accepted next.
            _connectionsLeft.Clear();
            _connectionsLeft.AddRange(_cables);

            _panelCanvas.enabled = true;
            _panelUI.Show(true);

            _progressBar.fillAmount = 0f;
            // The label starts at the full duration while the bar starts empty; the first
            // countdown frame fills the bar almost completely.
            _timeLabel.text = StringFormater.FormatToMinutes(_powerDisabledDuration);
        }

        private IEnumerator PowerDisabledCountdownEnumerator()
        {
            var duration = _powerDisabledDuration;

            while (duration > 0f)
            {
                duration -= Time.deltaTime;
                // The bar shrinks from full to empty: with 5 s in total and 3 s left, it reads
                // 0.6.
                _progressBar.fillAmount = Mathf.Clamp01(duration / _powerDisabledDuration);
                // The label receives the remaining time plus half a second, floored at zero, so
                // with 2.2 s left it is given 2.7.
                _timeLabel.text = StringFormater.FormatToMinutes(Mathf.Max(0f, duration + 0.5f));
                yield return null;
            }

            // Running out of time counts as a failure.
            ResetFuseBox();
        }

        private void OnCableConnected(ExtendedInteractable cable)
        {
            // Order check: connecting any cable other than the head of the queue fails the whole
            // attempt.
            if (_connectionsLeft[0] != cable)
            {
                ResetFuseBox();
                return;
            }

            _connectionsLeft.Remove(cable);
            cable.InteractionEnabled = false;

            if (_connectionsLeft.Count == 0)
            {
                OnElectricityRestored();
            }
        }

        private void OnElectricityRestored()
        {
            // The countdown is stopped first so it cannot later reach ResetFuseBox and raise
            // OnFailed after success.
            this.TryStopCoroutine(ref _countdownCoroutine);

            _doors.SetState(false);
            _doors.InteractionEnabled = false;
            _handle.SetState(false);
            _handle.InteractionEnabled = false;

            foreach (var cable in _cables)
            {
                cable.InteractionEnabled = false;
            }

            OnCompleted?.Invoke();

            _panelUI.Show(false);
            _panelCanvas.enabled = false;
            IsCompleted = true;
        }

        /// <summary>
        /// Returns the box to its powered, uncompleted state, with cables disconnected and the
        /// handle pullable again; the doors are left as they are. It can also be run from the
        /// component's context menu.
        /// </summary>
        [ContextMenu("Reset Box")]
        private void ResetFuseBox()
        {
            foreach (var cable in _cables)
            {
                cable.SetState(false);
                cable.InteractionEnabled = false;
            }

            _handle.SetState(true);
            _handle.InteractionEnabled = true;

            this.TryStopCoroutine(ref _countdownCoroutine);
            _panelUI.Show(false);
            _panelCanvas.enabled = false;

            OnFailed?.Invoke();
        }

        public void LoadState(bool isCompleted, bool doorsInteractable, bool doorsOpen)
        {
            // A completed box gets the same locked layout that OnElectricityRestored produces,
            // without raising OnCompleted.
            if (isCompleted)
            {
                IsCompleted = true;
                _doors.SetState(false);
                _doors.InteractionEnabled = false;
                _handle.SetState(false);
                _handle.InteractionEnabled = false;

                foreach (var cable in _cables)
                {
                    cable.InteractionEnabled = false;
                }

                _panelUI.Show(false);
                _panelCanvas.enabled = false;
            }
            else
            {
                // An unfinished box restores the doors from the saved values and resets the handle
                // and cables, so an attempt in progress is not resumed.
                _doors.InteractionEnabled = doorsInteractable;
                _doors.SetState(doorsOpen);
                _handle.SetState(true);
                _handle.InteractionEnabled = true;

                foreach (var cable in _cables)
                {
                    cable.SetState(false);
                    cable.InteractionEnabled = false;
                }
            }
        }
    }
}
