// Stand-in for Paint in 3D's PaintCore.CwColorCounter: counts how many pixels of a paintable texture are nearest to each CwColor.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PaintCore
{
    public class CwColorCounter : CwTextureCounter
    {
        public class Contribution
        {
            public static Stack<Contribution> Pool = new Stack<Contribution>();

            public CwColor Color;
            public int Count;
            public byte R;
            public byte G;
            public byte B;
            public byte A;
        }

        private readonly List<Contribution> m_Contributions = new List<Contribution>();

        public int Total { get; private set; }

        protected override void Recount()
        {
            foreach (Contribution old in m_Contributions)
                Contribution.Pool.Push(old);
            m_Contributions.Clear();

            foreach (CwColor color in CwColor.Instances)
            {
                Contribution contribution = Contribution.Pool.Count > 0 ? Contribution.Pool.Pop() : new Contribution();
                Color32 value = color.Color;
                contribution.Color = color;
                contribution.Count = 0;
                contribution.R = value.r;
                contribution.G = value.g;
                contribution.B = value.b;
                contribution.A = value.a;
                m_Contributions.Add(contribution);
            }

            Color32[] pixels = paintableTexture.Pixels;
            Total = pixels.Length;
            if (m_Contributions.Count > 0)
            {
                foreach (Color32 pixel in pixels)
                {
                    Contribution best = null;
                    int bestDistance = int.MaxValue;
                    foreach (Contribution contribution in m_Contributions)
                    {
                        int dr = pixel.r - contribution.R, dg = pixel.g - contribution.G, db = pixel.b - contribution.B, da = pixel.a - contribution.A;
                        int distance = dr * dr + dg * dg + db * db + da * da;
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            best = contribution;
                        }
                    }
                    best.Count++;
                }
            }

            RaiseUpdated();
        }
    }
}
