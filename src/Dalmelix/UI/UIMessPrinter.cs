/*
 * Lists the mess on the current job's car. When a job is accepted, it hooks that car's mess module
 * and opens the panel. Each OnMessUpdated rebuilds the list from CalculateMess. Job completion
 * clears the list, unhooks the module and closes the panel. Rows come from a pool of template
 * instances under the layout rect; they are deactivated rather than destroyed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using PolymindGames.UISystem;
using Dalmelix.Mess;
using Dalmelix.Vehicles;
using Dalmelix.Managers;

namespace Dalmelix.UI
{
    public class UIMessPrinter : PlayerUIBehaviour
    {
        [SerializeField] private GameObject m_MessageTemplate;
        [SerializeField] private PanelUI m_Panel;
        [SerializeField] private RectTransform m_LayoutRect;

        private IJobsManager m_JobsManager;
        private JobData m_JobsData;
        private ICarMessModule m_MessModule;

        private List<GameObject> m_Spawned = new List<GameObject>();

        protected override void OnAttachment()
        {
            // The job events are the only entry point: nothing is shown until a job is accepted.
            m_JobsManager = GameplayManager.GetManager<IJobsManager>();
            m_JobsManager.OnJobAccepted += OnJobAccepted;
            m_JobsManager.OnJobCompleted += OnJobCompleted;
        }

        private void OnJobAccepted(JobData jobsData)
        {
            m_JobsData = jobsData;
            Car car = m_JobsData.Car;

            if (m_MessModule != null)
                m_MessModule.OnMessUpdated -= UpdateMessPanel;

            m_MessModule = car.GetModule<ICarMessModule>();
            // Subscribed per accepted job; the handler on an earlier car is removed first.
            m_MessModule.OnMessUpdated += UpdateMessPanel;

            m_Panel.Show(true);
        }

        private void OnJobCompleted(JobData jobsData)
        {
            ReturnAll();

            m_JobsData = null;
            if (m_MessModule != null)
                m_MessModule.OnMessUpdated -= UpdateMessPanel;
            m_MessModule = null;

            m_Panel.Show(false);
        }

        private void UpdateMessPanel()
        {
            ReturnAll();

            // A full rebuild: every row goes back to the pool, then one row per MessEntity is
            // reused or created.
            foreach (MessEntity mess in m_MessModule.CalculateMess().Mess)
                PrintMess(mess);
        }

        public void PrintMess(MessEntity mess)
        {
            GameObject go = GetNext();
            // Each row shows the mess asset's name and amount, so a mess named Dust with amount 3
            // reads "Dust have: 3".
            go.GetComponentInChildren<TMP_Text>().text =
                $"{mess.Mess.name} have: {mess.Amount}";
        }

        private GameObject GetNext()
        {
            // Reuses the first inactive pooled object and instantiates a new one only when all are
            // active, so the pool grows to the size of the longest list ever shown.
            for (int i = 0; i < m_Spawned.Count; i++)
            {
                if (!m_Spawned[i].activeSelf)
                {
                    GameObject go = m_Spawned[i];
                    go.SetActive(true);
                    return go;
                }
            }

            var newGo = Instantiate(m_MessageTemplate, m_LayoutRect);
            m_Spawned.Add(newGo);

            newGo.SetActive(true);
            return newGo;
        }

        private void ReturnAll()
        {
            foreach (var go in m_Spawned)
                go.SetActive(false);
        }
    }
}
