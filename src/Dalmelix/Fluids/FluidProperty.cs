/*
 * Holds six float characteristics of a fluid that can be set in the inspector but are read-only to
 * other code, except through Lerp. The copy constructor lets holders such as FluidData give out
 * independent instances, and Lerp then blends one instance toward another in place, all six fields
 * at once.
 */
using System;
using UnityEngine;

namespace Dalmelix.Fluids
{
    [Serializable]
    public class FluidProperty
    {
        [field: SerializeField] public float Wateriness { get; private set; }
        [field: SerializeField] public float Oiliness { get; private set; }
        [field: SerializeField] public float Gasoline { get; private set; }
        [field: SerializeField] public float Impurity { get; private set; }
        [field: SerializeField] public float Alcohol { get; private set; }
        [field: SerializeField] public float Quality { get; private set; }


        /// <summary>
        /// Builds a new all-zero instance on every access, so mutating one result never affects
        /// another.
        /// </summary>
        public static FluidProperty Default => new FluidProperty(0f, 0f, 0f, 0f, 0f, 0f);

        public FluidProperty() { }

        /// <summary>
        /// Copies field by field into a separate object, so a Lerp on the copy leaves the original
        /// unchanged; a null argument throws.
        /// </summary>
        public FluidProperty(FluidProperty original)
        {
            Wateriness = original.Wateriness;
            Oiliness = original.Oiliness;
            Gasoline = original.Gasoline;
            Impurity = original.Impurity;
            Alcohol = original.Alcohol;
            Quality = original.Quality;
        }

        public FluidProperty(float wateriness, float oiliness, float gasoline, float impurity, float alcohol, float quality)
        {
            Wateriness = wateriness;
            Oiliness = oiliness;
            Gasoline = gasoline;
            Impurity = impurity;
            Alcohol = alcohol;
            Quality = quality;
        }

        /// <summary>
        /// The amount is clamped first, so each field moves at most all the way to the other's
        /// value: Wateriness 10 toward 30 with amount 0.25 becomes 15, and with amount 2 it becomes
        /// 30.
        /// </summary>
        public void Lerp(FluidProperty other, float amount)
        {
            amount = Mathf.Clamp01(amount);
            Wateriness = Mathf.Lerp(Wateriness, other.Wateriness, amount);
            Oiliness = Mathf.Lerp(Oiliness, other.Oiliness, amount);
            Gasoline = Mathf.Lerp(Gasoline, other.Gasoline, amount);
            Impurity = Mathf.Lerp(Impurity, other.Impurity, amount);
            Alcohol = Mathf.Lerp(Alcohol, other.Alcohol, amount);
            Quality = Mathf.Lerp(Quality, other.Quality, amount);
        }
    }
}
