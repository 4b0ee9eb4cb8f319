/*
 * Moves a marker along a mess gauge. Setup takes the gauge config, either directly or from the
 * job, shows its sprite and resets the marker to a mess of 0. SetMess tweens the marker's
 * normalized anchor from its current x to the position the config computes for the new mess value.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Dalmelix.Jobs;
using Dalmelix.Mess;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class MessIndicatorUI : MonoBehaviour
    {
        [SerializeField]
        private float m_LerpSpeed = 0.5f;

        [SerializeField]
        private RectTransform m_Indicator;

        [SerializeField]
        private Image m_MessImage;

        private MessConfig m_Config;

        private Tweener m_Tweener;

        public bool HasConfig => m_Config != null;

        public void Setup(Job job)
        {
            Setup(job.Mess);
        }

        public void Setup(MessConfig config)
        {
            m_Config = config;
            m_MessImage.sprite = m_Config.View;
            SetMess(0);
        }

        public void SetMess(MessData mess)
        {
            SetMess(mess.GetTotal());
        }

        public void SetMess(float mess)
        {
            // Killing the running tween stops two tweens from writing the anchor at once; the new
            // tween starts wherever the marker stopped.
            if (m_Tweener is not null)
            {
                m_Tweener.Kill();
            }

            float position = m_Indicator.anchorMin.x;
            var endValue = m_Config.CalculateNormalizedMessPosition(mess);
            // SetSpeedBased makes m_LerpSpeed a speed in normalized distance per second, not a
            // duration.
            m_Tweener = DOTween.To(() => position, (value) => position = value, endValue, m_LerpSpeed)
                .SetSpeedBased()
                .OnUpdate(() => m_Indicator.SetNormalizedAnchorPosition(position)).SetEase(Ease.OutQuad);
        }
    }
}
