// Stand-in for the Easy Performant Outline package's Outlinable: a component holding its outline colour and dilate shift (nothing is drawn).
using System;
using UnityEngine;

namespace EPOOutline
{
    public class Outlinable : MonoBehaviour
    {
        [Serializable]
        public class OutlineProperties
        {
            [SerializeField] private Color color = Color.yellow;
            [SerializeField] private float dilateShift = 1f;

            public Color Color { get => color; set => color = value; }
            public float DilateShift { get => dilateShift; set => dilateShift = value; }
        }

        [SerializeField] private OutlineProperties outlineParameters = new OutlineProperties();

        public OutlineProperties OutlineParameters => outlineParameters;
    }
}
