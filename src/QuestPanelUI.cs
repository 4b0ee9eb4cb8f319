/*
 * Shows the tracked quest's title and current stage text, and updates them from quest manager
 * events. Setup subscribes once the gameplay manager is initialized, either right away on
 * attachment or through its Initialized event. It then replays the quest already being tracked.
 * Changing the tracked quest moves the stage-progress subscription from the old quest to the new
 * one. OnDetachment removes each of these subscriptions.
 */
using System.Collections;
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.UI.Quests;
using PolymindGames.Localization;
using PolymindGames.UISystem;
using TMPro;
using UnityEngine;

public class QuestPanelUI : PlayerUIBehaviour
{
    [SerializeField] private TMP_Text m_Title;
    [SerializeField] private TMP_Text m_Stage;
    [SerializeField] private QuestMarkIconUI m_QuestMarkIcon;
    [SerializeField] private PanelUI m_Panel;
    [SerializeField] private PanelUI m_StagePanel;

    private IQuestsManager m_QuestsManager;
    private QuestProgressData m_TrackedQuest;

    private bool m_StageVisible;

    protected override void OnAttachment()
    {
        if (GameplayManager.IsInitialized)
            Setup();
        else
            GameplayManager.Initialized += Setup;

    }

    protected override void OnDetachment()
    {
        // Covers detaching before initialization, when Setup is still waiting on the event.
        GameplayManager.Initialized -= Setup;

        if (m_QuestsManager != null)
        {
            m_QuestsManager.TrackedQuestChanged -= OnTrackedQuestChanged;
            m_QuestsManager.QuestCompleted -= OnQuestCompleted;
            m_QuestsManager.StageStarted -= OnStageStarted;
        }
        if (m_TrackedQuest != null)
        {
            m_TrackedQuest.StageProgressUpdated -= UpdateStageDescription;
            m_TrackedQuest = null;
        }
        m_QuestsManager = null;
    }

    private void Setup()
    {
        // Setup unsubscribes itself so it runs once per attachment.
        GameplayManager.Initialized -= Setup;

        m_QuestsManager = GameplayManager.GetManager<IQuestsManager>();
        m_QuestsManager.TrackedQuestChanged += OnTrackedQuestChanged;
        m_QuestsManager.QuestCompleted += OnQuestCompleted;
        m_QuestsManager.StageStarted += OnStageStarted;

        QuestProgressData trackedQuest = m_QuestsManager.GetTrackedQuest();
        if (trackedQuest != null) 
        {
            OnTrackedQuestChanged(trackedQuest);
            OnStageStarted(trackedQuest.Stage);
        }

    }


    private void OnTrackedQuestChanged(QuestProgressData trackedQuest)
    {
        // Unhooks the previous quest so its progress updates stop rewriting the stage text.
        if (m_TrackedQuest != null)
        {
            m_TrackedQuest.StageProgressUpdated -= UpdateStageDescription;
        }

        m_TrackedQuest = trackedQuest;
        if (m_TrackedQuest != null)
        {
            m_Title.text = m_TrackedQuest.Quest.Title;
            if (m_TrackedQuest.Stage != null)
                OnStageStarted(m_TrackedQuest.Stage);
            m_TrackedQuest.StageProgressUpdated += UpdateStageDescription;
            m_QuestMarkIcon.Set(trackedQuest.Quest);
            m_Panel.Show(true);
        }
        else
            m_Panel.Show(false);
    }

    private void OnQuestCompleted(Quest quest)
    {
        // The panel hides only when the completed quest is the tracked one.
        if (m_TrackedQuest != null && m_TrackedQuest.Quest == quest)
        {
            m_Panel.Show(false);
        }
    }

    private void OnStageStarted(QuestStage stage)
    {
        // Stage events for any quest other than the tracked one's current stage are ignored.
        if (m_TrackedQuest != null && m_TrackedQuest.Stage == stage)
        {
            if (m_StageVisible)
                StartCoroutine(SwitchStage(stage));
            else
            {
                UpdateStageDescription();
                m_StagePanel.Show(true);
            }
        }
    }

    private void UpdateStageDescription()
    {
        if (m_TrackedQuest == null)
            return;

        StageProgress progress = m_TrackedQuest.GetStageProgress();

        // The stage title is a format string with {0} as the completed count and {1} as the total;
        // "Collect {0}/{1}" with 2 of 5 done becomes "Collect 2/5".
        m_Stage.text = string.Format(m_TrackedQuest.Stage.Title, progress.Completed, progress.Total);
    }
    
    protected override void OnLocaleChanged()
    {
        // A hidden panel skips relocalization; its text is rewritten the next time a tracked-quest
        // change shows it.
        if (!m_Panel.IsVisible)
            return;

        if (m_TrackedQuest != null)
        {
            if (m_TrackedQuest.Quest != null)
                m_Title.text = m_TrackedQuest.Quest.Title;
            if (m_TrackedQuest.Stage != null)
                UpdateStageDescription();
        }
    }

    private IEnumerator SwitchTrackedQuest(QuestProgressData progress)
    {
        m_Panel.Show(false);
        if (progress.Stage == null)
            m_StagePanel.Show(false);

        yield return new WaitForSeconds(0.35f);
        m_Title.text = progress.Quest.Title;
        if (progress.Stage != null)
            m_Stage.text = progress.Stage.Title;
        m_Panel.Show(true);
    }

    private IEnumerator SwitchStage(QuestStage stage)
    {
        m_StagePanel.Show(false);
        yield return new WaitForSeconds(0.35f);
        m_Stage.text = stage.Title;
        m_StagePanel.Show(true);
    }
}
