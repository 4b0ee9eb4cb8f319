// Stand-in for Paint in 3D's PaintIn3D.CwPaintDecal: paints a disc into its group's paintable textures, each covering its transform's local XY unit square (uv = local.xy + 0.5, Radius in local units), and notifies each texture a stroke lands on, whether or not its pixels change.
using System.Collections.Generic;
using PaintCore;
using UnityEngine;

namespace PaintIn3D
{
    public class CwPaintDecal : MonoBehaviour
    {
        private const int MaxLineSteps = 256;

        [SerializeField] private CwGroup group;
        [SerializeField] private Color color = Color.white;
        [SerializeField] private Vector4 channels = Vector4.one;
        [SerializeField] private float opacity = 1f;
        [SerializeField] private float radius = 0.1f;
        /// <summary>
        /// Shape is stored but never read when painting, so every stroke is a plain disc, unlike
        /// Paint in 3D, where the shape texture masks the decal.
        /// </summary>
        [SerializeField] private Texture shape;

        private readonly List<CwPaintableTexture> m_Targets = new List<CwPaintableTexture>();

        public float Opacity { get => opacity; set => opacity = value; }
        public float Radius { get => radius; set => radius = value; }
        public Texture Shape { get => shape; set => shape = value; }

        public void HandleHitPoint(bool preview, int priority, float pressure, int seed, Vector3 position, Quaternion rotation)
        {
            HandleHitLine(preview, priority, pressure, seed, position, position, rotation, false);
        }

        public void HandleHitLine(bool preview, int priority, float pressure, int seed, Vector3 position, Vector3 endPosition, Quaternion rotation, bool clip)
        {
            // Preview strokes draw nothing here, unlike Paint in 3D, which paints previews;
            // priority, seed, rotation and clip are ignored as well.
            if (preview || !isActiveAndEnabled)
                return;

            float length = Vector3.Distance(position, endPosition);
            int steps = radius > 0f ? Mathf.Clamp(Mathf.CeilToInt(length / (radius * 0.5f)), 0, MaxLineSteps) : 0;

            m_Targets.Clear();
            m_Targets.AddRange(CwPaintableTexture.Instances);
            foreach (CwPaintableTexture texture in m_Targets)
            {
                if (!texture || texture.Group.Index != group.Index)
                    continue;

                bool landed = false;
                for (int i = 0; i <= steps; i++)
                {
                    Vector3 point = steps == 0 ? position : Vector3.Lerp(position, endPosition, i / (float)steps);
                    landed |= PaintAt(texture, point, pressure);
                }

                if (landed)
                    texture.NotifyOnModified(false);
            }
        }

        private bool PaintAt(CwPaintableTexture texture, Vector3 position, float pressure)
        {
            Vector3 local = texture.transform.InverseTransformPoint(position);
            if (Mathf.Abs(local.x) > 0.5f + radius || Mathf.Abs(local.y) > 0.5f + radius || Mathf.Abs(local.z) > 0.5f + radius)
                return false;
            texture.PaintDisc(new Vector2(local.x + 0.5f, local.y + 0.5f), radius, color, channels, opacity * pressure);
            return true;
        }
    }
}
