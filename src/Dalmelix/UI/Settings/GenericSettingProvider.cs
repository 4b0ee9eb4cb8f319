/*
 * Base for settings picked from a list with next and previous buttons. Setup takes the list from
 * GetValues and the current value from GetValue, keeps it as OriginalValue and finds its index.
 * NextValue and PreviousValue move the index, set Value, call OnValueChanged so subclasses can
 * apply it, then refresh the label. With m_Loop the index wraps; without it, the index stops at
 * the ends and UpdateView disables the button facing the end.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Settings
{
    public abstract class GenericSettingProvider<T> : SettingProvider
    {
        [SerializeField] private TMP_Text m_Label;
        [SerializeField] private Button m_Next;
        [SerializeField] private Button m_Previous;
        [SerializeField] private bool m_Loop = true;

        public T OriginalValue { get; private set; }
        public T Value { get; private set; }

        private int m_Index = 0;
        private List<T> m_Values;

        protected abstract T GetValue();
        protected abstract List<T> GetValues();
        protected abstract string GetDisplayValue(T value);

        public override void NextValue()
        {
            if (!m_Loop)
            {
                int index = m_Index + 1;

                if (index >= m_Values.Count)
                    return;

                m_Index = index;
                Value = m_Values[m_Index];
                OnValueChanged();
                UpdateView();

                return;
            }

            // With 4 values, index 3 wraps to 0. An index of -1 from an unmatched Setup selects
            // the first value here.
            m_Index = (m_Index + 1) % m_Values.Count;
            Value = m_Values[m_Index];

            OnValueChanged();
            UpdateView();
        }

        public override void PreviousValue()
        {
            if (!m_Loop)
            {
                int index = m_Index - 1;

                if (index < 0)
                    return;

                m_Index = index;
                Value = m_Values[m_Index];
                OnValueChanged();
                UpdateView();

                return;
            }

            // Wraps below the start to the last entry; an index of -1 also lands on the last
            // entry.
            m_Index = m_Index <= 0 ? m_Values.Count - 1 : m_Index - 1;
            Value = m_Values[m_Index];

            OnValueChanged();
            UpdateView();
        }

        public override void Setup()
        {
            m_Values = GetValues();

            Value = OriginalValue = GetValue();
            // IndexOf uses the type's Equals, so the stored value must compare equal to a list
            // entry, or the index is -1.
            m_Index = m_Values.IndexOf(Value);

            UpdateView();
        }

        protected override void UpdateView()
        {
            // A row that was never set up (panel not opened yet) has nothing to show.
            if (m_Values == null)
                return;

            if(m_Label)
                m_Label.text = GetDisplayValue(Value);

            if (!m_Loop)
            {
                m_Previous.interactable = m_Index > 0;
                m_Next.interactable = m_Index < m_Values.Count - 1;
            }
        }

        protected virtual void OnValueChanged() { }
    }
}
