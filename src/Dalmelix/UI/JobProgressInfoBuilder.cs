/*
 * Builds the progress view of a job: one tracker panel per task tracker plus any custom panels,
 * grouped by task group inside a content rect. GetBuilder hands out a new JobProgressBuilder on
 * each call, so group lists are never shared between views. The three step interfaces force the
 * call order: trackers, content, optional custom panels, then Build. Build creates and registers
 * tracker panels, then custom panels, orders the content's children per group as layout, panels,
 * separator, and returns the panels in that order.
 */
using System.Collections.Generic;
using Dalmelix.Jobs;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.UI;
using Task = Dalmelix.Jobs.Task;

namespace Dalmelix.UI
{
	[CreateAssetMenu(menuName = "UI/Builders/Crate Job Progress Info Builder")]
	public class JobProgressInfoBuilder : ScriptableObject
	{
		[SerializeField] private GameObject m_GroupSeparator;
		[SerializeField] private TaskTrackerUI m_TaskTrackerPrefab;
		[SerializeField] private bool m_UseLayout;

		public ITasksTrackersBuilder GetBuilder() => new JobProgressBuilder(m_GroupSeparator, m_TaskTrackerPrefab, m_UseLayout);

		public interface ITasksTrackersBuilder
		{
			ITasksContentBuilder SetTasksTrackers(IEnumerable<ITaskTracker> taskTrackers);
		}

		public interface ITasksContentBuilder
		{
			IJobProgressInfoBuilder SetContent(RectTransform content);
		}

		public interface IJobProgressInfoBuilder
		{
			IJobProgressInfoBuilder AddCustomPanel(TaskGroup group, RectTransform panel);
			IEnumerable<RectTransform> Build();
		}

		public class JobProgressBuilder : ITasksTrackersBuilder, ITasksContentBuilder, IJobProgressInfoBuilder
		{
			private readonly GameObject m_GroupSeparator;
			private readonly TaskTrackerUI m_TaskTrackerPrefab;
			private readonly bool m_UseLayout;

			private RectTransform m_Content;
			private IEnumerable<ITaskTracker> m_Trackers;
			/// <summary>
			/// Custom panels are held until Build so they register after the trackers; a custom
			/// panel whose group no tracker uses puts that group last.
			/// </summary>
			private readonly List<(TaskGroup, RectTransform)> m_CustomPanels = new();
			private readonly List<GroupInfoData> m_Groups = new();

			public JobProgressBuilder(GameObject groupSeparator, TaskTrackerUI taskTrackerPrefab, bool useLayout)
			{
				m_GroupSeparator = groupSeparator;
				m_TaskTrackerPrefab = taskTrackerPrefab;
				m_UseLayout = useLayout;
			}

			public IJobProgressInfoBuilder AddCustomPanel(TaskGroup group, RectTransform panel)
			{
				m_CustomPanels.Add((group, panel));
				return this;
			}
			public IEnumerable<RectTransform> Build()
			{
				SetupTasksPanel(m_Trackers, m_Content);
				SetupCustomPanels();
				Setup();

				// The result lists tracker and custom panels only, not group layouts or
				// separators.
				List<RectTransform> panels = new();
				foreach (GroupInfoData group in m_Groups)
					panels.AddRange(group.Panels);

				return panels;
			}
			public IJobProgressInfoBuilder SetContent(RectTransform content)
			{
				m_Content = content;
				return this;
			}
			public ITasksContentBuilder SetTasksTrackers(IEnumerable<ITaskTracker> taskTrackers)
			{
				m_Trackers = taskTrackers;
				return this;
			}

			private void SetupCustomPanels()
			{
				foreach ((TaskGroup group, RectTransform panel) in m_CustomPanels)
				{
					RegisterPanel(group, panel);
				}
			}
			private void SetupTasksPanel(IEnumerable<ITaskTracker> trackers, RectTransform content)
			{
				foreach (ITaskTracker tracker in trackers)
				{
					TaskTrackerUI trackerInfo = GameObject.Instantiate(m_TaskTrackerPrefab, content);
					// Each tracker is stretched to the content's width with the height delta left
					// at zero, e.g. content 400 wide gives sizeDelta (400, 0).
					if (m_UseLayout && trackerInfo.transform is RectTransform rectTransform)
						rectTransform.sizeDelta = new Vector2(content.rect.width, 0);

					trackerInfo.Setup(tracker);
					RegisterPanel(tracker.Task.Group, trackerInfo.GetComponent<RectTransform>());
				}
			}
			/// <summary>
			/// Groups keep the order of their first panel; the first panel of a group spawns its
			/// layout into m_Content, so SetContent must have run.
			/// </summary>
			private void RegisterPanel(TaskGroup group, RectTransform taskTracker)
			{
				GroupInfoData data = m_Groups.Find(x => x.Group == group);
				if (data == null)
				{
					LayoutGroupUI layout = group.Spawn(m_Content);
					data = new GroupInfoData(group, layout);
					m_Groups.Add(data);
				}
				data.AddPanel(taskTracker);
			}
			private void Setup()
			{
				// Indexes run from 0 across all groups, so every placed layout, panel and
				// separator comes before any other child of the content.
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
		}
	}
}
