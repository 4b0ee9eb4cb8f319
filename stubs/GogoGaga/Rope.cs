// Stand-in for the Optimized Ropes and Cables package's Rope component: keeps its length.
using UnityEngine;

namespace GogoGaga.OptimizedRopesAndCables
{
    public class Rope : MonoBehaviour
    {
        public float ropeLength = 1f;
    }
}
