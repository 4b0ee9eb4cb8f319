/*
 * Shows a job customer's name and portrait and keeps the job so both can be rebuilt when the
 * locale changes.
 */
using Dalmelix.Jobs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class JobCustomerUI : UIMonoBehaviour
    {
        [SerializeField] private TMP_Text m_CustomerName;
        [SerializeField] private Image m_CustomerPhoto;

        private Job m_Job;

        public void Setup(Job job)
        {
            m_Job = job;

            SetTextSafe(m_CustomerName, job.Customer.Name);
            SetImageSafe(m_CustomerPhoto, job.Customer.Portrait);
        }

        /// <summary>
        /// Redraws from the stored job so the name is read in the new language. Before any Setup it
        /// does nothing.
        /// </summary>
        protected override void OnLocaleChanged()
        {
            if (m_Job == null)
                return;

            Setup(m_Job);
        }
    }
}
