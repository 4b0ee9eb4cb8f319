/*
 * Scores a fluid against four configured ranges: Wateriness, Oiliness, Gasoline and Impurity.
 * Alcohol and Quality are not checked. Each range returns 1 for perfect, a fraction for partly
 * acceptable, or -1 when the value is out of bounds.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Fluids
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Fluid Properties Filter")]
    public class FluidPropertyFilter : ScriptableObject
    {
        [SerializeField] private ValueRange m_Wateriness = new ValueRange(0f, 100f);
        [SerializeField] private ValueRange m_Oiliness = new ValueRange(0f, 100f);
        [SerializeField] private ValueRange m_Gasoline = new ValueRange(0f, 100f);
        [SerializeField] private ValueRange m_Impurity = new ValueRange(0f, 100f);

        public float EvaluateQuality(Fluid fluid) => EvaluateQuality(fluid.Property);

        public float EvaluateQuality(FluidProperty properties)
        {
            // The four scores are combined through this counter, and its Mean is returned.
            var quality = new MeanCounter<float>();

            var waterinessValue = m_Wateriness.EvaluateQuality(properties.Wateriness);
            var oilinessValue = m_Oiliness.EvaluateQuality(properties.Oiliness);
            var gasolineValue = m_Gasoline.EvaluateQuality(properties.Gasoline);
            var impurityValue = m_Impurity.EvaluateQuality(properties.Impurity);


            // A single failing property fails the whole fluid, so a -1 is never averaged into a
            // merely low score.
            if (waterinessValue < 0f || oilinessValue < 0f || gasolineValue < 0f || impurityValue < 0f)
            {
                return -1f;
            }

            quality.Add(waterinessValue, oilinessValue, gasolineValue, impurityValue);

            return quality.Mean;
        }
    }
}
