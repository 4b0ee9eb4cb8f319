/*
 * Editor aid: while selected, draws the first child MeshFilter's shared mesh as a wireframe at the
 * position PhysicsHelpers.FindSafePositionPenetrated returns, keeping rotation and unit scale.
 */
using UnityEngine;

public class PenetrationTester : MonoBehaviour
{
    void OnDrawGizmosSelected()
    {
        Mesh mesh = GetComponentInChildren<MeshFilter>().sharedMesh;

        Vector3 position = PhysicsHelpers.FindSafePositionPenetrated(
            gameObject,
            transform.position,
            transform.rotation,
            PhysicsHelpers.SafeDirections,
            0.1f,
            gameObject.GetPhysicsLayerMask());

        Gizmos.DrawWireMesh(mesh, position, transform.rotation, Vector3.one);
    }
}
