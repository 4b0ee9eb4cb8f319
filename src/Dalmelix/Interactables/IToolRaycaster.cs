/*
 * Try-style ray test: returns a bool and hands back the RaycastHit as an out parameter.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IToolRaycaster
    {
        bool TryRaycast(Ray ray, out RaycastHit hit);
    }
}
