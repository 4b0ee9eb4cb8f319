/*
 * Exposes a view transform, a snapped flag and a default-position flag.
 */
using UnityEngine;

namespace Dalmelix.Interactables
{
    public interface IToolSnapper
    {
        Transform View { get; }
        bool IsSnapped { get; }
        bool IsInDefaultPosition { get; }
    }
}
