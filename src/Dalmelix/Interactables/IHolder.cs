/*
 * Holder contract bound to a Grabbable owner through Bind and set up with a float progress. It
 * reports mount state, quality, use and initialization, checks whether a WorkshopTool is valid,
 * and raises events for initialization, hover, mounting, movement and blinking. Its state is saved
 * and loaded as an object array.
 */
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IHolder : IBehaviour
    {
        bool IsMounted { get; }
        bool IsDemounted { get; }
        float Quality { get; }
        bool WasUsed { get; }
        bool IsInitialized { get; }
        Grabbable Owner { get; }
        event UnityAction Initialized;
        event UnityAction HoverEnter;
        event UnityAction HoverExit;
        event UnityAction Mounted;
        event UnityAction Demounted;
        /// <summary>
        /// Moved carries one float value to its listeners.
        /// </summary>
        event UnityAction<float> Moved;
        event UnityAction Blinking;
        void Setup(float progress);
        void Bind(Grabbable owner);
        bool IsToolValid(WorkshopTool tool);
        /// <summary>
        /// Filters are IHolderStateFilter instances, and each one is queried with this holder.
        /// </summary>
        void AddFilter(IHolderStateFilter filter);
        void RemoveFilter(IHolderStateFilter filter);
        void BlinkBlocking();
        void SetTriggerState(bool enable);
        object[] SaveState();
        void LoadState(object[] state);
    }
}
