/*
 * Shows a job's mess breakdown. Setup wipes the old rows, writes the total rounded up (12.1 shows
 * as 13) and lets the builder add one row per entry. A locale change rebuilds from the stored
 * data, but only when that data is valid.
 */
using Dalmelix.Jobs;
using Dalmelix.Mess;
using TMPro;
using UnityEngine;

namespace Dalmelix.UI
{
    public class MessDetailsInfoUI : UIMonoBehaviour
    {
        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private TMP_Text m_TotalMessLabel;

        [SerializeField]
        private MessDetailsInfoBuilder m_Builder;

        private MessData m_MessData;

        public void Setup(MessData messData)
        {
            ClearContent();
            m_MessData = messData;
            m_TotalMessLabel.text = Mathf.CeilToInt(messData.GetTotal()).ToString();
            m_Builder.Build(messData.Mess, m_Content);
        }

        private void ClearContent()
        {
            m_MessData = default;
            m_Content.DestroyChildren();
        }

        protected override void OnLocaleChanged()
        {
            if (!m_MessData.IsValid)
            {
                return;
            }

            this.Setup(m_MessData);
        }
    }
}
