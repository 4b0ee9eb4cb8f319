/*
 * Base asset for one salary item view: IsValid says whether it handles a given salary kind, and
 * Build instantiates that view under a parent.
 */
using Dalmelix.Jobs;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Dalmelix.UI
{
    public abstract class ISalaryItemBuilder : ScriptableObject
    {        
        public abstract bool IsValid(ISalary salary);
        public abstract GameObject Build(ISalary salary, RectTransform parent);
    }
}
