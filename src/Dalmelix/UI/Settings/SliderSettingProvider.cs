/*
 * Base for settings stepped by next and previous buttons over a float range. The value is drawn as
 * a bar whose x scale is the value's position in the range. Subclasses supply the range and the
 * stored value, and OnValueChanged after each step lets them apply it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Settings
{
    public abstract class SliderSettingProvider : SettingProvider
    {
        [SerializeField] private RectTransform m_ScaleSlider;
        [SerializeField] private float m_Step = 0.05f;
        [SerializeField] private Button m_Next;
        [SerializeField] private Button m_Previous;

        private float m_Value;
        private float m_OriginalValue;

        public float Value => m_Value;
        public float OriginalValue => m_OriginalValue;

        protected abstract Vector2 ValueRange { get; }
        protected abstract float ValueSource { get; }

        protected virtual void OnValueChanged() {}

        /// <summary>
        /// Listeners are added here and removed in OnDisable, so re-enabling never adds a second
        /// listener.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_Next.onClick.AddListener(NextValue);
            m_Previous.onClick.AddListener(PreviousValue);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_Next.onClick.RemoveListener(NextValue);
            m_Previous.onClick.RemoveListener(PreviousValue);
        }

        public override void Setup()
        {
            m_OriginalValue = ValueSource;
            m_Value = ValueSource;
            UpdateView();
        }

        public override void NextValue()
        {
            // With range 0–1, step 0.05 and value 0.97, the clamp gives 1.
            m_Value = Mathf.Clamp(m_Value + m_Step, ValueRange.x, ValueRange.y);
            UpdateView();
            OnValueChanged();
        }
        
        public override void PreviousValue()
        {
            m_Value = Mathf.Clamp(m_Value - m_Step, ValueRange.x, ValueRange.y);
            UpdateView();
            OnValueChanged();
        }

        public override void Revert()
        {
            // Only the value and view are reset; subclasses write the original back themselves
            // after calling this.
            m_Value = m_OriginalValue;
            UpdateView();
        }

        protected override void UpdateView()
        {
            float displayValue = Mathf.InverseLerp(ValueRange.x, ValueRange.y, m_Value);

            m_ScaleSlider.localScale = m_ScaleSlider.localScale.SetX(displayValue);
            // At each end the button pointing further out is disabled. Approximately tolerates the
            // float error that builds up over repeated steps.
            m_Next.interactable = !Mathf.Approximately(1, displayValue);
            m_Previous.interactable = !Mathf.Approximately(0, displayValue);
        }
    }
}
