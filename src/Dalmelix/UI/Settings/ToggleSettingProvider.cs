/*
 * Base for on/off settings driven by a Unity Toggle. Setup caches the stored value as
 * OriginalValue and shows it without firing onValueChanged. Save writes the toggle's current state
 * through SetValue, and Revert writes the cached original back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Settings
{
    public abstract class ToggleSettingProvider : SettingProvider
    {
        [SerializeField] private Toggle m_Toggle;
        protected abstract bool GetValue();
        protected abstract void SetValue(bool value);
        protected bool Value => m_Toggle.isOn;
        protected bool OriginalValue { get; private set; }    
        protected override void OnEnable()
        {
            base.OnEnable();
            m_Toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_Toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        }    

        public override void Setup()
        {
            OriginalValue = GetValue();
            m_Toggle.SetIsOnWithoutNotify(OriginalValue);
        }

        public override void Revert()
        {
            SetValue(OriginalValue);
        }

        public override void Save()
        {
            SetValue(Value);
        }

        private void OnToggleValueChanged(bool value) {

        }

        public override void NextValue()
        {
            m_Toggle.isOn = !m_Toggle.isOn;
        }

        public override void PreviousValue()
        {
            // With only two states, stepping back flips the toggle just as NextValue does.
            m_Toggle.isOn = !m_Toggle.isOn;
        }

        protected override void UpdateView() {

        }
    }
}
