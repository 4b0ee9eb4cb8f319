/*
 * A label with an icon that switches between a default look and a checked look. SetChecked picks
 * the sprite, icon colour and label colour together from the matching serialized pairs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalmelix.UI.Gameplay
{
    public class CheckableTextUI : MonoBehaviour
    {
        [SerializeField] private Image m_Icon;
        [SerializeField] private TMP_Text m_Label;

        [Header("Data")]
        [SerializeField] private Sprite m_DefaultIcon;
        [SerializeField, Space] private Sprite m_CheckIcon;

        public void SetText(string text)
        {
            m_Label.text = text;
        }

        public void SetChecked(bool check)
        {
            m_Icon.sprite = check ? m_CheckIcon : m_DefaultIcon;
            m_Icon.color = check ? m_CheckIconColor : m_DefaultIconColor;
            m_Label.color = check ? m_CheckLabelColor : m_DefaultLabelColor;
        }

        /// <summary>
        /// Every colour defaults to white, so a pair left unconfigured shows no colour change
        /// between the two states.
        /// </summary>
        [SerializeField] private Color m_DefaultIconColor = Color.white;
        [SerializeField] private Color m_DefaultLabelColor = Color.white;
        [SerializeField] private Color m_CheckIconColor = Color.white;
        [SerializeField] private Color m_CheckLabelColor = Color.white;
    }
}
