/*
 * Shows the name of a job's car and keeps the identifier so the text can be rebuilt when the
 * locale changes.
 */
using Dalmelix.Jobs;
using Dalmelix.Vehicles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class JobCarUI : UIMonoBehaviour
    {
        [SerializeField] private TMP_Text m_CarName;
        private CarIdentifier m_CarIdentifier;

        public void Setup(Job job)
        {
            Setup(job.CarPrefab.Identifier);
        }
        public void Setup(CarIdentifier identifier)
        {
            m_CarIdentifier = identifier;

            SetTextSafe(m_CarName, identifier.CarName);
        }

        /// <summary>
        /// Runs Setup again with the stored identifier so the car name is read in the new language.
        /// Before any Setup there is nothing to redraw.
        /// </summary>
        protected override void OnLocaleChanged()
        {
            if (m_CarIdentifier == null)
                return;

            Setup(m_CarIdentifier);
        }
    }
}
