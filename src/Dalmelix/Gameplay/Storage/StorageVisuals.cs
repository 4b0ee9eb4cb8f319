/*
 * Shows how full a storage is by turning on one of several level meshes, and recolours the
 * interaction mesh with materials read from blackboard values when StorageBehaviour asks for the
 * open, insert or unavailable look.
 */
using System.Collections.Generic;
using BlackboardSystem;
using UnityEngine;

namespace Dalmelix.Gameplay.Storage
{
    public class StorageVisuals : MonoBehaviour
    {
        [Header("Materials")]
        [SerializeField] private BlackboardValue _defaultMaterial = new BlackboardValue(AnyValue.ValueType.Material);
        [SerializeField] private BlackboardValue _hoveredMaterial = new BlackboardValue(AnyValue.ValueType.Material);
        [SerializeField] private BlackboardValue _blockedMaterial = new BlackboardValue(AnyValue.ValueType.Material);

        public MeshRenderer InteractionMesh;

        [Tooltip("List of GameObjects representing different storage levels based on fill percentage. First element is 0%, last is 100%.")]
        public List<GameObject> StorageMeshLevels;

        public void UpdateStorageVisuals(float storageFillPercentage)
        {
            if (StorageMeshLevels == null || StorageMeshLevels.Count == 0)
            {
                return;
            }
            
            // Every level is switched off first, so exactly one stays active after the call.
            foreach (GameObject meshLevel in StorageMeshLevels)
            {
                if (meshLevel != null)
                {
                    meshLevel.SetActive(false);
                }
            }

            int activeIndex;
            // Empty always uses the first mesh and full the last; partial fills map onto the
            // meshes in between.
            if (storageFillPercentage <= 0)
            {
                activeIndex = 0;
            } else if (storageFillPercentage >= 1f)
            {
                activeIndex = StorageMeshLevels.Count - 1;
            } else
            {
                int minIndex = 1;
                // With fewer than 3 meshes, maxIndex is below minIndex, and a partial fill then
                // lands on index 1 or -1, so it is kept within the list.
                int maxIndex = StorageMeshLevels.Count - 2;
                // Partial fills lerp between index 1 and Count-2 and round; with 5 meshes, a fill
                // of 0.3 gives Lerp(1,3,0.3) = 1.6, which rounds to 2.
                activeIndex = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(minIndex, maxIndex, storageFillPercentage)), minIndex, maxIndex);
                activeIndex = Mathf.Clamp(activeIndex, 0, StorageMeshLevels.Count - 1);
            }

            StorageMeshLevels[activeIndex].SetActive(true);
        }

        public void ToggleInteractionMesh(bool isActive)
        {
            InteractionMesh.enabled = isActive;
        }

        public void SetOpen()
        {
            SetMaterial(_defaultMaterial.GetValue<Material>());
        }

        public void SetInsert()
        {
            SetMaterial(_hoveredMaterial.GetValue<Material>());
        }

        public void SetUnavailable()
        {
            SetMaterial(_blockedMaterial.GetValue<Material>());
        }

        private void SetMaterial(Material material)
        {
            if (InteractionMesh != null)
            {
                // Changes shared materials, so the change applies wherever those materials are
                // shared.
                InteractionMesh.ReplaceSharedMaterials(material);
            }
        }
    }
}
