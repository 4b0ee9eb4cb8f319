/*
 * Draws a cone gizmo between two points by building a throwaway mesh on each call. DrawConeGizmo
 * measures the span and turns the mesh to face along it. It then hands the mesh to Gizmos.DrawMesh
 * and destroys it right away, so meshes never pile up between calls. GenerateConeMesh builds the
 * cone along local +Z, with its apex at the origin and a ring plus a centre vertex at the far end.
 */
using UnityEngine;

public static class ConeMeshUtility
{
    public static void DrawConeGizmo(Vector3 pointA, Vector3 pointB, float radius, int segments = 24)
    {
        float length = Vector3.Distance(pointA, pointB);
        // Points closer than 0.0001 return without drawing, which also keeps LookRotation from
        // getting a zero direction.
        if (length < 0.0001f) return;

        Vector3 dir = pointB - pointA;
        // LookRotation turns the mesh's local +Z onto the A-to-B direction, so a mesh built along
        // +Z with this height reaches from pointA to pointB.
        Quaternion rot = Quaternion.LookRotation(dir.normalized, Vector3.up);

        Mesh coneMesh = GenerateConeMesh(segments, radius, length);
        Gizmos.DrawMesh(coneMesh, pointA, rot);
        Object.DestroyImmediate(coneMesh);
    }

    private static Mesh GenerateConeMesh(int segments, float radius, float height)
    {
        Mesh mesh = new Mesh();
        mesh.name = $"GizmoCone";

        // Vertex layout is the apex at index 0, the ring at 1..segments and the ring centre at
        // segments+1; with 24 segments that gives 26 vertices and 144 indices for two fans of 24
        // triangles.
        Vector3[] vertices = new Vector3[segments + 2];
        int[] triangles = new int[segments * 6];

        vertices[0] = Vector3.zero;

        Vector3 tip = new Vector3(0, 0, height);
        vertices[segments + 1] = tip;

        for (int i = 0; i < segments; i++)
        {
            float angle = 2f * Mathf.PI * i / segments;
            float x = Mathf.Cos(angle) * radius;
            float z = Mathf.Sin(angle) * radius;

            vertices[i + 1] = new Vector3(x, z, height);
        }

        for (int i = 0; i < segments; i++)
        {
            // The modulo wraps the last ring vertex back to the first; with 24 segments, i = 23
            // pairs ring index 24 with ring index 1 and closes the fan.
            int next = (i + 1) % segments;

            triangles[i * 3 + 0] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = next + 1;
        }

        // The second fan fills the end cap from the ring centre, and lists each pair of ring
        // vertices in the reverse order from the side fan.
        int sideOffset = segments * 3;
        for (int i = 0; i < segments; i++)
        {
            int next = (i + 1) % segments;

            triangles[sideOffset + i * 3 + 0] = segments + 1; // tip
            triangles[sideOffset + i * 3 + 1] = next + 1;
            triangles[sideOffset + i * 3 + 2] = i + 1;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();

        return mesh;
    }
}
