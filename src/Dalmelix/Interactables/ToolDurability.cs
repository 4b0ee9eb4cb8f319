/*
 * Tracks a wearing quantity between zero and a total, used for tool wear, content stock and shell
 * health. Consume lowers it with a floor of 0, and Add raises it with a ceiling of the total. Has
 * reports whether anything is left.
 */
using System;
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Wear of a tool: a durability that each use lowers by DegradationAmount, never below zero.
    /// </summary>
    [Serializable]
    public class ToolDurability
    {
        [SerializeField] private float _durability = 100f;
        [SerializeField] private float _totalDurability = 100f;
        /// <summary>
        /// The amount removed by the parameterless Consume. Paint tools also scale it by frame
        /// time.
        /// </summary>
        [SerializeField] private float _degradationAmount = 1f;

        public float Durability => _durability;
        public float TotalDurability => _totalDurability;
        public float DegradationAmount => _degradationAmount;
        public bool Has => _durability > 0f;

        public void Setup(float totalDurability, float degradationAmount, float durability)
        {
            _totalDurability = totalDurability;
            _degradationAmount = degradationAmount;
            // A start value outside the range is clamped, so 150 with a total of 100 becomes 100.
            _durability = Mathf.Clamp(durability, 0f, totalDurability);
        }

        public void Consume() => Consume(_degradationAmount);

        public void Consume(float amount)
        {
            // Consuming 30 from 20 leaves 0, not −10.
            _durability = Mathf.Max(0f, _durability - amount);
        }

        public void ConsumeAll() => _durability = 0f;

        public void Add(float amount)
        {
            // Adding 50 to 80 with a total of 100 leaves 100.
            _durability = Mathf.Min(_totalDurability, _durability + amount);
        }
    }
}
