/*
 * Base component for tutorial conditions. `Setup` records the condition and the tutorials manager;
 * `OnConditionFulfilled` reports to that manager and removes the component.
 */
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Tutorials
{
    public abstract class ITutorialConditionBehaviour : MonoBehaviour
    {
        protected ITutorialsManager m_TutorialsManager;
        protected ITutorialCondition m_Condition;

        public virtual void Setup(ITutorialCondition condition)
        {
            m_Condition = condition;
            // Subclasses call `base.Setup` first, because `OnConditionFulfilled` needs this
            // manager reference.
            m_TutorialsManager = GameplayManager.GetManager<ITutorialsManager>();
        }

        public virtual void OnConditionFulfilled()
        {
            m_TutorialsManager.OnConditionFulfilled(m_Condition);
            // Unity defers destruction to the end of the frame, and destroying the component runs
            // the subclasses' `OnDisable` cleanup.
            Destroy(this);
        }
    }
}
