/*
 * Lists a salary's items. Setup destroys the existing children and asks the items builder for one
 * view per item. A locale change re-runs Setup with the stored data, so the localized views are
 * rebuilt.
 */
using Dalmelix.Jobs;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace Dalmelix.UI
{
    public class SalaryUI : UIMonoBehaviour
    {
        [SerializeField]
        private RectTransform _contentRect;

        [SerializeField]
        private SalaryItemsBuilder _itemsBuilder;

        private SalaryData _salaryData;
        
        public void Setup(SalaryData salary)
        {
            _salaryData = salary;
            for (int i = _contentRect.childCount - 1; i >= 0; i--)
            {
                Destroy(_contentRect.GetChild(i).gameObject);
            }
            
            foreach (var item in salary.Items)
            {
                // An item that no builder accepts produces no view and is skipped.
                _itemsBuilder.Build(item, _contentRect);
            }
        }

        protected override void OnLocaleChanged()
        {
            if (_salaryData == null)
            {
                return;
            }
            
            Setup(_salaryData);
        }
    }
}
