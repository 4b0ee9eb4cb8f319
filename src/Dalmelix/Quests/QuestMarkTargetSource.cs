/*
 * Base for components that respond when a QuestMarkIndicator on the same GameObject raises its
 * Activated or Disabled events. Awake caches the indicator, OnEnable and OnDisable subscribe and
 * unsubscribe, and the private handlers forward each event to one of the two abstract hooks.
 */
using UnityEngine;

namespace Dalmelix.Quests
{
    public abstract class QuestMarkTargetSource : MonoBehaviour
    {
        public QuestMarkIndicator QuestMarkIndicator { get; set; }

        /// <summary>
        /// Unity runs Awake before the first OnEnable, so the indicator is found before
        /// subscription. A subclass that overrides Awake must call base.Awake; otherwise the
        /// indicator stays null and neither hook fires, unless the property is set from outside.
        /// </summary>
        protected virtual void Awake()
        {
            this.QuestMarkIndicator = this.GetComponent<QuestMarkIndicator>();
        }

        private void OnEnable()
        {
            if (this.QuestMarkIndicator != null) {
                this.QuestMarkIndicator.Activated += QuestMarkActivated;
                this.QuestMarkIndicator.Disabled += QuestMarkDisabled;
            }
        }

        private void OnDisable()
        {
            if (this.QuestMarkIndicator != null) {
                this.QuestMarkIndicator.Activated -= QuestMarkActivated;
                this.QuestMarkIndicator.Disabled -= QuestMarkDisabled;
            }
        }

        private void QuestMarkActivated() => this.OnQuestMarkActivated();
        private void QuestMarkDisabled() => this.OnQuestMarkDisabled();

        protected abstract void OnQuestMarkActivated();
        protected abstract void OnQuestMarkDisabled();
    }
}
