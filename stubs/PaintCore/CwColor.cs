// Stand-in for Paint in 3D's PaintCore.CwColor: a named paint colour that colour counters count.
using System.Collections.Generic;
using UnityEngine;

namespace PaintCore
{
    public class CwColor : MonoBehaviour
    {
        private static readonly List<CwColor> s_Instances = new List<CwColor>();

        [SerializeField]
        private Color color = Color.white;

        public static IEnumerable<CwColor> Instances => s_Instances;

        public Color Color { get => color; set => color = value; }

        protected virtual void OnEnable() => s_Instances.Add(this);

        protected virtual void OnDisable() => s_Instances.Remove(this);
    }
}
