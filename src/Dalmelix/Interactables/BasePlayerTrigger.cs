/*
 * Abstract component base that only holds two inspector-assignable UnityEvents for player entry
 * and exit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public abstract class BasePlayerTrigger : MonoBehaviour
    {
        public UnityEvent OnPlayerEnter;
        public UnityEvent OnPlayerExit;
    }
}
