/*
 * Shows a job's title and description. Setup stores the job so that a locale change can call Setup
 * again and refresh both strings in the new language.
 */
using Dalmelix.Jobs;
using TMPro;    
using UnityEngine;

namespace Dalmelix.UI
{
    public class JobTitleUI : UIMonoBehaviour
    {   
        [SerializeField]
        private TMP_Text m_Title;

        [SerializeField]
        private TMP_Text m_Description;

        private Job m_Job;

        public void Setup(Job job)
        {
            m_Job = job;
            SetTextSafe(m_Title, job.Title);
            SetTextSafe(m_Description, job.Description);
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
