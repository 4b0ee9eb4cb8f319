/*
 * Drives a UI image as a fluid gauge: SetColor tints it and SetProgress sets its fill, clamped to
 * the 0 to 1 range.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.Indicators
{
    public class FluidIndicator : MonoBehaviour
    {
        [SerializeField]
        private Image m_Image;

        public void SetColor(Color color)
        {
            m_Image.color = color;
        }

        public void SetProgress(float progress)
        {
            m_Image.fillAmount = Mathf.Clamp01(progress);
        }
    }
}
