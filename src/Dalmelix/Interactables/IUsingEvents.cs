/*
 * Events for tool use: start and finish, plus target hits that carry a bool and the RaycastHit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public interface IUsingEvents
    {
        event UnityAction<bool, RaycastHit> TargetHit;
        event UnityAction UsingStart;
        event UnityAction UsingFinished;
    }
}
