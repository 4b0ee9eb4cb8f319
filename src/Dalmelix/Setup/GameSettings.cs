/*
 * Plain serializable tuning values grouped under inspector headers. The class holds data only,
 * with no logic, and is embedded in the database asset.
 */
using System;
using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Player;
using UnityEngine;

namespace Dalmelix.Setup
{
    /// <summary>
    /// Game-wide tuning values read from the database.
    /// </summary>
    [Serializable]
    public class GameSettings
    {
        [Header("Graphics")]
        public float DefaultRenderDistance = 500f;
        /// <summary>
        /// The default of 500 lies between the two components, 100 and 1000.
        /// </summary>
        public Vector2 RenderDistanceRange = new Vector2(100f, 1000f);

        [Header("Car parts")]
        public ScriptableValueRange CarPartsQualityRange;
        public ScriptableValueRange PartsQualityRanges;
        public int DefaultCarPartPriceValue = 50;

        [Header("Jobs")]
        public float JobSalaryMultiplier = 1f;
        public float JobBonusSalaryMultiplier = 0.25f;
        /// <summary>
        /// Per-task values are whole numbers, one per task type, while the two salary multipliers
        /// above are floats.
        /// </summary>
        public int FluidTaskValue = 20;
        public int ClearCarTaskValue = 30;
        public int FillDentsTaskValue = 40;
        public int PaintTaskValue = 60;
        public int PolishFillTaskValue = 30;
        public int PolishPaintTaskValue = 30;
        public int RemoveRustTaskValue = 40;

        [Header("Player")]
        public DrugsConfiguration Drugs = new DrugsConfiguration();

        [Header("Audio")]
        public RadioConfig RadioConfig = new RadioConfig();
    }
}
