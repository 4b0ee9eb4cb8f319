// Stand-in for Paint in 3D's PaintCore.CwChannel and CwGroup: a texture channel, and the group that links decals to textures.
using System;
using UnityEngine;

namespace PaintCore
{
    public enum CwChannel
    {
        Red,
        Green,
        Blue,
        Alpha,
        R = Red,
        G = Green,
        B = Blue,
        A = Alpha
    }

    [Serializable]
    public struct CwGroup : IEquatable<CwGroup>
    {
        [SerializeField]
        private int index;

        public CwGroup(int index)
        {
            this.index = index;
        }

        public int Index => index;

        public bool Equals(CwGroup other) => index == other.index;
        public override bool Equals(object obj) => obj is CwGroup other && Equals(other);
        public override int GetHashCode() => index;

        public static implicit operator int(CwGroup group) => group.index;
        public static implicit operator CwGroup(int index) => new CwGroup(index);
    }
}
