/*
 * Declares a gameplay manager that takes texture caches in and releases them. It also declares a
 * counter that reports a long current value along with change and presence flags.
 */
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public interface IPaintableTextureCacheManager : IGameplayManager
    {
        void RegisterCache(PaintableTextureCache cache);
        void UnregisterCache(PaintableTextureCache cache);
    }

    public interface IPaintableCounter
    {
        bool HasChanged { get; }
        bool HasValue { get; }
        long Current { get; }
    }
}
