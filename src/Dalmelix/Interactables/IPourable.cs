/*
 * Component that exposes its pouring point as a Transform.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IPourable : IBehaviour
    {
        Transform PouringPoint { get; }
    }
}
