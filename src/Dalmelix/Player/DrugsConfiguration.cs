/*
 * Turns the bound drugs module's intoxication, a 0–1 fraction, into gameplay modifiers that move
 * from a neutral value toward the serialized extremes. Until BindModule receives a module, or
 * after it is bound to null, Multiplier reads 0, so every property returns its neutral value (1 or
 * zero).
 */
using UnityEngine;
using PolymindGames.ItemSystem;
using PolymindGames.WieldableSystem;
using System;

namespace Dalmelix.Player
{
    [Serializable]
    public class DrugsConfiguration
    {
        private float Multiplier => _drugsModule?.Intoxication ?? 0;

        public float WrenchUseMultiplier => Mathf.Lerp(1f, _wrenchUseMultiplier, Multiplier);
        public Vector2 AdditionalSpraySize => _additionalSpraySize * Multiplier;
        /// <summary>
        /// At zero this returns 0 rather than the ceiling of the lower bound. Example: bonus range
        /// (2,6) at intoxication 0.3 lerps to 3.2, which rounds up to 4.
        /// </summary>
        public int JobDrunkBonus => Mathf.Approximately(0, Multiplier) ? 0 : Mathf.CeilToInt(Mathf.Lerp(_jobDrunkBonus.x, _jobDrunkBonus.y, Multiplier));
        /// <summary>
        /// This is a plain product, not a lerp: 0.9 at intoxication 0.5 gives 0.45, while exactly
        /// zero falls back to 1.
        /// </summary>
        public float ToolsDurabilityDegradationMultiplier => Mathf.Approximately(0, Multiplier) ? 1 : _toolsDurabilityDegradationMultiplier * Multiplier;

        public float FluidsAmountMultiplier => Mathf.Lerp(1, _fluidsAmountMultiplier, Multiplier);

        [SerializeField] private float _wrenchUseMultiplier = 1.5f;
        [SerializeField] private Vector2 _additionalSpraySize = Vector2.zero;
        [SerializeField] private Vector2Int _jobDrunkBonus = Vector2Int.zero;
        [SerializeField] private float _toolsDurabilityDegradationMultiplier = 0.9f;
        [SerializeField] private float _fluidsAmountMultiplier = 1.5f;

        private IDrugsModule _drugsModule;
        public void BindModule(IDrugsModule drugsModule)
        {
            _drugsModule = drugsModule;
        }
    }
}
