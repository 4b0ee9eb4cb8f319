/*
 * Paints decals along the path of successive raycast hits while the tool is allowed to paint.
 * HandleHit passes each hit to Paint, which stamps a point on the first hit of a stroke and a line
 * from the previous hit after that. A miss, a blocked snapper, or the start or end of a use clears
 * the stored hit, so separate strokes are never joined. After painting, a PaintableCarElement on
 * the hit collider is told the tool was used.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using PaintIn3D;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// Usable tool that paints its decals on the surface it hits while snapped to it; the paint
    /// layer mask tells paintables which property the strokes change.
    /// </summary>
    public class DecalsPaintingTool : UsableWorkshopTool
    {
        [Header("Painting")]
        [SerializeField] private PaintableProperty m_PaintLayerMask;
        [SerializeField] private List<CwPaintDecal> m_Decals = new();

        private IToolSnapper m_Snapper;
        private bool _hasPreviousHit;
        private Vector3 _previousHit;

        /// <summary>
        /// Without a snapper component the tool paints anywhere; with one, it paints only while
        /// snapped.
        /// </summary>
        public virtual bool CanPaint => m_Snapper == null || m_Snapper.IsSnapped;

        public PaintableProperty PaintLayerMask
        {
            get => m_PaintLayerMask;
            // The event is raised on every set, even when the value is unchanged.
            set
            {
                m_PaintLayerMask = value;
                PaintablePropertyChanged?.Invoke(value);
            }
        }

        public event UnityAction<PaintableProperty> PaintablePropertyChanged;

        protected override void Awake()
        {
            base.Awake();
            // Looked up once, so a snapper added to the object later is not seen.
            m_Snapper = GetComponent<IToolSnapper>();
        }

        public override void HandleHit(RaycastHit hit)
        {
            if (!CanPaint)
            {
                // Clearing the stored hit makes painting resume with a point, not with a line
                // across the gap.
                _hasPreviousHit = false;
                return;
            }

            Paint(hit);
        }

        public override void HandleHitMiss() => _hasPreviousHit = false;
        public override void HandleUseStart() => _hasPreviousHit = false;
        public override void HandleUseFinished() => _hasPreviousHit = false;

        protected virtual void Paint(RaycastHit hit)
        {
            // Decals are projected along the inward surface normal.
            var rotation = Quaternion.LookRotation(-hit.normal);
            foreach (var decal in m_Decals)
            {
                if (decal == null) continue;

                // A line from the last hit joins consecutive frames into one continuous stroke
                // instead of separate stamps.
                if (_hasPreviousHit)
                    decal.HandleHitLine(false, 0, 1f, 0, _previousHit, hit.point, rotation, true);
                else
                    decal.HandleHitPoint(false, 0, 1f, 0, hit.point, rotation);
            }

            _hasPreviousHit = true;
            _previousHit = hit.point;

            // Only the collider that was hit is checked, not its parents.
            if (hit.collider != null && hit.collider.TryGetComponent<PaintableCarElement>(out var element))
                element.OnToolUsed(this);
        }
    }
}
