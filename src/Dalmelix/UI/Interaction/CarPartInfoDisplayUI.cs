/*
 * Shows a hover panel for a car part: its shop name, decoration marker, icon, quality bar, and a
 * description that lists the cars it fits or a localized universal label. ShowInfo opens the
 * panel. UpdateInfo refills every field from the hovered part, forces a layout rebuild and
 * forwards the hoverable to the shared interactions display. HideInfo closes the panel and turns
 * off the description scrolling.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PolymindGames.UISystem;
using MELRALIX.UI;
using Dalmelix.Vehicles;
using MELRALIX;
using UnityEngine.Localization;
using System.Linq;

namespace Dalmelix.UI.Interaction
{
    public class CarPartInfoDisplayUI : MonoBehaviour, IInteractableInfoDisplay
    {
        [field: SerializeField] public int Priority { get; private set; }

        [Space, SerializeField] private PanelUI          m_Panel;
        [Space, SerializeField] private LayoutGroup      m_LayoutGroup;       
        [Space, SerializeField] private TMP_Text         m_Title;
        [SerializeField]        private TMP_Text         m_Description;
        [SerializeField]        private Image            m_Icon;
        [SerializeField]        private Image            m_Decoration;
        [SerializeField]        private Image            m_Quality;       
        [SerializeField]        private GameObject       m_QualityRect;       
        [SerializeField]        private TMPScroller      m_DescriptionScroller;
        [SerializeField]        private InteractionsInfoDisplayUI m_InteractonDisplay;
        [SerializeField]        private LocalizedString  m_UniversalPartString;
        
        /// <summary>
        /// Holds the last hovered part. It stays set after HideInfo, is replaced on each UpdateInfo
        /// call, and becomes null when the hoverable is not a car part.
        /// </summary>
        private CarPartBehaviour m_CarPart;

        [Header("Colours"), SerializeField] private Color m_GoodQualityColor;
        [SerializeField] private Color m_PoorQualityColor;
        [SerializeField] private Color m_NormalQualityColor;

        public bool IsValid(IHoverable hoverable)
        {
            return hoverable is CarPartBehaviour;
        }

        #region Info Display

        public void ShowInfo(IHoverable hoverable)
        {
            m_Panel.Show(true);
        }

        public void UpdateInfo(IHoverable hoverable)
        {
            m_CarPart = hoverable as CarPartBehaviour;
            // When the hoverable is not a car part, the fields keep their previous content, but
            // the layout rebuild and interaction display below still run.
            if (m_CarPart != null)
            {
                m_Title.text = m_CarPart.Part.ShopName;
                m_Decoration.gameObject.SetActive(m_CarPart.Part.IsDecoration);
                m_DescriptionScroller.UpdateText(this.BuildDescription(m_CarPart.Part));
                m_Icon.sprite = m_CarPart.Part.Icon;
                m_QualityRect.SetActive(m_CarPart.DisplayQuality);
                m_Quality.color = this.GetQualityColor(m_CarPart.Quality);
                // Adds a small floor so the bar is never empty. A normalized quality of 0 shows
                // 0.05, 0.5 shows 0.55, and anything at 0.95 or above is clamped to a full bar.
                m_Quality.fillAmount = Mathf.Clamp01(0.05f + QualityComputer.NormalizeQuality(m_CarPart.Quality));
            }

            LayoutRebuilder.MarkLayoutForRebuild(m_LayoutGroup.transform as RectTransform);
            // Forces the layout to resize now, so the panel matches the new text in the same frame
            // rather than after a later layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_LayoutGroup.transform as RectTransform);
            m_InteractonDisplay.Show(hoverable);
        }

        public void SetInteractionProgress(float interactProgress)
        {
        }

        #endregion

        private Color GetQualityColor(float quality)
        {
            float ratio = Game.Instance.Database.Settings.PartsQualityRanges.EvaluateQuality(quality);
            // Only a ratio of about 1 counts as good, and only a ratio of 0 or below counts as
            // poor; a ratio of 0.4, for example, falls through to the normal colour.
            if (Mathf.Approximately(ratio, 1f))
                return m_GoodQualityColor;
            else if (ratio <= 0f)
                return m_PoorQualityColor;
            else
                return m_NormalQualityColor;
        }

        #region Disposal

        public void HideInfo()
        {
            m_Panel.Show(false);
            // Turns off description scrolling together with the panel.
            m_DescriptionScroller.SetScrolling(false);
        }

        private string BuildDescription(CarPart part)
        {
            if (part.IsUniversal())
                return m_UniversalPartString.GetLocalizedString();

            // Joins the matching car names with commas, so two cars give "A, B". A non-universal
            // part with no matching cars gives an empty string.
            var names = part.MatchingCars.Select(x => x.CarName);
            return string.Join(", ", names);
        }

        #endregion
    }
}
