/*
 * Displays one ingredient row of a fluid mix: its name, its share as a whole percentage, and one
 * tint applied to both texts.
 */
using TMPro;
using UnityEngine;

namespace Dalmelix.UI.Interaction
{
    public class FluidBuilderUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text m_Title;
        [SerializeField]
        private TMP_Text m_Percent;
        
        public void SetName(string name)
        {
            m_Title.text = name;
        }

        public void SetPercent(float normalizedPercent)
        {
            // Rounds to the nearest integer without clamping, so 0.456 shows 46% and 1.2 would
            // show 120%.
            m_Percent.text = $"{Mathf.RoundToInt(normalizedPercent * 100)}%";
        }

        public void SetColor(Color color)
        {
            m_Title.color = color;
            m_Percent.color = color;
        }
    }
}
