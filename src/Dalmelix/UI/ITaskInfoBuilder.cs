/*
 * Base asset that turns one task into a UI row. IsValid decides whether this builder handles the
 * task. Build skips a null task, then RegisterTask instantiates the prefab, fills its text from
 * the overridable GetDescription and hands the row to the JobInfoBuilder under the task's group.
 */
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.UI
{
    public abstract class ITaskInfoBuilder : ScriptableObject
    {   
        [SerializeField]
        private GameObject m_TaskPrefab;

        public abstract bool IsValid(Task task);

        public virtual void Build(Task task, RectTransform content, JobInfoBuilder builder)
        {
            if (task is null)
            {
                return;
            }

            RegisterTask(task, content, builder);
        }

        protected virtual void RegisterTask(Task task, RectTransform content, JobInfoBuilder builder)
        {
            // Passing false keeps the prefab's local position and scale, so the layout under
            // content places the row.
            var taskInfo = Instantiate(m_TaskPrefab, content, false);
            taskInfo.GetComponentInChildren<TMPro.TMP_Text>().text = GetDescription(task);
            builder.RegisterTask(task.Group, taskInfo);
        }

        protected virtual string GetDescription(Task task)
        {
            return task.Description;
        }
    }
}
