/*
 * Salary rule: Setup, Apply with a string-keyed data dictionary, and OnValidate, which receives
 * the root ScriptableObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Jobs
{
    public interface ISalary
    {
        void Setup();
        void Apply(Dictionary<string, object> data);
        void OnValidate(ScriptableObject root);
    }
}
