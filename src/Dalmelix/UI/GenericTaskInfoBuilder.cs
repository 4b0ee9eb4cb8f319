/*
 * Task info builder whose IsValid accepts every task, so it renders any task with the inherited
 * prefab and description.
 */
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.UI
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Tasks Info Builders/Generic Task Info")]
    public class GenericTaskInfoBuilder : ITaskInfoBuilder
    {
        public override bool IsValid(Task task)
        {
            return true;
        }
    }
}
