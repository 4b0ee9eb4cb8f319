/*
 * Paints decals onto surfaces hit by rays cast from a set of child points. Each point casts
 * forward up to 10 units against the layer mask. On a hit, every configured CwPaintDecal is set to
 * the point's radius, strength and brush and painted at the hit point, either once or as a fan of
 * rotated copies. Callers can paint all points, a list of point indices, or a random subset.
 */
using PaintIn3D;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dalmelix.Vehicles.Procedural
{
    [System.Serializable]
    public struct DecalConfig
    {
        public List<int> Ids;

        public DecalConfig(List<int> ids)
        {
            Ids = ids;
        }

        /// <summary>
        /// True only when the list exists and holds at least one index. PaintDecals walks Ids
        /// directly, so it needs a non-null list.
        /// </summary>
        public bool IsValid()
        {
            return Ids != null && Ids.Any();
        }
    }

    public class SpawnProceduralDecal : MonoBehaviour
    {
        [SerializeField]
        private List<ProceduralPointData> m_Points;
        [SerializeField]
        private List<CwPaintDecal> m_Decals;
        [SerializeField]
        private LayerMask m_Mask;
        [SerializeField]
        private int m_Count;
        [SerializeField]
        private bool m_PaintRotated;
        [SerializeField]
        private int m_CountRotated;
        [SerializeField]
        private float m_RotateAmount;

        public bool DEBUG_GIZMOS = false;

        public void PaintAll()
        {
            foreach (ProceduralPointData id in m_Points)
            {
                PaintDecal(id);
            }
        }

        public void PaintDecals(DecalConfig config)
        {
            foreach (var pointId in config.Ids)
            {
                PaintDecal(pointId);
            }
        }

        public void PaintRandomDecals()
        {
            // Paints m_Count points picked by GetRandom from the point list.
            foreach (var id in m_Points.GetRandom(m_Count))
            {
                PaintDecal(id);
            }
        }

        /// <summary>
        /// Indexes m_Points directly, so an index outside the list throws.
        /// </summary>
        public void PaintDecal(int pointIndex)
        {
            PaintDecal(m_Points[pointIndex]);
        }

        public void PaintDecal(ProceduralPointData point)
        {
            // A point with no surface on m_Mask within 10 units along its forward axis paints
            // nothing.
            if (Physics.Raycast(new Ray(point.transform.position, point.transform.forward), out var hit, 10f, m_Mask))
            {
                var hitPos = hit.point;
                var rotation = point.transform.rotation;

                foreach (CwPaintDecal decal in m_Decals)
                {
                    // The decal's own shape is saved and restored after painting, so a point's
                    // brush applies only to that point. Radius and Opacity are not restored and
                    // keep the point's values.
                    var originalShape = decal.Shape;
                    decal.Radius = point.Radius;
                    decal.Opacity = point.Strength;

                    if(point.Brush != null)
                    {
                        decal.Shape = point.Brush;
                    }

                    if (m_PaintRotated)
                    {
                        for (int i = 0; i < m_CountRotated; i++)
                        {
                            // Each copy is rotated around the point's forward axis by a multiple
                            // of m_RotateAmount. For example, 3 copies at 120 give 0, 120 and 240
                            // degrees.
                            Quaternion rot = rotation * Quaternion.AngleAxis(m_RotateAmount * i, Vector3.forward);
                            decal.HandleHitPoint(false, 0, 1, 0, hitPos, rot);
                        }
                    }
                    else
                    {
                        decal.HandleHitPoint(false, 0, 1, 0, hitPos, rotation);
                    }

                    decal.Shape = originalShape;
                }
            }
        }

        private void SetupDecalReferences()
        {
            // Collects every CwPaintDecal on this object and its active children.
            m_Decals = GetComponentsInChildren<CwPaintDecal>().ToList();
        }

        private void SetupPoints()
        {
            // The list is cleared and refilled in place from the ProceduralPointData components on
            // this object and its active children.
            m_Points.Clear();
            GetComponentsInChildren(m_Points);
        }
    }
}
