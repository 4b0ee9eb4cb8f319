// Stand-in for the Unity Visual Scripting package: the one colour extension src/ calls.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ColorExtensions
    {
        // RRGGBB in upper-case hex, alpha left out.
        public static string ToHexString(this Color color) =>
            ((byte)Mathf.Round(Mathf.Clamp01(color.r) * 255f)).ToString("X2") +
            ((byte)Mathf.Round(Mathf.Clamp01(color.g) * 255f)).ToString("X2") +
            ((byte)Mathf.Round(Mathf.Clamp01(color.b) * 255f)).ToString("X2");
    }
}
