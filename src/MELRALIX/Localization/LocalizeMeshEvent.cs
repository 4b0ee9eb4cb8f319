/*
 * Localization component that resolves a localized Mesh for the selected locale and passes it
 * through a serializable UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace MELRALIX.Localization
{
    public class LocalizeMeshEvent : LocalizedAssetEvent<Mesh, LocalizedMesh, LocalizeMeshEvent.UpdateMeshEvent>
    {
        [System.Serializable] public class UpdateMeshEvent : UnityEvent<Mesh> { }
    }
}
