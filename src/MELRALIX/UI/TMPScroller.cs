/*
 * Update slides m_Content's anchoredPosition.x from 0 toward minus the overflow at m_Speed units
 * per second, then pauses m_EndDelay seconds and snaps back to 0. UpdateText and SetScrolling both
 * go through ResetPosition, which sets the same pause at the start. For example, content 500 wide
 * in a viewport 300 wide gives an overflow of 200, so each pass slides for about 6.7 seconds at
 * 30.
 */
using TMPro;
using UnityEngine;

namespace MELRALIX.UI
{
    /// <summary>
    /// Marquee for a text wider than its viewport: while scrolling, the content slides left to
    /// its end, waits, and starts over.
    /// </summary>
    public class TMPScroller : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_Text;
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private float m_Speed = 30f;
        [SerializeField] private float m_EndDelay = 1f;

        private bool m_Scrolling;
        private float m_Wait;

        public void UpdateText(string text)
        {
            m_Text.text = text;
            ResetPosition();
            m_Scrolling = true;
        }

        public void SetScrolling(bool scrolling)
        {
            m_Scrolling = scrolling;
            ResetPosition();
        }

        private void Update()
        {
            if (!m_Scrolling || m_Content == null || m_Viewport == null)
            {
                return;
            }

            // When the text fits, this is zero or less and the content is left where it is,
            // without being reset.
            float overflow = m_Content.rect.width - m_Viewport.rect.width;
            if (overflow <= 0f)
            {
                return;
            }

            if (m_Wait > 0f)
            {
                m_Wait -= Time.deltaTime;
                // The content jumps back only when the pause ends at the far end; a pause started
                // at the left edge simply lets the slide begin.
                if (m_Wait <= 0f && m_Content.anchoredPosition.x <= -overflow)
                {
                    ResetPosition();
                    m_Wait = m_EndDelay;
                }
                return;
            }

            Vector2 position = m_Content.anchoredPosition;
            // The clamp stops the content exactly at its end, so the check below matches on the
            // last step.
            position.x = Mathf.Max(position.x - m_Speed * Time.deltaTime, -overflow);
            m_Content.anchoredPosition = position;
            if (position.x <= -overflow)
            {
                m_Wait = m_EndDelay;
            }
        }

        private void ResetPosition()
        {
            // Setting the pause here holds the text still at the start before each slide.
            m_Wait = m_EndDelay;
            if (m_Content != null)
            {
                m_Content.anchoredPosition = new Vector2(0f, m_Content.anchoredPosition.y);
            }
        }
    }
}
