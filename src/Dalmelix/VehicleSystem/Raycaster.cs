using System;
using UnityEngine;

namespace Dalmelix.VehicleSystem
{
    /// <summary>
    /// A configured physics ray: distance, layers and whether triggers count.
    /// </summary>
    [Serializable]
    public class Raycaster
    {
        [SerializeField] private float _distance = 1f;
        [SerializeField] private LayerMask _mask = ~0;
        [SerializeField] private QueryTriggerInteraction _triggers = QueryTriggerInteraction.Ignore;

        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            return Physics.Raycast(origin, direction, out hit, _distance, _mask, _triggers);
        }
    }
}
