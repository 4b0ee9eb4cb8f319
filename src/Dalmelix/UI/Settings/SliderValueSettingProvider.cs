/*
 * Base for settings driven by a Unity Slider. EvaluateValue maps the slider fraction to a value,
 * and EvaluateProgress maps a value back to position the slider. Next and previous do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Settings
{
    public abstract class SliderValueSettingProvider<TType> : SettingProvider
    {
        [SerializeField] private TMP_Text _label;
        [SerializeField] private Slider _slider;

        protected abstract TType GetValue();
        protected abstract TType EvaluateValue(float t);
        protected abstract float EvaluateProgress(TType value);

        protected TType Value { get; private set; }
        protected TType OriginalValue { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            _slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        public override void Setup()
        {
            Value = OriginalValue = GetValue();

            // Positions the slider without firing onValueChanged, so Setup never triggers
            // OnValueChanged.
            _slider.SetValueWithoutNotify(EvaluateProgress(Value));
            UpdateView();
        }

        public override void PreviousValue() { }
        public override void NextValue() { }

        private void OnSliderValueChanged(float value)
        {
            // Keeps t within 0–1 whatever range the slider has.
            value = Mathf.Clamp01(value);
            Value = EvaluateValue(value);
            OnValueChanged();

            UpdateView();
        }

        protected virtual void OnValueChanged() { }

        protected override void UpdateView()
        {
            if (_label)
                _label.text = GetDisplayValue(Value);
        }

        /// <summary>
        /// Default label text; MouseSensitivitySettingProvider overrides it to show two decimals.
        /// </summary>
        protected virtual string GetDisplayValue(TType value) => value.ToString();
    }
}
