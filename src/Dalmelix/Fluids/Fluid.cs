/*
 * Models a quantity of mixed fluid as a list of per-ingredient builders, plus a cached blended
 * color, property and total amount. Mix folds another fluid's ingredients in and blends color and
 * property weighted by amount. Get splits off a share taken from each ingredient in proportion.
 * Set and Multiply rescale the ingredients, and each of these methods recomputes Amount from the
 * builder list afterwards. The builders-only constructor rebuilds color, property and amount by
 * blending each ingredient in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Fluids
{
    [Serializable]
    public class Fluid
    {
        /// <summary>
        /// Returns a new empty black fluid on every access, so callers never share one default
        /// instance.
        /// </summary>
        public static Fluid Default => new Fluid();

        public FluidProperty Property;
        public Color Color;
        public float Amount;

        public List<FluidBuilder> Builders = new List<FluidBuilder>();

        private Fluid()
        {
            Property = FluidProperty.Default;
            Amount = 0;
            Color = Color.black;
        }

        public Fluid(FluidData fluidData, float amount)
        {
            Property = fluidData.Properties;
            Color = fluidData.Color;
            Amount = amount;

            // Goes through AddBuilder, which stores a fresh builder rather than the one created
            // here.
            AddBuilder(new FluidBuilder(fluidData, Amount));
        }

        public Fluid(IEnumerable<FluidBuilder> builders)
        {
            Builders = new List<FluidBuilder>(builders);

            BuildFluidFromBuilders();
        }

        public void Mix(Fluid other)
        {
            if (Mathf.Approximately(0, other.Amount))
            {
                return;
            }

            // The weight is the other fluid's share of the total. With 3 here and 1 incoming,
            // InverseLerp gives 0.75 and lerpTime is 0.25, so the color moves a quarter of the way
            // toward the other fluid. From an empty fluid the weight is 1 and the other fluid's
            // color is taken whole.
            float lerpTime = 1 - Mathf.InverseLerp(0, Amount + other.Amount, Amount);

            Property.Lerp(other.Property, lerpTime);
            Color = Color.Lerp(this.Color, other.Color, lerpTime);

            // Merges by FluidData and leaves the other fluid's builders and amounts untouched, so
            // Mix copies rather than moves.
            foreach (var builder in other.Builders)
            {
                AddBuilder(builder);
            }
            UpdateAmount();
        }

        public void Set(float amount)
        {
            float prevAmount = Amount;
            // Scales every ingredient evenly; an empty fluid has nothing to scale.
            if (Mathf.Approximately(prevAmount, 0f))
            {
                return;
            }

            // Example: 3 units set to 6 gives a factor of 2, which doubles each builder; color and
            // property stay as they are.
            float scaleFactor = amount / prevAmount;

            foreach (var builder in Builders)
            {
                builder.Amount *= scaleFactor;
            }

            UpdateAmount();
        }

        private void UpdateAmount()
        {
            // Amount is always derived from the builder amounts; the cached color and property are
            // not recomputed here.
            Amount = Builders.Sum(x => x.Amount);
        }

        private void BuildFluidFromBuilders()
        {
            float amount = 0;
            Color color = Color.black;
            FluidProperty property = FluidProperty.Default;

            foreach (var builder in Builders)
            {
                // Uses the same weighting as Mix, applied cumulatively. The first builder gets
                // lerpTime 1 and sets the color outright, then each later builder pulls it by its
                // share of the running total.
                float lerpTime = 1 - Mathf.InverseLerp(0, amount + builder.Amount, amount);

                property.Lerp(builder.FluidData.Properties, lerpTime);
                color = Color.Lerp(color, builder.FluidData.Color, lerpTime);

                amount += builder.Amount;
            }

            Color = color;
            Amount = amount;
            Property = property;
        }

        public Fluid Get(float amount)
        {
            // Taking all or more empties this fluid. A default fluid mixed with it copies the
            // ingredients, color and property, then Reset clears this one.
            if (amount >= Amount)
            {
                Fluid newFluid = new Fluid();
                newFluid.Mix(this);
                Reset();

                return newFluid;
            }

            Fluid removedFluid = new Fluid();

            // The split-off portion keeps the same color and a copy of the property, because a
            // proportional split does not change the blend.
            removedFluid.Property = new FluidProperty(Property);
            removedFluid.Color = Color;

            float fluidAmount = Amount;

            foreach (var builder in Builders)
            {
                // Each ingredient loses the same fraction: with builders of 2 and 6 out of 8,
                // taking 4 removes 1 and 3.
                float ratio = Mathf.Clamp01(builder.Amount / fluidAmount);
                float amountToRemove = amount * ratio;
                FluidBuilder fluidBuilder = new FluidBuilder(builder.FluidData, amountToRemove);

                builder.Amount -= amountToRemove;

                removedFluid.Builders.Add(fluidBuilder);
            }

            removedFluid.UpdateAmount();
            UpdateAmount();

            return removedFluid;
        }

        private void Reset()
        {
            Property = FluidProperty.Default;
            Builders.Clear();
            Color = Color.black;
            Amount = 0;
        }

        private void AddBuilder(FluidBuilder other)
        {
            // Ingredients are keyed by FluidData. A new one gets its own zero-amount builder, so
            // the passed builder is never stored.
            FluidBuilder builder = Builders.Find(x => x.FluidData == other.FluidData);

            if (builder == null)
            {
                builder = new FluidBuilder(other.FluidData, 0);
                Builders.Add(builder);
            }

            builder.Amount += other.Amount;
        }

        public bool TryGetBuilder(FluidData fluidData, out FluidBuilder fluidBuilder)
        {
            fluidBuilder = Builders.Find(x => x.FluidData == fluidData);
            return fluidBuilder != null;
        }

        /// <summary>
        /// Unlike Set, this scales by the factor directly and has no empty-fluid guard; color and
        /// property are not touched.
        /// </summary>
        public void Multiply(float amount)
        {
            foreach (var builder in Builders)
            {
                builder.Amount *= amount;
            }

            UpdateAmount();
        }
    }
}
