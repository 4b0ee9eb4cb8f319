/*
 * Defines, as a ScriptableObject asset, how a station's ingredients become an output fluid.
 * ItemToFluidBinder converts item definitions to fluids. The serialized ingredient filters each
 * score the amount of one item or fluid read from a FluidRecipeTracker, which GetTracker creates
 * with this recipe and the station's containers. CalculateQuality averages those scores, and
 * GetFluid turns a quality and an amount into the perfect fluid, the bad fluid, or a good/bad
 * blend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Fluids;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Interactables
{
    [CreateAssetMenu(menuName = "Gameplay/Interactables/Create Fluid Recipe")]
    public class FluidRecipe : ScriptableObject
    {
        [SerializeField] private FluidData _perfectFluid = null;
        [SerializeField] private FluidData _goodFluid = null;
        [SerializeField] private FluidData _badFluid = null;
        [SerializeField] private float _preparingDuration = 1f;
        
        
        /// <summary>
        /// Maps item definitions to fluids, with one default fluid and amount for items that have
        /// no bind.
        /// </summary>
        [SerializeField] private ItemToFluidBinder _itemsBinder = new();
        /// <summary>
        /// A polymorphic list of ingredient scorers; SerializeReference lets it hold both
        /// ItemIngredient and FluidIngredient entries.
        /// </summary>
        [SerializeReference] private List<IFluidIngredient> _ingredientsFilters = new();

        [Range(0f, 2f)] [SerializeField] private float _outputFluidMultiplier = 1f;
        /// <summary>
        /// Qualities above this give the perfect fluid; the test is strict, so at 0.98 a quality of
        /// exactly 0.98 still blends.
        /// </summary>
        [Range(0f, 1f)] [SerializeField] private float _perfectFluidThreshold = 0.98f;

        public float PreparingDuration => _preparingDuration;

        [Serializable]
        private class ItemToFluidBinder
        {
            [Serializable]
            private class ItemBind
            {
                [ScriptableSelector, SerializeField] private ItemDefinition _identifier = null; 
                [ScriptableSelector, SerializeField] private FluidData _fluid = null;
                [SerializeField] private float _fluidAmount = 1f;
                
                public ItemDefinition Identifier => _identifier;
                public FluidData FluidData => _fluid;
                public Fluid GetFluid()
                {
                    return new Fluid(_fluid, _fluidAmount);
                }
            }
            
            [SerializeField] private FluidData _fluid;
            [SerializeField] private float _amount;
            [SerializeField] private List<ItemBind> _binds = new();

            /// <summary>
            /// Checks explicit binds only, so an item without a bind reports false even though
            /// Convert would return the default fluid.
            /// </summary>
            public bool ConverterExists(ItemDefinition identifier)
            {
                foreach (var bind in _binds)
                {
                    if (bind.Identifier == identifier)
                        return true;
                }

                return false;
            }

            public bool ConverterExists(FluidData fluid)
            {
                foreach (var bind in _binds)
                {
                    if (bind.FluidData == fluid)
                        return true;
                }

                return false;
            }

            public Fluid Convert(ItemDefinition identifier)
            {
                var bind = _binds.Find(x => x.Identifier == identifier);
                if (bind != null)
                {
                    return bind.GetFluid();
                }
                
                // With no matching bind, the binder's default fluid and amount are returned.
                return new Fluid(_fluid, _amount);
            }

            public ItemDefinition GetDefinition(int id)
            {
                // Matches binds by the Id of their definition and returns null when none matches.
                var data = _binds.Find(x => x.Identifier.Id == id);
                return data?.Identifier;
            }
        }
        
        [Serializable]
        private class ItemIngredient : IFluidIngredient
        {
            [ScriptableSelector, SerializeField] private ItemDefinition _identifier = null;
            [SerializeField] private ValueRange _range = new ValueRange(0, 100);
            public bool IsValidIdentifier(ScriptableObject identifier)
            {
                return identifier is ItemDefinition data && _identifier == data;
            }

            public float CalculateQuality(FluidRecipeTracker tracker)
            {
                // Scores the amount of this item recorded by the tracker against the range.
                var amount = tracker.GetAmount(_identifier);
                var quality = _range.EvaluateQuality(amount);
                
                return quality;
            }
        }

        [Serializable]
        private class FluidIngredient : IFluidIngredient
        {
            [ScriptableSelector, SerializeField] private FluidData _fluid = null;
            [SerializeField] private ValueRange m_AmountFilter = new ValueRange(0, 100000);
            public bool IsValidIdentifier(ScriptableObject identifier)
            {
                return identifier is FluidData data && data == _fluid;
            }

            public float CalculateQuality(FluidRecipeTracker tracker)
            {
                // The amount of this fluid in the tracker's current mix, or 0 when that fluid is
                // absent.
                var amount = tracker.GetFluid().TryGetBuilder(_fluid, out var builder)
                    ? builder.Amount
                    : 0f;

                var quality = m_AmountFilter.EvaluateQuality(amount);
                return quality;
            }
        }

        private interface IFluidIngredient
        {
            bool IsValidIdentifier(ScriptableObject identifier);
            float CalculateQuality(FluidRecipeTracker tracker);
        }

        public bool HasValidConverter(ItemDefinition identifier)
        {
            return _itemsBinder.ConverterExists(identifier);
        }

        public bool HasValidConverter(FluidData fluid)
        {
            return _itemsBinder.ConverterExists(fluid);
        }

        public bool HasValidIngredient(FluidData fluid) =>
            _ingredientsFilters.Exists(x => x.IsValidIdentifier(fluid));

        public Fluid ConvertToFluid(ItemDefinition identifier)
        {
            return _itemsBinder.Convert(identifier);
        }

        public FluidRecipeTracker GetTracker(IFluidContainer inputContainer, IFluidContainer outputContainer)
        {
            return new FluidRecipeTracker(this, inputContainer, outputContainer);
        }

        public float CalculateQuality(FluidRecipeTracker tracker)
        {
            var qualities = _ingredientsFilters.Select(x => x.CalculateQuality(tracker)).ToList();
            // A single negative score makes the whole result -1; otherwise the mean is returned,
            // so scores of 1, 0.5 and 0.9 give 0.8.
            var invalidEntry = qualities.Exists(x => x < 0);
            if (invalidEntry)
                return -1;
            
            var quality = qualities.Average();
            return quality;
        }
        
        public Fluid GetFluid(float quality, float amount)
        {
            // Because of clamping, a -1 quality passed in yields the bad fluid.
            quality = Mathf.Clamp01(quality);
            // The amount is scaled and floored at 1: 0.5 with multiplier 1 gives 1, and 20 with
            // 1.5 gives 30.
            amount = Mathf.Max(1, amount * _outputFluidMultiplier);
            
            if (quality > _perfectFluidThreshold)
            {
                return new Fluid(_perfectFluid, amount);
            }
            
            if (Mathf.Approximately(quality, 0f))
            {
                return new Fluid(_badFluid, amount);
            }

            // Mixes good fluid of amount quality with bad fluid of amount 1 - quality, then sets
            // the result to the output amount; a quality of 0.75 mixes 0.75 good with 0.25 bad.
            var mix = new Fluid(_goodFluid, quality);
            var add = new Fluid(_badFluid, 1f - quality);
            mix.Mix(add);
            mix.Set(amount);

            return mix;
        }
        
        public ItemDefinition GetBindDefinition(int id)
        {
            // Returns null when no bind has that id.
            return _itemsBinder.GetDefinition(id);
        }
    }
}
