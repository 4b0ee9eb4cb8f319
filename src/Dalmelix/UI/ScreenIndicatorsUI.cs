/*
 * Static registry that keeps one ScreenBorderIndicatorUI per target transform and reuses
 * indicators from a free list. Adding a target that is already present, or removing one that is
 * absent, is ignored. Both static calls do nothing without an attached instance.
 */
using Dalmelix.Quests;
using PolymindGames.UISystem;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.UI
{
    public class ScreenIndicatorsUI : PlayerUIBehaviour
    {
        [SerializeField] private ScreenBorderIndicatorUI _indicatorPrefab = null!;

        private readonly List<ScreenBorderIndicatorUI> _freeIndicators = new();
        private readonly Dictionary<Transform, ScreenBorderIndicatorUI> _indicators = new();

        private static ScreenIndicatorsUI? _instance;

        public static void AddIndicator(Transform target, QuestMarkerStyle style)
        {
            if(_instance == null) return;
            
            _instance.AddIndicatorInternal(target, style);
        }
        
        public static void RemoveIndicator(Transform target)
        {
            if(_instance == null) return;
            
            _instance.RemoveIndicatorInternal(target);
        }
        protected override void OnAttachment() => _instance = this;
        protected override void OnDetachment()
        {
            if (_instance == this)
                _instance = null;
        }

        private void AddIndicatorInternal(Transform target, QuestMarkerStyle style)
        {
            if (_indicators.ContainsKey(target)) return;

            var indicator = GetNext();
            // GetNext has already activated the indicator, whose OnEnable resets its alpha and
            // camera, so the target and style must be set after it.
            indicator.SetTarget(target);
            indicator.SetStyle(style);
            _indicators.Add(target, indicator);
        }

        private ScreenBorderIndicatorUI GetNext()
        {
            // The pool grows by one inactive instance only when the free list is empty.
            if (_freeIndicators.Count == 0)
            {
                var newIndicator = Instantiate(_indicatorPrefab, transform);
                newIndicator.gameObject.SetActive(false);
                _freeIndicators.Add(newIndicator);
            }
            
            // Indicators are taken from the front of the free list and returned to its end.
            var indicator = _freeIndicators[0];
            _freeIndicators.RemoveAt(0);
            indicator.gameObject.SetActive(true);
            return indicator;
        }

        private void RemoveIndicatorInternal(Transform target)
        {
            if (!_indicators.ContainsKey(target)) return;

            var indicator = _indicators[target];
            _indicators.Remove(target);

            // Deactivating runs the indicator's OnDisable, which drops its target before the
            // indicator rejoins the free list.
            indicator.gameObject.SetActive(false);
            _freeIndicators.Add(indicator);
        }
    }
}
