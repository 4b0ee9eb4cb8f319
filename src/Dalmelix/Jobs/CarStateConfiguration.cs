/*
 * Randomizes the condition of a car at spawn time. For each occupied structure slot it picks a
 * quality range and a rust chance by weight, unless a per-part overrider replaces them. It then
 * sets the part's quality and rolls rust on each of its holders. For each fluid container it sets
 * the fill level from a weighted percentage range, or from a per-fluid overrider that either sets
 * an amount or replaces the content. Each weighted pick uses a WeightedCollectionRandomizer
 * created inside a using block, so it is disposed right after one draw.
 */
using Dalmelix.Interactables;
using Dalmelix.Fluids;
using UnityEngine;
using MELRALIX.Utility;
using Dalmelix.Vehicles;
using System.Collections.Generic;
using System;
using Unity.VisualScripting;

namespace Dalmelix.Jobs
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Car State Configuration")]
    public class CarStateConfiguration : ScriptableObject
    {
        [SerializeField] private CarPartsState _partsState;
        [SerializeField] private CarFluidsState _fluidsState;

        public void Apply(Car car)
        {
            // Without an ICarStructureModule the car is left untouched: neither parts nor fluids
            // change.
            if (!car.TryGetModule<ICarStructureModule>(out var structureModule))
                return;

            foreach(var slot in structureModule.Slots)
            {
                // Empty slots are skipped, so CarPart is only read from occupied slots.
                if (slot.IsOccupied)
                    _partsState.Apply(slot.CarPart);
            }

            foreach (var carFluidContainer in structureModule.FluidContainers)
                _fluidsState.Apply(carFluidContainer);
        }

        [System.Serializable]
        internal class CarPartsState
        {
            

            /// <summary>
            /// Each entry is a quality range chosen with probability proportional to its weight;
            /// the chosen range is then sampled by RandomInRange.
            /// </summary>
            public List<WeightVector2Int> WeightQuality = new List<WeightVector2Int>();
            public List<WeightFloat> WeightRust = new List<WeightFloat>();

            public List<CarPartStateOverrider> Overriders = new List<CarPartStateOverrider>();

            public void Apply(CarPartBehaviour part)
            {
                using (WeightedCollectionRandomizer<WeightVector2Int> randomizerQuality = new WeightedCollectionRandomizer<WeightVector2Int>(WeightQuality))
                {
                    // A range is always drawn first; a matching overrider then replaces it.
                    Vector2Int quality = randomizerQuality.Next().Item;
                    // Overriders are matched by the part's CarPart asset, and Find returns the
                    // first match, so only the first of several overriders for the same part takes
                    // effect.
                    CarPartStateOverrider overrider = Overriders.Find(x => x.Part == part.Part);
                    if(overrider != null)
                    {
                        quality = overrider.Quality;
                    }
                    // For example, an overrider with Quality (20, 60) makes the part's quality a
                    // value sampled from 20..60, whatever the weighted list holds.
                    part.Quality = quality.RandomInRange();
                }

                using (WeightedCollectionRandomizer<WeightFloat> randomizerRust = new WeightedCollectionRandomizer<WeightFloat>(WeightRust))
                {
                    float rustChance = randomizerRust.Next().Item;
                    CarPartStateOverrider overrider = Overriders.Find(x => x.Part == part.Part);
                    if (overrider != null)
                    {
                        rustChance = overrider.RustChance;
                    }

                    // Every holder rolls on its own: with rustChance 0.5 and four rustable
                    // holders, about two end up rusted on average. Holders that are not IRustable
                    // are skipped, and rust is only ever set, never cleared.
                    foreach (var holder in part.HoldersModule.Holders)
                    {
                        float value = UnityEngine.Random.value;
                        if (value <= rustChance)
                        {
                            if(holder is IRustable rustable)
                                rustable.IsRusted = true;
                        }
                    }
                }
            }

            [System.Serializable]
            internal class CarPartStateOverrider
            {
                [ScriptableSelector]
                public CarPart Part;
                public Vector2Int Quality = new Vector2Int(0, 100);
                [Range(0, 1f)]
                public float RustChance = 0.5f;
            }
        }

        [System.Serializable]
        internal class CarFluidsState
        {
            /// <summary>
            /// Percentage-of-capacity ranges, picked by weight for containers that have no
            /// overrider.
            /// </summary>
            public List<WeightVector2Int> RandomizedAmounts = new List<WeightVector2Int>();

            public List<CarFluidsStateOverrider> Overriders = new List<CarFluidsStateOverrider>();

            public void Apply(CarFluidContainer carFluidContainer)
            {
                // Overriders are matched by the container's identifier; when one matches,
                // RandomizedAmounts is not used at all.
                if(Overriders.Exists(x => x.Fluid == carFluidContainer.Identifier))
                {
                    Overriders.Find(x => x.Fluid == carFluidContainer.Identifier).Apply(carFluidContainer.Container);
                }
                else
                {
                    using (WeightedCollectionRandomizer<WeightVector2Int> randomizerAmount = new WeightedCollectionRandomizer<WeightVector2Int>(RandomizedAmounts))
                    {
                        Vector2Int amount = randomizerAmount.Next().Item;
                        var fluidContainer = carFluidContainer.Container;
                        // Range (40, 80) might sample 60, giving 0.6; with capacity 5 the
                        // container is set to 3. Clamp01 caps out-of-range percentages, so 150
                        // becomes a full container.
                        float amountPercentage = Mathf.Clamp01(amount.RandomInRange() / 100f);
                        float fluidAmount = fluidContainer.Capacity * amountPercentage;

                        fluidContainer.Set(fluidAmount);
                    }
                }
            }

            [System.Serializable]
            internal class CarFluidsStateOverrider
            {
                [ScriptableSelector]
                public CarFluidIdentifier Fluid;

                [UnityEngine.SerializeField]
                public Mode OverrideMode;
                public Vector2Int Amount = new Vector2Int(0, 100);
                public List<FluidContent> Content = new List<FluidContent>();

                public void Apply(IFluidContainer fluidContainer)
                {
                    // Amount mode sets the fill level like the non-overridden path; Content mode
                    // replaces what is inside with the listed fluids.
                    switch (OverrideMode)
                    {
                        case Mode.Amount:
                            var amountPercentage = Mathf.Clamp01(Amount.RandomInRange() / 100f);
                            var fluidAmount = fluidContainer.Capacity * amountPercentage;
                            fluidContainer.Set(fluidAmount);
                            break;
                        case Mode.Content:

                            // Flushing first makes the listed fluids replace the old content
                            // instead of adding to it.
                            fluidContainer.Flush();
                            foreach(var fluid in Content)
                            {
                                // Each entry is a percentage of the full capacity on its own, so
                                // two entries at 60% ask for 120% in total; how Add handles that
                                // is up to the container.
                                var contentAmountPercentage = Mathf.Clamp01(fluid.Amount.RandomInRange() / 100f);
                                var contentFluidAmount = fluidContainer.Capacity * contentAmountPercentage;
                                fluidContainer.Add(new Fluid(fluid.Fluid, contentFluidAmount));
                            }

                            break;
                    }
                }

                [System.Serializable]
                internal class FluidContent
                {
                    [ScriptableSelector]
                    public FluidData Fluid;
                    public Vector2Int Amount;
                }

                internal enum Mode : int
                {
                    Amount,
                    Content
                }
            }
        }
    }

    /// <summary>
    /// Weighted percentage range; it defaults to weight 1 and the full 0..100 range.
    /// </summary>
    [System.Serializable]
    internal class WeightVector2Int : IWeight
    {
        [SerializeField] private int _weight = 1;
        [SerializeField] private Vector2Int _item = new Vector2Int(0, 100);

        public Vector2Int Item => _item;
        public int Weight => _weight;
    }

    /// <summary>
    /// Weighted chance in 0..1; it defaults to weight 1 and 0.5.
    /// </summary>
    [System.Serializable]
    internal class WeightFloat : IWeight
    {
        [SerializeField] private int _weight = 1;
        [SerializeField, Range(0, 1f)] private float _item = 0.5f;

        public float Item => _item;
        public int Weight => _weight;
    }
}
