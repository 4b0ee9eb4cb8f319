/*
 * Marks a point from which a decal is painted onto the car, storing the brush size, strength and
 * an optional shape. The painting itself is delegated to the SpawnProceduralDecal on the parent
 * object.
 */
using PaintIn3D;
using System;
using UnityEngine;

namespace Dalmelix.Vehicles.Procedural
{
    [Serializable]
    public class ProceduralPointData : MonoBehaviour
    {
        [Range(0, 1)]
        public float Strength = 1;
        public float Radius = .5f;
        public Texture Brush;

        void Reset()
        {
            // Reset runs in the editor when the component is added or reset. It copies radius,
            // shape and opacity from the first CwPaintDecal found on the parent or its children.
            CwPaintDecal idPoint = transform.parent.GetComponentInChildren<CwPaintDecal>();
            if (idPoint != null)
            {
                Radius = idPoint.Radius;
                Brush = idPoint.Shape;
                Strength = idPoint.Opacity;
            }
        }

        public void PaintDecal()
        {
            try
            {
                // Any exception, such as a missing SpawnProceduralDecal on the parent, is logged
                // with this object's name instead of being thrown.
                transform.parent.GetComponent<SpawnProceduralDecal>().PaintDecal(this);
            }
            catch (Exception e)
            {
                Debug.LogError("PaintDecal failed for " + gameObject + "\n" + e);
            }
        }
    }
}
