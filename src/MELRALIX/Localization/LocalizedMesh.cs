/*
 * Serializable reference to a Mesh in a localization table, resolved for each locale.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace MELRALIX.Localization
{
    [System.Serializable]
    public class LocalizedMesh : LocalizedAsset<Mesh> { }
}
