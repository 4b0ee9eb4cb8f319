/*
 * Tracks the ingredients fed into a recipe-driven mixing process and turns them into an output
 * fluid. Each added item is converted to fluid by the recipe and poured into the input container,
 * while a per-definition counter records how many of that item went in; the recipe receives this
 * tracker, and GetAmount exposes those counts. Create turns the input into the recipe's result in
 * the output container. The validity checks inspect the input fluid's builders and the computed
 * quality. SaveState and LoadState persist only the counters, as parallel lists of definition ids
 * and counts.
 */
using Dalmelix.Fluids;
using Dalmelix.Managers;
using Dalmelix.Tools;
using PolymindGames;
using PolymindGames.InventorySystem;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dalmelix.Interactables
{
    public class FluidRecipeTracker
    {
        /// <summary>
        /// How many times each definition has been added since the last Create, Clear or LoadState;
        /// a definition never added reads as 0 in GetAmount.
        /// </summary>
        private readonly Dictionary<ItemDefinition, int> _amounts = new();
        private readonly FluidRecipe _recipe;
        private readonly IFluidContainer _inputContainer;
        private readonly IFluidContainer _outputContainer;

        public FluidRecipeTracker(FluidRecipe recipe, IFluidContainer inputContainer, IFluidContainer outputContainer)
        {
            _recipe = recipe;
            _inputContainer = inputContainer;
            _outputContainer = outputContainer;
        }

        public int GetAmount(ItemDefinition identifier)
        {
            return _amounts.GetValueOrDefault(identifier, 0);
        }

        public float CalculateQuality()
        {
            return _recipe.CalculateQuality(this);
        }

        public Fluid GetFluid()
        {
            return _inputContainer.Fluid;
        }

        public void AddItem(ItemDefinition definition)
        {
            var fluid = _recipe.ConvertToFluid(definition);

            // The first addition of a definition stores 1 and later additions increment it, so
            // adding one item three times gives 3.
            if (!_amounts.TryAdd(definition, 1))
            {
                _amounts[definition]++;
            }

            _inputContainer.Add(fluid);
        }

        public void AddItem(ItemIdentifier identifier)
        {
            // Only the identifier's first definition is used; an identifier with no definitions
            // makes First throw.
            var item = identifier.Definitions.First();
            AddItem(item.Def);
        }

        public void Create()
        {
            // Quality and input amount are read before Flush empties the input container, because
            // the new fluid is sized from the amount held at this moment.
            var fluid = _recipe.GetFluid(CalculateQuality(), _inputContainer.Amount);
            _inputContainer.Flush();
            _outputContainer.Add(fluid);
            _amounts.Clear();
        }

        public void Clear()
        {
            _inputContainer.Flush();
            _outputContainer.Flush();
            _amounts.Clear();
        }

        public bool HasInvalidIngredient()
        {
            if (_inputContainer.IsEmpty)
            {
                return false;
            }

            // Each builder must be recognised by the recipe either as a converter or as an
            // ingredient; the first builder that is neither makes the result true.
            foreach (var builder in _inputContainer.Fluid.Builders)
            {
                if (_recipe.HasValidConverter(builder.FluidData))
                {
                    continue;
                }

                if (_recipe.HasValidIngredient(builder.FluidData))
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        public bool HasInvalidProportions()
        {
            // An empty input is never reported as badly proportioned; a non-empty one is, whenever
            // the recipe scores its quality at zero or below.
            if (_inputContainer.IsEmpty ||
                CalculateQuality() > 0)
            {
                return false;
            }

            return true;
        }

        public FluidRecipeState SaveState()
        {
            // When nothing has been counted the result is null rather than an empty state.
            if (_amounts.Count == 0)
            {
                return null;
            }

            var refs = new List<int>();
            var amounts = new List<int>();

            foreach (var amount in _amounts)
            {
                refs.Add(amount.Key.Id);
                amounts.Add(amount.Value);
            }

            return new FluidRecipeState
            {
                Refs = refs,
                Amounts = amounts
            };
        }

        public void LoadState(FluidRecipeState state)
        {
            if (state == null ||
                state.Refs == null ||
                state.Amounts == null ||
                state.Refs.Count == 0 ||
                state.Amounts.Count == 0)
            {
                return;
            }

            var refs = state.Refs;
            var amounts = state.Amounts;

            _amounts.Clear();

            // Pairs are read only up to the shorter list, so three Refs with two Amounts restore
            // two entries; ids the recipe cannot resolve are skipped, and a repeated id keeps its
            // first count.
            for (var i = 0; i < Mathf.Min(refs.Count, amounts.Count); i++)
            {
                var item = _recipe.GetBindDefinition(refs[i]);

                if (item == null)
                {
                    continue;
                }

                _amounts.TryAdd(item, amounts[i]);
            }
        }
    }

    [System.Serializable]
    public class FluidRecipeState
    {
        public List<int> Refs;
        public List<int> Amounts;
    }
}
