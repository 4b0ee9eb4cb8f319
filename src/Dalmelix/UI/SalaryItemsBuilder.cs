/*
 * For one salary item, picks the first builder in the list whose IsValid accepts it and returns
 * that builder's view. List order therefore decides precedence, and null is returned when no
 * builder matches.
 */
using System.Collections.Generic;
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "Gameplay/Salary/Create Salary Builder")]
    public class SalaryItemsBuilder : ScriptableObject
    {
        [SerializeField]
        private List<ISalaryItemBuilder> _builders = new List<ISalaryItemBuilder>();
        
        public GameObject Build(ISalary salaryItem, RectTransform contentRect)
        {
            foreach (var builder in _builders)
            {
                if (builder.IsValid(salaryItem))
                {
                    return builder.Build(salaryItem, contentRect);
                }
            }

            return null;
        }
    }
}
