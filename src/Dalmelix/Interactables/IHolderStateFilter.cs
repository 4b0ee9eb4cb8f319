/*
 * Reports whether this filter is active for the given holder.
 */
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IHolderStateFilter
    {
        bool IsActive(IHolder holder);
    }
}
