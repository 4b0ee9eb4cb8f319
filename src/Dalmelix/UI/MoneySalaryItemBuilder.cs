/*
 * Handles money salaries only. Build instantiates the prefab under the parent and writes the
 * amount into its first text through the localized currency format. It returns null for any other
 * salary kind.
 */
using Dalmelix.Jobs;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "Gameplay/Salary/Create Money Item Builder")]
    public class MoneySalaryItemBuilder : ISalaryItemBuilder
    {
        [SerializeField]
        private GameObject _prefab;
        
        [SerializeField]
        private LocalizedString _currencyFormat;

        public override bool IsValid(ISalary salary)
        {
            return salary is MoneySalary;
        }
    
        public override GameObject Build(ISalary salary, RectTransform parent)
        {
            if (salary is MoneySalary moneySalary)
            {
                GameObject instance = Instantiate(_prefab, parent);
                // The amount is passed as the argument of the localized format string.
                instance.GetComponentInChildren<TMPro.TMP_Text>().text = _currencyFormat.GetLocalizedString(moneySalary.Amount);
                return instance;
            }
            return null;
        }
    }
}
