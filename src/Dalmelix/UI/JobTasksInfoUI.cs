/*
 * Lists a job's task rows. Setup remembers the job, destroys the previous rows and asks the
 * JobInfoBuilder to build new ones. A locale change re-runs Setup with the stored job, so the
 * descriptions are read again in the new language.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.UI
{
    public class JobTasksInfoUI : UIMonoBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        [SerializeField, FormerlySerializedAs("m_InfoBuilder")]
        private JobInfoBuilder m_Builder;

        private Jobs.Job m_Job;

        public void Setup(Jobs.Job job)
        {
            m_Job = job;
            // Clear existing info panels
            for (int i = m_Content.childCount - 1; i >= 0; i--)
            {
                Destroy(m_Content.GetChild(i).gameObject);
            }

            m_Builder.Build(job, m_Content);
        }

        protected override void OnLocaleChanged()
        {
            if (m_Job == null)
            {
                return;
            }

            Setup(m_Job);
        }
    }
}
