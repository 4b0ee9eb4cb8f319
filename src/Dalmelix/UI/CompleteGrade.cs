/*
 * Four completion grades: Perfect, Good, Tragedy and Caceled.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Framework.UI;

namespace Dalmelix.UI

{
    public enum CompleteGrade
    {
        Perfect,
        Good,
        Tragedy,
        Caceled
    }
}
