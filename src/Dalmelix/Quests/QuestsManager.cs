/*
 * Runs the quest flow. A quest is activated once by unique ID and is optionally started after UI
 * and delay waits. It then advances stage by stage as conditions are reported complete, and on
 * completion its salary is applied. Each accepted quest has a QuestProgressData, and one of them
 * can be tracked; quest marks are switched on through the ActiveQuestMarks set for the tracked
 * stage and by the marks' own Setup. LoadState swaps in saved collections and reapplies marks and
 * tracking once loading finishes.
 */
using Dalmelix.Managers;
using MELRALIX;
using MELRALIX.Audio;
using MELRALIX.Extensions;
using ScriptableObjectArchitecture;
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using System.Collections.Generic;
using Dalmelix.UI;
using Dalmelix.Quests.Conditions;
using Dalmelix.Tutorials;

namespace Dalmelix.Quests
{
    public class QuestsManager : MonoBehaviour, IQuestsManager
    {
        [Header("Variables")]
        [SerializeField] private FloatVariable _initialSpawnVariable;
        [SerializeField] private FloatVariable _questSpawnDelay;

        [Header("Audio")]
        [SerializeField] private AudioReference _questAcceptedAudio;
        [SerializeField] private AudioReference _questStageCompletedAudio;

        [SerializeField] private List<Quest> _initialQuests = new List<Quest>();

        /// <summary>
        /// Filled by Setup with every Quest in the database. The FindRelatedQuest lookups return
        /// null before that, or when nothing matches.
        /// </summary>
        private List<Quest> _questsCache = new List<Quest>();
        private GameObject _triggersHolder = null;
        private QuestProgressData _trackedQuestProgress = null;
        private IDialoguesManager _dialoguesManager = null;
        private ITutorialsManager _tutorialsManager = null;

        public HashSet<string> ActivatedQuests { get; set; } = new HashSet<string>();
        public List<QuestProgressData> AcceptedQuests { get; set; } = new List<QuestProgressData>();
        public List<string> CompletedQuests { get; set; } = new List<string>();
        /// <summary>
        /// Holds the unique IDs of marks, not the mark objects. ActivateQuestMark and
        /// DeactivateQuestMark raise their events only when this set actually changes.
        /// </summary>
        public HashSet<string> ActiveQuestMarks { get; set; } = new HashSet<string>();
        public bool HasTrackedQuest => this._trackedQuestProgress != null;
        public IEnumerable<QuestProgressData> GetAcceptedQuests() => this.AcceptedQuests;
        public QuestProgressData GetTrackedQuest() => this._trackedQuestProgress;

        /// <summary>
        /// Searches only each quest's remaining conditions, so a condition that is already
        /// completed, or that belongs to a stage not yet reached, finds nothing.
        /// </summary>
        public QuestProgressData GetQuestByCondition(StageCondition condition)
        {
            foreach (QuestProgressData quest in GetAcceptedQuests()) {
                if (quest.HasCondition(condition))
                    return quest;
            }
            return null;
        }

        public void Setup()
        {
            this._tutorialsManager = GameplayManager.GetManager<ITutorialsManager>();
            this._dialoguesManager = GameplayManager.GetManager<IDialoguesManager>();

            this._triggersHolder = new GameObject("_TriggersHolder");
            this._triggersHolder.transform.SetParent(this.transform, false);

            this._questsCache = MELRALIX.Game.Instance.Database.Scriptables.GetAll<Quest>().ToList();

            // During a load, the initial quests are not requested here. Otherwise
            // InitializeFirstQuest is scheduled with _initialSpawnVariable's value.
            if (!GameplayManager.IsLoading) {
                this.InvokeAction(_initialSpawnVariable.Value, InitializeFirstQuest);
            }
        }

        public Quest FindRelatedQuest(QuestStage stage)
        {
            // Matches against the quest assets' stage lists rather than accepted progress, so it
            // also finds quests that have not started.
            return this._questsCache.Find(x => x.Stages.Contains(stage));
        }

        public Quest FindRelatedQuest(StageCondition condition)
        {
            return this._questsCache.Find(
                quest => quest.Stages.Any(
                    stage => stage.Conditions.Contains(condition)
                )
            );
        }

        public Quest FindRelatedQuest(QuestMark questMark)
        {
            return this._questsCache.Find(
                quest => quest.Stages.Any(
                    stage => stage.Questmarks.Contains(questMark)
                )
            );
        }

        public void RequestQuestActivation(Quest quest)
        {
            // HashSet.Add returns false for an ID already present, so the event and the auto-start
            // happen at most once per quest.
            if (!this.ActivatedQuests.Add(quest.UniqueID))
                return;

            this.QuestActivateRequested?.Invoke(quest);

            // A quest that does not start on activation only raises QuestActivateRequested here.
            if (quest.StartOnActivation) {
                this.StartCoroutine(StartActivatedQuest(quest));
            }
        }

        public void RequestQuestConditionCompleted(StageCondition condition)
        {
            // Every accepted quest that holds the condition loses it, so one report can finish
            // stages in several quests in the same call.
            for (int i = this.AcceptedQuests.Count - 1; i >= 0; i--) {
                var questProgress = this.AcceptedQuests[i];

                // Removal must succeed first. A quest that never had the condition, or whose stage
                // is already empty, is not completed a second time.
                if (questProgress.OnConditionCompleted(condition) && questProgress.IsStageCompleted) {
                    this.CompleteStage(questProgress);
                }
            }
        }

        public List<string> GetCompletedQuestsIDs()
        {
            return this.CompletedQuests;
        }

        public void StartQuest(Quest quest, bool track = true)
        {
            var questProgress = new QuestProgressData(quest);
            this.AcceptedQuests.Add(questProgress);

            this.QuestStarted?.Invoke(quest);
            quest.Start();
            // QuestStarted and quest.Start run before the first stage is set up, so listeners see
            // the quest before StageStarted fires.
            SetupStage(questProgress, quest.GetFirstStage(), track);

            _questAcceptedAudio.Play(false, 1);
        }

        public void SetTrackedQuest(Quest quest)
        {
            // The previous stage's marks are deactivated before the switch.
            if (this._trackedQuestProgress != null) {
                foreach (var questmark in this._trackedQuestProgress.Stage.Questmarks) {
                    DeactivateQuestMark(questmark);
                }
            }

            // Passing null, or a quest that is not accepted, leaves nothing tracked, and
            // TrackedQuestChanged still fires with null.
            this._trackedQuestProgress = quest == null ? null : this.AcceptedQuests.Find(x => x.Quest == quest);

            if (this._trackedQuestProgress != null) {
                foreach (var questmark in this._trackedQuestProgress.Stage.Questmarks) {
                    ActivateQuestMark(questmark);
                }
            }


            this.TrackedQuestChanged?.Invoke(this._trackedQuestProgress);
        }

        public void SetQuestAdditionalData(StageCondition condition, string id, object value)
        {
            GetQuestByCondition(condition)?.SetAdditionalData(id, value);
        }

        private void InitializeFirstQuest()
        {
            foreach (var quest in _initialQuests) {
                RequestQuestActivation(quest);
            }
        }

        private void CompleteStage(QuestProgressData questProgress)
        {
            UnityEngine.Debug.Log("Stage Completed: " + questProgress.Stage.name);

            foreach (var questmark in questProgress.Stage.Questmarks) {
                DeactivateQuestMark(questmark);
            }

            var quest = questProgress.Quest;
            // AddLocker is paired with the RemoveLocker inside the delayed callback, so it covers
            // the span from stage completion to the next stage's setup.
            MELRALIX.Game.Instance.SaveManager.AddLocker(quest);

            this.StageCompleted?.Invoke(questProgress.Stage);

            // The next stage is deferred through InvokeActionFramesDelayed with a count of 1,
            // after StageCompleted listeners have already run.
            this.InvokeActionFramesDelayed(1, () =>
            {
                this.SetupNextStage(questProgress);
                MELRALIX.Game.Instance.SaveManager.RemoveLocker(quest);
            });
        }

        private void SetupNextStage(QuestProgressData questProgress)
        {
            Debug.Log("Preparing on next stage");

            // On the last stage the quest completes instead, so the stage-completed sound plays
            // only between stages.
            if (questProgress.Quest.IsLastStage(questProgress.Stage)) {
                CompleteQuest(questProgress);
                return;
            }

            SetupStage(questProgress, questProgress.Quest.GetNextStage(questProgress.Stage));
            _questStageCompletedAudio.Play(false, 1);
        }

        private void SetupStage(QuestProgressData questProgress, QuestStage stage, bool track = true)
        {
            questProgress.SetupStage(stage);

            foreach (QuestMark questmark in questProgress.Stage.Questmarks) {
                // Null entries in the mark list are skipped. Each mark's Setup receives this
                // manager, and a SceneQuestMark activates itself there even when its quest is
                // untracked.
                if (questmark) questmark.Setup(this);
            }

            if (questProgress.Stage.Tutorial != null) {
                this._tutorialsManager.SpawnTutorial(questProgress.Stage.Tutorial);
            }

            if (questProgress.Stage.Dialogue != null)
                this._dialoguesManager.Show(questProgress.Stage.Dialogue);

            this.StageStarted?.Invoke(questProgress.Stage);

            // Setting up a stage makes its quest the tracked one, unless started untracked.
            if (track && this._trackedQuestProgress != questProgress) {
                // When a stage advances within the already tracked quest, this call is skipped, so
                // that stage's marks come only from their own Setup.
                this.SetTrackedQuest(questProgress.Quest);
            }

            Debug.Log("Setup stage of quest: " + stage.name);
        }

        private void CompleteQuest(QuestProgressData questProgress)
        {
            Debug.Log("Quest Completed: " + questProgress.Quest.name);
            // Appended in completion order.
            CompletedQuests.Add(questProgress.Quest.UniqueID);
            AcceptedQuests.Remove(questProgress);

            // Currency audio is locked under this object's name while the salary is applied, and
            // the unlock is guarded by the same lookup result.
            if (GameplayManager.TryGetManager<ICurrencyManager>(out var currencyManager))
                currencyManager.LockAudio(this.gameObject.name);

            // The salary receives the data gathered through SetQuestAdditionalData while the quest
            // ran.
            questProgress.Quest.Salary.Apply(questProgress.AdditionalData);

            if (currencyManager != null)
                currencyManager.UnlockAudio(this.gameObject.name);

            QuestCompletedUI.Show(questProgress.Quest);

            this.QuestCompleted?.Invoke(questProgress.Quest);

            // TrackNextQuest is scheduled with a 0.1 delay value, after the QuestCompleted
            // listeners have run.
            this.InvokeAction(0.1f, TrackNextQuest);
        }

        private void TrackNextQuest()
        {
            if (this.AcceptedQuests.Count == 0) {
                this.SetTrackedQuest(null);
                return;
            }

            // Prefers the first storyline quest in AcceptedQuests order and otherwise takes the
            // oldest accepted quest. For example, with side A, story B and side C accepted, B is
            // tracked.
            var storyline = this.AcceptedQuests.Find(x => x.Quest.IsStoryline);

            if (storyline != null) {
                this.SetTrackedQuest(storyline.Quest);
            } else {
                this.SetTrackedQuest(this.AcceptedQuests[0].Quest);
            }
        }

        private IEnumerator StartActivatedQuest(Quest quest)
        {
            if (quest == null)
                yield break;

            // The locker spans both waits and StartQuest, and is released once StartQuest returns.
            MELRALIX.Game.Instance.SaveManager.AddLocker(quest);
            yield return WaitForUIHide();
            yield return new WaitForSeconds(_questSpawnDelay.Value);
            StartQuest(quest);
            MELRALIX.Game.Instance.SaveManager.RemoveLocker(quest);
        }

        private IEnumerator WaitForUIHide()
        {
            // A fixed 0.1 second wait comes first. After that, QuestCompletedUI.IsReadyToShow is
            // polled once per frame.
            yield return new WaitForSeconds(0.1f);

            while (!QuestCompletedUI.IsReadyToShow) {
                yield return null;
            }
        }

        /// <summary>
        /// True for marks in ActiveQuestMarks, which the tracked stage and the mark calls fill.
        /// </summary>
        public bool IsMarkActive(QuestMark identifier) => identifier && this.ActiveQuestMarks.Contains(identifier.UniqueID);

        public void ActivateQuestMark(QuestMark identifier)
        {
            // Unity's implicit bool is false both for null and for destroyed objects, so both are
            // ignored.
            if (!identifier)
                return;

            if (this.ActiveQuestMarks.Add(identifier.UniqueID)) {
                Debug.Log("<color=yellow>Activating quest mark: " + identifier.name + "</color>");
                this.QuestMarkActivated?.Invoke(identifier);
            }
        }

        public void DeactivateQuestMark(QuestMark identifier)
        {
            if (!identifier)
                return;

            if (this.ActiveQuestMarks.Remove(identifier.UniqueID)) {
                Debug.Log("<color=yellow>Deactivating quest mark: " + identifier.name + "</color>");
                this.QuestMarkDeactivated?.Invoke(identifier);
            }
        }

        /// <summary>
        /// The passed collections replace the current ones by reference. ActiveQuestMarks itself is
        /// not replaced; the saved mark IDs are applied later through ActivateQuestMark, so the
        /// matching events fire.
        /// </summary>
        public void LoadState(List<QuestProgressData> activeQuests, HashSet<string> activeQuestMarks, HashSet<string> activatedQuests, List<string> completedQuests, Quest trackedQuest)
        {
            this.AcceptedQuests = activeQuests;
            this.ActivatedQuests = activatedQuests;
            this.CompletedQuests = completedQuests;

            // Mark activation and tracking wait for LoadingFinished, and IDs with no QuestMark in
            // the database are skipped. This handler is added on every call and is not removed
            // here.
            GameplayManager.LoadingFinished += () =>
            {
                foreach (var identifier in activeQuestMarks) {
                    if (MELRALIX.Game.Instance.Database.Scriptables.TryGet<QuestMark>(identifier, out var questmark)) {
                        ActivateQuestMark(questmark);
                    }
                }

                if (trackedQuest != null)
                    this.SetTrackedQuest(trackedQuest);
            };
        }

        public event UnityAction<Quest> QuestStarted;
        public event UnityAction<Quest> QuestCompleted;
        public event UnityAction<QuestStage> StageStarted;
        public event UnityAction<QuestStage> StageCompleted;
        public event UnityAction<QuestMark> QuestMarkActivated;
        public event UnityAction<QuestMark> QuestMarkDeactivated;
        public event UnityAction<QuestProgressData> TrackedQuestChanged;
        public event UnityAction<Quest> QuestActivateRequested;
    }
}
