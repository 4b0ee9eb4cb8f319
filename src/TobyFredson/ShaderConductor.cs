/*
 * Holds a season value, a wind type, and the wind's strength and speed, plus a wind type enum with
 * two values.
 */
using UnityEngine;

namespace TobyFredson
{
    public struct TobyShaderValuesModel
    {
        public float season;
        public TobyWindType windType;
        public float windStrength;
        public float windSpeed;

    }
    public enum TobyWindType { GentleBreeze, WindOff };
}
