/*
 * Inspector-only data: prefabs, an offset and grid dimensions, with no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class TEST_Object_Placer : MonoBehaviour
{
    public List<GameObject> objectsToSpawn;
    public Vector3 offset;
    public Vector2Int gridSize;

}
