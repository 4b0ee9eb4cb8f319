// Stand-in for the Extended Colliders 3D package's collider-building component (found by type only).
using UnityEngine;

namespace ExtendedColliders3D
{
    public class ExtendedColliders3D : MonoBehaviour { }
}
