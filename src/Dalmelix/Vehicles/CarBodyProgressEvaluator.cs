/*
 * A ScriptableObject asset that turns a painting progress pair (current, total) into one float. It
 * picks a PaintablePropertyProgressEvaluator for the job: per-property overrides first and then a
 * default, plus two dedicated evaluators for whole-paint and paint-part progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Vehicles
{
    [CreateAssetMenu(menuName = "Gameplay/Car/Create Car Body Progress Evaluator")]
    public class CarBodyProgressEvaluator : ScriptableObject
    {
        [SerializeField]
        private PaintablePropertyProgressEvaluator _default;

        [SerializeField]
        private PaintablePropertyProgressEvaluator _paintEvaluator;

        [SerializeField]
        private PaintablePropertyProgressEvaluator _paintPartEvaluator;

        [SerializeField]
        private List<PropertyConfig> _overrideConfigs = new();

        public float Evaluate(PaintableProperty property, float current, float total)
        {
            // A linear scan where the first override whose Property equals the argument wins, so
            // later duplicates for the same property are never reached. With an empty list or no
            // match, the default evaluator answers.
            foreach (var config in _overrideConfigs)
                if (config.Property == property)
                    return config._evaluator.Evaluate(current, total);

            return _default.Evaluate(current, total);
        }

        public float PaintEvaluate(float current, float total) => _paintEvaluator.Evaluate(current, total);

        public float PaintPartEvaluate(float current, float total) => _paintPartEvaluator.Evaluate(current, total);

        /// <summary>
        /// Serialized pair tying one PaintableProperty to the evaluator that replaces the default
        /// for it.
        /// </summary>
        [Serializable]
        private class PropertyConfig
        {
            public PaintableProperty Property;
            public PaintablePropertyProgressEvaluator _evaluator;
        }
    }
}
