/*
 * Empty asset; quest stages and triggers match conditions by this asset reference.
 */
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [CreateAssetMenu(menuName = "Gameplay/Quests/Create Stage Condition")]
    public class StageCondition : UniqueScriptableObject
    {
    }
}
