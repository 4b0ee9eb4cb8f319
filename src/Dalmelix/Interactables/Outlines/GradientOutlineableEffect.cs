/*
 * Colours an outline by progress. SetProgress clamps the value to 0..1 and samples the gradient at
 * that point, and validation resets the outline to the gradient's end colour.
 */
using EPOOutline;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Interactables.Outlines
{
    public class GradientOutlineableEffect : OutlineableEffect, IProgressEffect
    {
        #region Properties
        [field: SerializeField]
        public Gradient Gradient { get; private set; }
        #endregion

        #region Methods
        public void SetProgress(float normalizedValue)
        {
            // For example, a value of 1.4 is clamped to 1 and gives the end colour.
            m_Outlinable.OutlineParameters.Color = Gradient.Evaluate(Mathf.Clamp01(normalizedValue));
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            if (m_Outlinable != null && m_Outlinable.OutlineParameters != null)
                m_Outlinable.OutlineParameters.Color = Gradient.Evaluate(1f);
        }
        #endregion
    }
}
