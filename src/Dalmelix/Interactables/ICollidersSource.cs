/*
 * Exposes a group of Collider components as an IEnumerable for callers to iterate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface ICollidersSource
    {
        IEnumerable<Collider> GetColliders();
    }
}
