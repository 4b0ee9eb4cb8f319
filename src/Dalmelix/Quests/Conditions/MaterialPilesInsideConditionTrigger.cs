/*
 * Completes the quest condition once enough of one digging material lies inside a set of box
 * areas. When the trigger is enabled, the boxes' bounds are cached once. Every pile change then
 * re-sums the matching piles inside those bounds. Progress reports that sum against _amount.
 */
using UnityEngine;
using System.Collections.Generic;
using Dalmelix.Interactables;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Diggable Materials inside Colliders")]
    public class MaterialPilesInsideConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField] private int _amount = 1;
        [SerializeField] private List<BoxCollider> _colliders;
        [SerializeField, ScriptableSelector]
        private DiggingMaterialConfig _material;

        private List<Bounds> _bounds;

        /// <summary>
        /// The boxes serve only as bounds sources, so they stay switched off whenever they are not
        /// being measured.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Disable colliders by default ...
            foreach (var collider in _colliders)
                collider.enabled = false;
        }

        public override void OnTriggerEnabled()
        {
            DiggableMaterialPile.PilesChanged += OnPilesChanged;
            
            // _bounds is first created here, so this method must run before any progress query or
            // pile change is handled.
            _bounds = new(_colliders.Count);
            
            // Enable and cache colliders bounds on trigger enabled
            foreach (var collider in _colliders)
            {
                // Collider.bounds is empty while the collider is disabled. Each box is therefore
                // switched on just long enough to read its world bounds, then switched off again.
                collider.isTrigger = true;
                collider.enabled = true;
                _bounds.Add(collider.bounds);
                collider.enabled = false;
            }
        }

        public override void OnTriggerDisabled() => DiggableMaterialPile.PilesChanged -= OnPilesChanged;

        public override void UpdateStageProgress(ref StageProgress progress)
        {
            // Completed receives the raw summed amount and can exceed Total. For example, with
            // _amount 5 and 7 units inside, the result is 7 of 5.
            progress.Total += _amount;
            progress.Completed += CalculatePilesInBounds();
        }

        void OnPilesChanged()
        {
            RequestProgressUpdate();
            
            if (CalculatePilesInBounds() >= _amount)
                OnConditionMeet();
        }

        /// <summary>
        /// Adds GetAmount of every pile with the configured material whose position lies in any
        /// cached box. For example, piles of 2 and 3 inside plus a pile of 4 outside give 5.
        /// </summary>
        int CalculatePilesInBounds()
        {
            var amount = 0;

            foreach (var pile in DiggableMaterialPile.Piles)
            {
                if (pile.Material != _material)
                    continue;
                
                var position = pile.transform.position;

                // Only the pile's transform origin is tested, so a pile that only partly overlaps
                // a box counts only if its origin is inside.
                if (_bounds.Exists(x => x.Contains(position)))
                    amount += pile.GetAmount();
            }

            return amount;
        }
    }
}
