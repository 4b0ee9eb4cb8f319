/*
 * Declares callbacks for objects entering, staying in and leaving a physics trigger, and a filter
 * that decides which objects count.
 */
using UnityEngine;

namespace MELRALIX.Gameplay.Triggers
{
    public interface IPhysicsTriggerListener
    {
        void TriggerEnter(GameObject target);
        void TriggerExit(GameObject target);
        void TriggerStay(GameObject target);
    }

    public interface IPhysicsTriggerFilter
    {
        bool IsValidTarget(GameObject target);
    }
}
