/*
 * Lays out a job's task info panels in a content rect, grouped by task group. For each task, Build
 * takes the first entry of m_Builders whose IsValid accepts it, or else m_DefaultBuilder, and
 * skips the task if that is null. The chosen builder calls back RegisterTask, which needs
 * m_Content from Build and spawns a group's layout when that group gets its first panel. Setup
 * then orders the children.
 */
using System.Collections.Generic;
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.UI
{
	[CreateAssetMenu(menuName = "UI/Builders/Crate Job Info Builder")]
	public class JobInfoBuilder : ScriptableObject
	{
		[SerializeField] private GameObject m_GroupSeparator;
		[SerializeField] private ITaskInfoBuilder m_DefaultBuilder;
		[SerializeField] private List<ITaskInfoBuilder> m_Builders;

		private readonly List<GroupInfoData> m_Groups = new();
		private Job m_Job;
		private RectTransform m_Content;

		public virtual void Build(Job job, RectTransform content)
		{
			m_Job = job;
			m_Content = content;
			m_Groups.Clear();

			foreach (Task task in job.Tasks)
			{
				ITaskInfoBuilder builder = FindBuilder(task);
				if (builder != null)
					builder.Build(task, content, this);
			}
			Setup();
		}
		public void RegisterTask(TaskGroup group, GameObject taskInfo)
		{
			GroupInfoData data = m_Groups.Find(x => x.Group == group);
			if (data == null)
			{
				LayoutGroupUI layout = group.Spawn(m_Content);
				data = new GroupInfoData(group, layout);
				m_Groups.Add(data);
			}
			data.AddPanel(taskInfo.GetComponent<RectTransform>());
		}
		public void Setup()
		{
			// Each group is placed as its layout, then its panels, then a new separator; groups
			// with 2 and 1 panels get indexes 0, 1-2, 3, then 4, 5, 6.
			int siblingIndex = 0;
			foreach (GroupInfoData jobGroup in m_Groups)
			{
				jobGroup.LayoutGroup.GetComponent<RectTransform>().SetSiblingIndex(siblingIndex++);
				foreach (RectTransform panel in jobGroup.Panels)
					panel.SetSiblingIndex(siblingIndex++);

				var childObject = Instantiate(m_GroupSeparator, m_Content);
				childObject.transform.SetSiblingIndex(siblingIndex++);
			}
		}

		private ITaskInfoBuilder FindBuilder(Task task)
		{
			foreach (ITaskInfoBuilder builder in m_Builders)
			{
				if (builder.IsValid(task))
					return builder;
			}
			return m_DefaultBuilder;
		}

		private void SetupBuilders() {}
	}
}
