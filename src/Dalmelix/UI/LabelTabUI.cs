/*
 * Drives a tab from a Unity Toggle. When the toggle's value changes, it swaps the active and
 * inactive visuals, shows or hides the target panel and plays a click sound. The listener is
 * attached only while the component is enabled, and IsOn writes through to the toggle, so code
 * that changes the value also runs that handler.
 */
using MELRALIX.Audio;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    [RequireComponent(typeof(Toggle))]
    public class LabelTabUI : MonoBehaviour
    {
        [SerializeField]
        private Toggle _toggle;

        [SerializeField]
        private RectTransform _activePanel;

        [SerializeField]
        private RectTransform _inactivePanel;

        [SerializeField]
        private PanelUI _targetPanel;

        [SerializeField]
        private AudioReference _clickAudio;

        public bool IsOn
        {
            get => _toggle.isOn;
            set
            {
                if (_toggle.isOn == value)
                    return;

                _toggle.isOn = value;
            }
        }

        public void Refresh()
        {
            // Only a tab that is on refreshes its panel, and a tab with no target panel does
            // nothing.
            if (!IsOn || _targetPanel == null)
                return;

            _targetPanel.Refresh();
        }

        protected void OnEnable() =>
            _toggle.onValueChanged.AddListener(OnValueChanged);

        protected void OnDisable() =>
            _toggle.onValueChanged.RemoveListener(OnValueChanged);

        private void OnValueChanged(bool value)
        {
            _inactivePanel.gameObject.SetActive(!value);
            _activePanel.gameObject.SetActive(value);
            _targetPanel?.Show(value);
            _clickAudio.Play();
        }

        /// <summary>
        /// Editor Reset: fills in the Toggle on this object and turns off its transition.
        /// </summary>
        private void Reset()
        {
            _toggle = GetComponent<Toggle>();
            _toggle.toggleTransition = Toggle.ToggleTransition.None;
        }
    }
}
