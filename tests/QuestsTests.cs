using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.Quests.Conditions;
using Dalmelix.Quests.Speeches;
using Dalmelix.Tutorials;
using Dalmelix.UI;
using Dalmelix.UI.Speeches;
using IngameDebugConsole;
using MELRALIX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using Xunit;

namespace Tests
{
    public class QuestsTests
    {
        private static QuestsManager Quests => (QuestsManager)GameplayManager.GetManager<IQuestsManager>();

        private static T Asset<T>(string id) where T : class => Game.Instance.Database.Scriptables.Get<T>(id);

        private static FieldInfo FieldOf(System.Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            return null;
        }

        private static T Get<T>(object target, string field) => (T)FieldOf(target.GetType(), field).GetValue(target);

        private static void Set(object target, string field, object value) => FieldOf(target.GetType(), field).SetValue(target, value);

        private static string Text(object ui, string field) => Get<TMP_Text>(ui, field).text;

        private static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);

        // The room's initial quest starts about 9.1 s in; the first-job quest is then started from the console.
        private static QuestsManager StartFirstJob()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            DebugLogConsole.ExecuteCommand("quest_activate quest_first_job");
            TestGame.Seconds(1.5f);
            return Quests;
        }

        [Fact]
        public void Activate_InitialQuestStartsWithItsMarkAndTutorial()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);

            Assert.Equal("quest_welcome", Quests.GetTrackedQuest().Quest.name);
            Assert.Equal("stage_welcome_talk", Quests.GetTrackedQuest().Stage.name);
            Assert.Contains("mark_mechanic", Quests.ActiveQuestMarks);
            Assert.Equal("tutorial_welcome", ((TutorialsManager)GameplayManager.GetManager<ITutorialsManager>()).CurrentTutorial.name);
            Assert.Equal("Walk up to the mechanic and press the interaction key.", Text(Object.FindAnyObjectByType<TutorialPanelUI>(), "m_Message"));
        }

        [Fact]
        public void Track_PanelShowsTitleAndStageProgress_MarksFollowTheTrackedQuest()
        {
            var quests = StartFirstJob();
            var panel = Object.FindAnyObjectByType<QuestPanelUI>();

            Assert.Equal("quest_first_job", quests.GetTrackedQuest().Quest.name);
            Assert.DoesNotContain("mark_mechanic", quests.ActiveQuestMarks);
            Assert.Equal("The first customer", Text(panel, "m_Title"));
            Assert.Equal("Wait for a customer 0/1", Text(panel, "m_Stage"));

            quests.SetTrackedQuest(Asset<Quest>("quest_welcome"));

            Assert.Contains("mark_mechanic", quests.ActiveQuestMarks);
            Assert.Equal("Welcome to the workshop", Text(panel, "m_Title"));
        }

        [Fact]
        public void Advance_SpawnedJobThenStageDialogueMeetTheStagesThroughTheirTriggers()
        {
            var quests = StartFirstJob();
            var spawnTrigger = Object.FindObjectsByType<JobSpawnedConditionTrigger>(FindObjectsSortMode.None).Single();
            Assert.True(spawnTrigger.IsEnabled);

            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            TestGame.Frames(10);

            Assert.False(spawnTrigger.IsEnabled);
            Assert.Equal("stage_first_job_report", quests.GetTrackedQuest().Stage.name);
            Assert.True(Object.FindObjectsByType<DialogueCompletedConditionTrigger>(FindObjectsSortMode.None).Single().IsEnabled);

            TestGame.Seconds(3f);

            Assert.Contains("quest_first_job", quests.GetCompletedQuestsIDs());
        }

        [Fact]
        public void Complete_SkippedStagesPayTheSalaryShowThePopupAndTrackTheNextQuest()
        {
            var quests = StartFirstJob();
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;

            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);

            Assert.Contains("quest_first_job", quests.GetCompletedQuestsIDs());
            Assert.DoesNotContain(quests.GetAcceptedQuests(), p => p.Quest.name == "quest_first_job");
            Assert.Equal(money + 100, currency.Money);
            Assert.True(QuestCompletedUI.IsVisible);
            Assert.Equal("+100$", Text(Object.FindAnyObjectByType<QuestCompletedUI>(), "_salaryText"));
            TestGame.Seconds(0.2f);
            Assert.Equal("quest_welcome", quests.GetTrackedQuest().Quest.name);
            currency.SetMoney(money);
        }

        [Fact]
        public void Dialogue_TalkingToTheNpcPlaysSpeechBySpeech_SkipMovesOn_ThenTheQuestAndTutorialComplete()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;
            var npc = Object.FindAnyObjectByType<NpcPlayer>();
            var animator = npc.GetComponent<Animator>();
            var subtitles = Object.FindAnyObjectByType<DialoguePanelUI>();
            TutorialData completedTutorial = null;
            GameplayManager.GetManager<ITutorialsManager>().OnTutorialCompleted += t => completedTutorial = t;

            npc.GetComponent<NpcInteractionBehaviour>().HandleInteraction(PolymindGames.Player.LocalPlayer);
            TestGame.Seconds(0.5f);

            Assert.Equal("So you're the new one. The garage is yours now.", Text(subtitles, "_messageText"));
            Assert.Equal("Mechanic", Text(subtitles, "_authorText"));
            Assert.True(animator.GetBool(NpcAnimatorController.IsGesticulating));

            GameplayManager.GetManager<IDialoguesManager>().SkipInput.action.Fire(InputActionPhase.Performed);
            TestGame.Seconds(0.5f);
            Assert.Equal("Customers come in, you fix their cars, they pay. Simple.", Text(subtitles, "_messageText"));

            TestGame.Seconds(3f);
            Assert.False(animator.GetBool(NpcAnimatorController.IsGesticulating));
            Assert.Contains("quest_welcome", Quests.GetCompletedQuestsIDs());
            Assert.Equal("tutorial_welcome", completedTutorial?.name);
            Assert.Equal(money + 50, currency.Money);
            currency.SetMoney(money);
        }

        [Fact]
        public void Npc_IsRegistered_GivesItsQuestAfterTheTalk_AndKillNpcsRemovesIt()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var npc = Object.FindAnyObjectByType<NpcPlayer>();
            var npcs = GameplayManager.GetManager<INpcManager>();
            Assert.True(npcs.TryFindNpc(npc.NpcData, out var found) && found == npc);

            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Seconds(1f);
            npc.GetComponent<NpcInteractionBehaviour>().HandleInteraction(PolymindGames.Player.LocalPlayer);
            TestGame.Frames(1);

            Assert.Equal("quest_first_job", Quests.GetTrackedQuest().Quest.name);
            Assert.True(GameplayManager.GetManager<IDialoguesManager>().IsDialogueRunning);

            var killer = TEST_NPC_Killer.Instance != null ? TEST_NPC_Killer.Instance : new GameObject("Killer").AddComponent<TEST_NPC_Killer>();
            killer.GetAllNPCS();
            DebugLogConsole.ExecuteCommand("kill_npcs");
            TestGame.Frames(2);
            Assert.False(npcs.TryFindNpc(npc.NpcData, out _));
        }

        [Fact]
        public void Tutorial_ShowsItsPanelAndCompletesOnlyWhenItsKeyIsPressed()
        {
            TestGame.Start();
            var tutorials = (TutorialsManager)GameplayManager.GetManager<ITutorialsManager>();
            var tutorial = ScriptableObject.CreateInstance<TutorialData>();
            Set(tutorial, "m_Message", new LocalizedString("Quests", "Tutorial talk"));
            Set(tutorial, "m_Condition", new KeyPressedCondition());
            TutorialData completed = null;
            tutorials.OnTutorialCompleted += t => completed = t;
            var panel = Object.FindAnyObjectByType<TutorialPanelUI>();

            tutorials.SpawnTutorial(tutorial);
            TestGame.Frames(2);
            Assert.True(Get<PolymindGames.UISystem.PanelUI>(panel, "m_Panel").IsVisible);
            Assert.Null(completed);

            Get<InputActionReference>(tutorials, "m_Key").action.Fire(InputActionPhase.Performed);

            Assert.Same(tutorial, completed);
            Assert.False(Get<PolymindGames.UISystem.PanelUI>(panel, "m_Panel").IsVisible);
            Assert.Null(tutorials.CurrentTutorial);
        }

        [Fact]
        public void Activation_SecondRequestForTheSameQuestIsIgnored()
        {
            TestGame.Start();
            var quest = Asset<Quest>("quest_first_job");
            int requests = 0;
            Quests.QuestActivateRequested += q => requests += q == quest ? 1 : 0;

            Quests.RequestQuestActivation(quest);
            Quests.RequestQuestActivation(quest);
            TestGame.Seconds(1.5f);

            Assert.Equal(1, requests);
            Assert.Single(Quests.GetAcceptedQuests(), p => p.Quest == quest);
        }

        [Fact]
        public void Progress_IsSummedOverTheStageTriggers_AndADisabledTriggerDropsOut()
        {
            var progress = StartFirstJob().GetTrackedQuest();
            var extra = new GameObject("ExtraTrigger").AddComponent<DesignerQuestConditionTrigger>();
            Set(extra, "m_Condition", Asset<StageCondition>("cond_first_job_spawned"));
            TestGame.Frames(1);
            extra.GetType().GetProperty("IsConditionMeet").SetValue(extra, true);

            Assert.Equal((1, 2), (progress.GetStageProgress().Completed, progress.GetStageProgress().Total));

            Call(extra, "Disable");
            Assert.Equal((0, 1), (progress.GetStageProgress().Completed, progress.GetStageProgress().Total));
        }

        [Theory]
        [InlineData("And")]
        [InlineData("Or")]
        public void Compact_MeetsOnTheFirstChildForOr_AndOnAllChildrenForAnd(string mode)
        {
            TestGame.Start();
            var compact = new GameObject("Compact").AddComponent<CompactConditionTrigger>();
            var children = new List<BaseQuestConditionTrigger>();
            foreach (var trigger in new BaseQuestConditionTrigger[] { compact, null, null })
            {
                var t = trigger ?? new GameObject("Child").AddComponent<DesignerQuestConditionTrigger>();
                Set(t, "m_Callback", new UnityEvent());
                if (t != compact) children.Add(t);
            }
            Set(compact, "m_Triggers", children);
            var modeField = FieldOf(typeof(CompactConditionTrigger), "m_Mode");
            modeField.SetValue(compact, System.Enum.Parse(modeField.FieldType, mode));
            Call(compact, "Enable");

            children[0].OnConditionMeet();
            Assert.Equal(mode == "Or", compact.IsConditionMeet);

            children[1].OnConditionMeet();
            Assert.True(compact.IsConditionMeet);
        }

        [Fact]
        public void Dialogue_ArrivingWhileAnotherPlaysIsQueuedOnce()
        {
            TestGame.Start();
            var dialogues = GameplayManager.GetManager<IDialoguesManager>();
            var started = new List<string>();
            dialogues.OnDialogueStarted += d => started.Add(d.name);
            var chat = Asset<DialogueSO>("dialogue_mechanic_chat");
            var welcome = Asset<DialogueSO>("dialogue_welcome");

            dialogues.Show(chat);
            dialogues.Show(welcome);
            dialogues.Show(welcome);
            dialogues.Show(chat);
            TestGame.Frames(1);
            Assert.Equal(new[] { "dialogue_mechanic_chat" }, started);

            TestGame.Seconds(7f);
            Assert.Equal(new[] { "dialogue_mechanic_chat", "dialogue_welcome" }, started);
            Assert.False(dialogues.IsDialogueRunning);
        }

        // The chores quest has one stage whose conditions come from the shop, the storage bus, the hands, the car and the job.
        private static QuestProgressData StartChores(string job = null)
        {
            TestGame.Start();
            Object.Instantiate(Content.Load<GameObject>("Hands/Car"), new Vector3(0f, 1.2f, 2f), Quaternion.identity);
            if (job != null)
            {
                DebugLogConsole.ExecuteCommand("job_spawn " + job);
                TestGame.Frames(10);
                DebugLogConsole.ExecuteCommand("job_accept");
            }
            TestGame.Seconds(2.5f);
            DebugLogConsole.ExecuteCommand("quest_activate quest_chores");
            TestGame.Seconds(1.5f);
            return Quests.GetAcceptedQuests().Single(p => p.Quest.name == "quest_chores");
        }

        private static bool Met(QuestProgressData chores, string condition) =>
            Object.FindObjectsByType<BaseQuestConditionTrigger>(FindObjectsSortMode.None).Single(t => t.Condition?.name == condition).IsConditionMeet
            && !chores.Conditions.Any(c => c.name == condition);

        [Fact]
        public void Chores_CrateBoughtAndStoredOnTheShelfMeetsTheShopAndStorageConditions()
        {
            var chores = StartChores();
            var shop = GameplayManager.GetManager<IShopManager>();
            var bought = new List<GameObject>();
            shop.ItemBought += (item, spawned) => bought.Add(spawned);
            DebugLogConsole.ExecuteCommand("add_money 100");
            Assert.False(Met(chores, "cond_chores_buy") || Met(chores, "cond_chores_storage"));

            shop.Buy(Content.Load<Dalmelix.UI.Shop.ShopItem>("Shop/Items/Crate"), 1f, Vector3.zero, Quaternion.identity);
            Assert.True(Met(chores, "cond_chores_buy"));

            Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>().TryToInsertObject(bought.Single());
            Assert.True(Met(chores, "cond_chores_storage"));
            DebugLogConsole.ExecuteCommand("consume_money 100");
        }

        [Fact]
        public void Chores_GaragedJobCarWithItsTasksDoneMeetsTheJobCondition()
        {
            var chores = StartChores("job_battery");
            var car = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car;
            car.GetModule<Dalmelix.Vehicles.ICarStructureModule>().TryGetSlot(Content.Load<Dalmelix.Vehicles.CarSlotIdentifier>("Jobs/Cars/BatterySlot"), out var slot);
            Assert.False(Met(chores, "cond_chores_job"));

            slot.Attach(Content.Load<Dalmelix.Vehicles.CarPart>("Jobs/Cars/Battery").SpawnPrefab(Vector3.zero, Quaternion.identity).GetComponent<Dalmelix.Vehicles.CarPartBehaviour>());
            TestGame.Seconds(0.5f);

            Assert.True(Met(chores, "cond_chores_job"));
        }

        [Fact]
        public void Chores_GrabbingTheBucketAndGatheringPebblesCountTowardsTheTrackedStage()
        {
            var chores = StartChores();
            var bucket = Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>();
            var pebble = (Dalmelix.Interactables.Collectable)Object.FindAnyObjectByType<Dalmelix.Interactables.CollectablesSpawner>().Spawned;
            Assert.False(Met(chores, "cond_chores_grab"));
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);
            Assert.True(Met(chores, "cond_chores_grab"));

            bucket.Collect(pebble);
            Assert.Equal("Do the chores 3/10", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));
            Assert.False(Met(chores, "cond_chores_collect"));

            bucket.Collect(pebble);
            Assert.True(Met(chores, "cond_chores_collect"));
        }

        [Fact]
        public void Chores_RemovedHoodAndRaisedJackMeetTheCarConditions()
        {
            var chores = StartChores();
            var car = Object.FindAnyObjectByType<Dalmelix.Vehicles.Car>();
            var interaction = PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.InteractionHandler>();
            var jack = Object.Instantiate(Content.Load<GameObject>("Hands/CarJack")).GetComponent<Dalmelix.Interactables.CarJackTool>();
            Assert.False(Met(chores, "cond_chores_hood") || Met(chores, "cond_chores_jack"));

            car.transform.Find("HoodSlot").GetComponent<Dalmelix.Vehicles.CarPartSlot>().DestroyPart();
            TestGame.Frames(2);
            Assert.True(Met(chores, "cond_chores_hood"));

            foreach (IHoverable target in new IHoverable[] { jack, car.transform.Find("JackSlot").GetComponent<Dalmelix.Interactables.CarJackToolSlot>() })
            {
                interaction.SetHoverTarget(target);
                interaction.Interact();
                interaction.SetHoverTarget(null);
                TestGame.Frames(1);
            }
            for (int i = 0; i < 70 && !Met(chores, "cond_chores_jack"); i++, TestGame.Frames(1))
                jack.Use(Dalmelix.Player.InteractionAction.Primary);
            Assert.True(jack.IsOpened && Met(chores, "cond_chores_jack"));
        }

        [Fact]
        public void ScreenIndicators_PointAtTheTrackedQuestsMarkInItsStyle_UntilTheMarkGoesOff()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var indicators = Object.FindAnyObjectByType<ScreenIndicatorsUI>();
            var mark = GameObject.Find("Mark").GetComponent<QuestMarkIndicator>();

            var shown = indicators.GetComponentsInChildren<ScreenBorderIndicatorUI>().Single();
            Assert.Same(mark.transform, Get<Transform>(shown, "_target"));
            Assert.True(shown.transform.Find("Main").gameObject.activeSelf && !shown.transform.Find("Side").gameObject.activeSelf);

            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);
            Assert.Empty(indicators.GetComponentsInChildren<ScreenBorderIndicatorUI>());
        }

        [Fact]
        public void Brew_StationBrewingItsRecipeMeetsTheStartedThenTheFinishedCondition()
        {
            TestGame.Start();
            var station = Object.Instantiate(Content.Load<GameObject>("Fluids/CreatingStation")).GetComponent<Dalmelix.Interactables.FluidCreatingStation>();
            var triggers = new BaseQuestConditionTrigger[]
            {
                new GameObject("Started").AddComponent<FluidCreationStartedConditionTrigger>(),
                new GameObject("Finished").AddComponent<FluidCreationFinishedConditionTrigger>(),
            };
            foreach (var (trigger, condition) in triggers.Zip(new[] { "cond_brew_started", "cond_brew_finished" }))
            {
                Set(trigger, "m_Condition", Asset<StageCondition>(condition));
                Set(trigger, "m_Callback", new UnityEvent());
                Set(trigger, "_fluidCreatingStation", station);
            }
            DebugLogConsole.ExecuteCommand("quest_activate quest_brew");
            TestGame.Seconds(1.5f);
            station.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/Mash").GetFluid(1000));
            station.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/Water").GetFluid(500));

            station.StartProcess();
            TestGame.Frames(1);
            Assert.Equal((true, false), (triggers[0].IsConditionMeet, triggers[1].IsConditionMeet));

            TestGame.Seconds(2.5f);
            Assert.True(triggers[1].IsConditionMeet);
            Assert.Contains("quest_brew", Quests.GetCompletedQuestsIDs());
        }

        [Fact]
        public void Chores_PebblesBroughtToTheMechanicArePaidAndMeetTheCondition_TooFewOnlyGetHimTalking()
        {
            var chores = StartChores();
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;
            var started = new List<string>();
            GameplayManager.GetManager<IDialoguesManager>().OnDialogueStarted += d => started.Add(d.name);
            var npc = Object.FindAnyObjectByType<NpcPlayer>().GetComponent<NpcInteractionBehaviour>();
            var bucket = Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>();
            var pebble = (Dalmelix.Interactables.Collectable)Object.FindAnyObjectByType<Dalmelix.Interactables.CollectablesSpawner>().Spawned;
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);
            bucket.Collect(pebble);

            npc.HandleInteraction(PolymindGames.Player.LocalPlayer);
            TestGame.Seconds(3f);
            Assert.Equal((1, money), (bucket.Count, currency.Money));

            bucket.Collect(pebble);
            npc.HandleInteraction(PolymindGames.Player.LocalPlayer);
            Assert.Equal((0, money + 10), (bucket.Count, currency.Money));
            Assert.False(Met(chores, "cond_chores_bring"));
            TestGame.Seconds(3f);

            Assert.True(Met(chores, "cond_chores_bring"));
            Assert.Equal(new[] { "dialogue_pebbles_missing", "dialogue_pebbles_thanks" }, started);
            currency.SetMoney(money);
        }

        [Fact]
        public void Chores_ZoomingInMeetsTheZoomCondition()
        {
            var chores = StartChores();
            Assert.False(Met(chores, "cond_chores_zoom"));

            PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.ILookHandler>().SetZoom(true);

            Assert.True(Met(chores, "cond_chores_zoom"));
        }
    }
}
