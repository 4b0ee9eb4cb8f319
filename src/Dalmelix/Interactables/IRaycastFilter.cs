/*
 * Accepts or rejects a single RaycastHit through the bool IsValid returns.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IRaycastFilter
    {
        bool IsValid(RaycastHit hit);
    }
}
