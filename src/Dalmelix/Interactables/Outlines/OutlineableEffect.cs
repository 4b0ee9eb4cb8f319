/*
 * Shows and hides an outline for hover and quest marking. Awake hides the outline and zeroes its
 * width, and keeps the colour set on the Outlinable as a fallback. Each of the three effect
 * overrides only records a flag and calls UpdateView. UpdateView recomputes the colour from both
 * flags, then either grows the outline with a short tween or cuts it off at once.
 */
using BlackboardSystem;
using DG.Tweening;
using EPOOutline;
using PolymindGames;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Interactables.Outlines
{
    public class OutlineableEffect : IInteractableEffect
    {
        [HeaderAttribute("Data")]
        [SerializeField] private BlackboardValue m_OutlineColor = new (AnyValue.ValueType.Color);
        [SerializeField] private BlackboardValue m_QuestMarkColor = new (AnyValue.ValueType.Color);

        [SerializeField] protected Outlinable m_Outlinable;

        private bool m_OutlineEnabled;
        private bool m_IsQuest;
        /// <summary>
        /// Colour read from the Outlinable in Awake, used whenever m_OutlineColor holds no value.
        /// </summary>
        private Color m_ConfiguredColor;

        protected virtual void Awake()
        {
            if (m_Outlinable == null)
                m_Outlinable = GetComponent<Outlinable>();
            m_Outlinable.enabled = false;
            m_Outlinable.OutlineParameters.DilateShift = 0f;
            m_ConfiguredColor = m_Outlinable.OutlineParameters.Color;
            if(m_OutlineColor.HasValue)
                m_Outlinable.OutlineParameters.Color = m_OutlineColor.GetValue<Color>();
        }

        protected virtual void OnValidate()
        {
            if (!m_Outlinable)
                m_Outlinable = GetComponent<Outlinable>();
        }

        public override void DisableEffect()
        {
            m_OutlineEnabled = false;
            UpdateView();
        }

        public override void EnableEffect()
        {
            m_OutlineEnabled = true;
            UpdateView();
        }

        public override void MarkQuestItem(bool state)
        {
            m_IsQuest = state;
            UpdateView();
        }

        private void UpdateView()
        {
            // The quest colour is used only for a quest item that is not hovered. For example,
            // quest true and enabled false gives the quest colour, while quest true and enabled
            // true gives the outline colour.
            m_Outlinable.OutlineParameters.Color = m_IsQuest && !m_OutlineEnabled ? m_QuestMarkColor.GetValue<Color>() : (m_OutlineColor.HasValue ? m_OutlineColor.GetValue<Color>() : m_ConfiguredColor);

            if (m_IsQuest || m_OutlineEnabled)
            {
                m_Outlinable.enabled = true;
                // Any running width tween is killed before a new one starts, so repeated calls do
                // not stack tweens.
                m_Outlinable.OutlineParameters.DOKill();
                m_Outlinable.OutlineParameters.DODilateShift(1f, 0.2f);
            }
            else
            {
                // Killing the tween first stops a grow still in progress from pushing the width
                // back up after it is set to 0.
                m_Outlinable.OutlineParameters.DOKill();
                m_Outlinable.OutlineParameters.DilateShift = 0f;
                m_Outlinable.enabled = false;
            }
        }
    }
}
