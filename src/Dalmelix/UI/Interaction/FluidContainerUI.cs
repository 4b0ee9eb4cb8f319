/*
 * Fills one reusable panel with a fluid container's title, icon, amount and mix breakdown, and
 * adds markers for the target fill range on car containers. Every Setup overload resets the panel
 * first, writes the title and icon from its source, fills the data through FillContainerData, and
 * forces a layout rebuild. Ingredient rows and stacked fill images come from fixed pools set in
 * the inspector and are not created at runtime. They are hidden on Awake and on each reset, then
 * enabled only as needed.
 */
using MELRALIX;
using MELRALIX.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Vehicles;

namespace Dalmelix.UI.Interaction
{
    public class FluidContainerUI : MonoBehaviour
    {
        /// <summary>
        /// At most four ingredients get their own row, and any further ones are merged into one
        /// extra "others" row. Indexing therefore assumes the builder pool has at least five
        /// entries.
        /// </summary>
        private const int MAX_VISIBLE_BUILDERS = 4;

        [SerializeField]
        private TMP_Text m_Title;
        [SerializeField]
        private TMP_Text m_Amount;
        [SerializeField]
        private Image m_Icon;
        [SerializeField]
        private RectTransform m_MinIndicator;
        [SerializeField]
        private RectTransform m_MaxIndicator;
        
        [Space, SerializeField]
        private LocalizedString m_OthersLabel;
        [SerializeField]
        private LocalizedString m_AmountLabel;
        /// <summary>
        /// Stacked fill images, enabled per ingredient from the end of the list towards index 0;
        /// index 0 is used for the "others" total.
        /// </summary>
        [SerializeField]
        private List<Image> m_PropertiesPool;
        [SerializeField]
        private List<FluidBuilderUI> m_FluidBuildersPool;

        private void Awake()
        {
            ReturnAll();
        }

        public void Setup(string title, Sprite icon, FluidContainerBehaviour container)
        {
            this.ResetPanel();
            m_Title.text = title;
            m_Icon.sprite = icon;
            this.FillContainerData(container);
            RebuildLayout();
        }

        public void Setup(FluidContainerTool container)
        {
            this.ResetPanel();
            m_Title.text = container.Title;
            m_Icon.sprite = container.Icon;
            this.FillContainerData(container.Container);
            RebuildLayout();
        }

        public void Setup(CarFluidContainer container)
        {
            this.ResetPanel();
            m_Title.text = container.Title;
            m_Icon.sprite = container.Icon;
            this.FillContainerData(container.Container);
            this.ShowContainerMinMax(container.AmountRage);
            RebuildLayout();
        }

        public void Setup(FlowingOutBehaviour flowingOut)
        {
            this.ResetPanel();

            // A source without a container leaves the panel blank after the reset and skips the
            // layout rebuild.
            if (flowingOut.FluidContainer != null)
            {
                m_Title.text = flowingOut.Title;
                this.FillContainerData(flowingOut.FluidContainer);

                // When the container belongs to a car fluid container, its icon and range markers
                // are used instead of the source's own icon.
                if (flowingOut.FluidContainer is FluidContainerBehaviour container && container.TryGetComponent<CarFluidContainer>(out var carFluidContainer))
                {
                    m_Icon.sprite = carFluidContainer.Icon;
                    this.ShowContainerMinMax(carFluidContainer.AmountRage);
                }
                else
                {
                    m_Icon.sprite = flowingOut.Icon;
                }
                
                RebuildLayout();
            }
        }

        public void Setup(PourInBehaviour pourIn)
        {
            this.ResetPanel();
            m_Title.text = pourIn.Title;
            m_Icon.sprite = pourIn.Icon;
            this.FillContainerData(pourIn.Container);
            RebuildLayout();
        }

        private void FillContainerData(IFluidContainer container)
        {
            // Amount and capacity are divided by 1000 and printed with two decimals, so 2500 of
            // 4000 passes "2.50" and "4.00" as the label arguments.
            m_Amount.text = m_AmountLabel.GetLocalizedString((container.Amount / 1000f).ToString("F2"),
                                                             (container.Capacity / 1000f).ToString("F2"));

            var fluid = container.Fluid;
            // Sorted largest first, so the visible rows are the biggest shares.
            var builders = fluid.Builders.OrderByDescending(x => x.Amount).ToList();
            int builderIndex = 0;
            float extractedBuildersAmount = 0f;
            float properiesFillSum = 0f;

            for (int i = 0; i < builders.Count; ++i)
            {
                var builder = builders[i];

                var builderUI = m_FluidBuildersPool[builderIndex++];
                builderUI.gameObject.SetActive(true);
                builderUI.SetName(builder.FluidData.ShopName);
                // Each row shows its share of the total fluid; 300 of 1200, for example, gives
                // 25%.
                builderUI.SetPercent(Mathf.Clamp01(builder.Amount / fluid.Amount));
                builderUI.SetColor(builder.FluidData.Color);
                extractedBuildersAmount += builder.Amount;

                // builderIndex has already been incremented, so the first ingredient uses the
                // second-to-last image, the next one the image before it, and so on. With six
                // images, four ingredients land on indices 4, 3, 2 and 1.
                var propertyUI = m_PropertiesPool[m_PropertiesPool.Count - (builderIndex + 1)];
                propertyUI.enabled = true;
                propertyUI.color = builder.FluidData.Color;
                properiesFillSum += Mathf.Clamp01(builder.Amount / container.Capacity);
                // Fills are cumulative against capacity, so each image covers its own ingredient
                // plus every larger one before it. With capacity 1000 and ingredients of 300 and
                // 200, the images fill to 0.3 and 0.5.
                propertyUI.fillAmount = properiesFillSum;

                if (builderIndex == MAX_VISIBLE_BUILDERS)
                    break;
            }

            // Only reached when the loop stopped at four rows with ingredients still left.
            if (builderIndex < builders.Count)
            {
                var builderUI = m_FluidBuildersPool[builderIndex++];
                builderUI.gameObject.SetActive(true);
                builderUI.SetName(m_OthersLabel.GetLocalizedString());
                // Shows the remaining share: with 1200 in total and 1000 in the visible rows, this
                // shows 17%.
                builderUI.SetPercent((fluid.Amount - extractedBuildersAmount) / fluid.Amount);
                builderUI.SetColor(Color.white);

                var propertyUI = m_PropertiesPool[0];
                propertyUI.enabled = true;
                propertyUI.color = Color.white;
                // The others image fills to the full fluid level, so the part beyond the
                // cumulative fills of the visible rows shows the leftover ingredients.
                propertyUI.fillAmount = Mathf.Clamp01(fluid.Amount / container.Capacity);
            }
        }

        private void ShowContainerMinMax(ScriptableValueRange range)
        {
            var value = range.Value;
            // Greater shows only the lower marker, at PerfectValue. Lower shows only the upper
            // marker. Between shows both, at PerfectRange. Any other mode shows none. Mathf.Lerp
            // clamps its fraction to 0..1, so Min 0, Max 1 and PerfectValue 0.7 place the marker
            // at 0.7.
            switch (value.Direction)
            {
                default:
                    break;
                case ValueRange.Mode.Greater:
                    m_MinIndicator.gameObject.SetActive(true);
                    this.SetNormalizedPosition(m_MinIndicator, Mathf.Lerp(value.Min, value.Max, value.PerfectValue));
                    break;
                case ValueRange.Mode.Lower:
                    m_MaxIndicator.gameObject.SetActive(true);
                    this.SetNormalizedPosition(m_MaxIndicator, Mathf.Lerp(value.Min, value.Max, value.PerfectValue));
                    break;
                case ValueRange.Mode.Between:
                    m_MinIndicator.gameObject.SetActive(true);
                    m_MaxIndicator.gameObject.SetActive(true);
                    this.SetNormalizedPosition(m_MinIndicator, Mathf.Lerp(value.Min, value.Max, value.PerfectRange.x));
                    this.SetNormalizedPosition(m_MaxIndicator, Mathf.Lerp(value.Min, value.Max, value.PerfectRange.y));
                    break;
            }
        }

        private void SetNormalizedPosition(RectTransform rect, float value)
        {
            // The value becomes both horizontal anchors, so 0 pins the marker to the parent's left
            // edge and 1 to its right. Zeroing anchoredPosition removes any leftover offset.
            rect.anchorMin = new Vector2(value, rect.anchorMin.y);
            rect.anchorMax = new Vector2(value, rect.anchorMax.y);
            rect.anchoredPosition = Vector2.zero;
        }

        private void ResetPanel()
        {
            m_Title.text = string.Empty;
            m_Icon.sprite = null;
            this.ReturnAll();
            m_MinIndicator.gameObject.SetActive(false);
            m_MaxIndicator.gameObject.SetActive(false);
        }

        private void ReturnAll()
        {
            foreach (var item in m_FluidBuildersPool)
                item.gameObject.SetActive(false);

            foreach (var item in m_PropertiesPool)
                item.enabled = false;
        }

        private void RebuildLayout()
        {
            LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
        }
    }
}
