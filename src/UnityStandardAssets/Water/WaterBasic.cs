/*
 * Scrolls water waves every frame, in edit mode too, by writing a time-based offset into the
 * renderer's shared material.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
    public class WaterBasic : MonoBehaviour
    {
        private void Update()
        {
            Renderer renderer = GetComponent<Renderer>();
            if (!renderer)
                return;

            // sharedMaterial changes the material asset itself, so every renderer that uses it
            // scrolls together.
            Material material = renderer.sharedMaterial;
            if (!material)
                return;

            Vector4 waveSpeed = material.GetVector("WaveSpeed");
            float waveScale = material.GetFloat("_WaveScale");
            // Dividing by 20 slows the scroll. At 40 seconds, t is 2.
            float t = Time.time / 20.0f;

            Vector4 offset = waveSpeed * (t * waveScale);
            // Repeat wraps each component into [0, 1), so 2.3 becomes 0.3, and the offset stays
            // small as time grows.
            Vector4 offsetClamped = new Vector4(
                Mathf.Repeat(offset.x, 1.0f),
                Mathf.Repeat(offset.y, 1.0f),
                Mathf.Repeat(offset.z, 1.0f),
                Mathf.Repeat(offset.w, 1.0f)
            );

            material.SetVector("_WaveOffset", offsetClamped);
        }
    }
}
