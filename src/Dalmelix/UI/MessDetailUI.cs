/*
 * Row view for one mess entry. It shows the entry's generated description, a minus sign for bonus
 * entries or a plus for any other state, and the amount rounded to a whole number. Every listed
 * graphic is then tinted with the colour chosen for the entry's state.
 */
using Dalmelix.Mess;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI
{
    public class MessDetailUI : MonoBehaviour
    {
        [Header("Config")]
        [SerializeField]
        private Color m_DefaultColor = Color.white;

        [SerializeField]
        private Color m_BlockingColor = Color.white;

        [SerializeField]
        private Color m_BonusColor = Color.white;

        [SerializeField]
        private TMP_Text m_Title;

        [SerializeField]
        private TMP_Text m_Sign;

        [SerializeField]
        private TMP_Text m_Amount;
        
        [SerializeField]
        private Graphic[] m_Colorables;

        public void Setup(MessEntity mess)
        {
            m_Title.text = mess.GenerateDescription();
            m_Sign.text = mess.State == MessState.Bonus ? "-" : "+";
            m_Amount.text = Mathf.RoundToInt(mess.Amount).ToString();

            foreach (var colorable in m_Colorables)
            {
                colorable.color = GetColor(mess.State);
            }
        }

        /// <summary>
        /// Any state other than the three listed falls back to the default colour.
        /// </summary>
        private Color GetColor(MessState state)
        {
            return state switch
            {
                MessState.Normal => m_DefaultColor,
                MessState.Critical => m_BlockingColor,
                MessState.Bonus => m_BonusColor,
                _ => m_DefaultColor
            };
        }
    }
}
