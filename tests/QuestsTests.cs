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

        private static void Set(object target, string field, object value)
        {
            var info = FieldOf(target.GetType(), field);
            info.SetValue(target, info.FieldType.IsEnum && value is string name ? System.Enum.Parse(info.FieldType, name) : value);
        }

        private static string Text(object ui, string field) => Get<TMP_Text>(ui, field).text;

        private static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);

        // A trigger placed in the room as a scene holds it: its serialized fields (name, value pairs) are set before
        // it wakes; a reach trigger's required box is a trigger collider.
        private static T Trigger<T>(string condition, params object[] fields) where T : BaseQuestConditionTrigger
        {
            var holder = new GameObject(condition);
            holder.SetActive(false);
            var trigger = holder.AddComponent<T>();
            Set(trigger, "m_Condition", Asset<StageCondition>(condition));
            Set(trigger, "m_Callback", new UnityEvent());
            for (int i = 0; i < fields.Length; i += 2)
                Set(trigger, (string)fields[i], fields[i + 1]);
            if (holder.TryGetComponent(out BoxCollider box))
                box.isTrigger = true;
            holder.SetActive(true);
            return trigger;
        }

        private static QuestProgressData Activate(string quest)
        {
            DebugLogConsole.ExecuteCommand("quest_activate " + quest);
            TestGame.Seconds(1.5f);
            return Quests.GetAcceptedQuests().Single(p => p.Quest.name == quest);
        }

        private static T Spawn<T>(string key, Vector3 position = default) where T : Component =>
            Object.Instantiate(Content.Load<GameObject>(key), position, Quaternion.identity).GetComponent<T>();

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
            Set(compact, "m_Mode", mode);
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
            var car = Object.FindObjectsByType<Dalmelix.Vehicles.Car>(FindObjectsSortMode.None).Single(c => c.transform.Find("HoodSlot"));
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
                Trigger<FluidCreationStartedConditionTrigger>("cond_brew_started", "_fluidCreatingStation", station),
                Trigger<FluidCreationFinishedConditionTrigger>("cond_brew_finished", "_fluidCreatingStation", station),
            };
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

        [Fact]
        public void Bodywork_HosingGrindingFillingAndPolishingTheCarMeetTheBodyConditions()
        {
            TestGame.Start();
            var car = Spawn<Dalmelix.Vehicles.Car>("Body/Car");
            TestGame.Frames(2);
            var body = (CarBodyModule)car.GetModule<Dalmelix.Vehicles.ICarBodyModule>();
            var points = new Dalmelix.Vehicles.Procedural.DecalConfig(new List<int> { 0, 1 });
            body.SpawnRust(points);
            body.SpawnDirt(points);
            body.SpawnDents(points);
            var bodywork = Activate("quest_bodywork");
            Trigger<ClearCarConditionTrigger>("cond_body_clean", "m_CarIdentifier", car.Identifier, "m_Percent", 1f);
            Trigger<RustRemovedConditionTrigger>("cond_body_rust", "m_CarIdentifier", car.Identifier, "m_Percent", 1f);
            Trigger<DentsRemovedConditionTrigger>("cond_body_dents", "m_CarIdentifier", car.Identifier, "m_Percent", 1f);
            Trigger<FillPolishedConditionTrigger>("cond_body_polish", "m_CarIdentifier", car.Identifier, "m_Percent", 1f);
            TestGame.Seconds(0.5f);

            // Each tool is swept over the hood: its property's counter goes down and the body module reports it.
            foreach (var (condition, tool) in new[] { ("cond_body_clean", "Hose"), ("cond_body_rust", "RustDisc"), ("cond_body_dents", "Filler"), ("cond_body_polish", "PolishDisc") })
            {
                Assert.False(Met(bodywork, condition), condition);
                var worker = Spawn<Dalmelix.Interactables.DecalsPaintingTool>("Body/Tools/" + (tool.EndsWith("Disc") ? "Grinder" : tool));
                if (worker is Dalmelix.Interactables.GrinderTool grinder)
                    grinder.EquipDisc(Spawn<Dalmelix.Interactables.GrinderDisc>("Body/Tools/" + tool));
                Vector3 hood = body.transform.Find("Hood").position;
                for (float y = -0.45f; y <= 0.45f; y += 0.1f)
                    for (float x = -0.45f; x <= 0.45f; x += 0.1f)
                        if (Physics.Raycast(new Ray(hood + new Vector3(x, y, -1f), Vector3.forward), out RaycastHit hit, 2f))
                            worker.HandleHit(hit);
                TestGame.Seconds(0.5f);
                Assert.True(Met(bodywork, condition), condition);
            }
        }

        [Fact]
        public void Yard_CarLeftParkedInsideTheAreaAndThePlayerWalkingIntoTheReachBoxMeetThePositionConditions()
        {
            TestGame.Start();
            var car = GameObject.Find("GameRoom/WorldObjects/Parking/DrivableCar").GetComponent<Dalmelix.Vehicles.Car>();
            var player = PolymindGames.Player.LocalPlayer;
            var area = new GameObject("Parking").AddComponent<MELRALIX.Utilities.BoundsArea>();
            area.transform.position = car.transform.position;
            Set(area, "m_Size", new Vector3(6f, 6f, 6f));
            var yard = Activate("quest_yard");
            Trigger<CarInsideBoundsConditionTrigger>("cond_yard_park", "_bounds", new List<MELRALIX.Utilities.BoundsArea> { area }, "_car", car.Identifier, "_hasToBeEmpty", true);
            Trigger<CarExitConditionTrigger>("cond_yard_exit");
            Trigger<PlayerReachedConditionTrigger>("cond_yard_reach").transform.position = car.transform.Find("Leave").position;
            var interaction = player.GetModule<PolymindGames.InteractionHandler>();
            interaction.SetHoverTarget(car.GetComponentInChildren<Dalmelix.Vehicles.VehiclePossessionInteractable>());
            interaction.Interact();
            interaction.SetHoverTarget(null);
            TestGame.Seconds(1.5f);
            Assert.False(Met(yard, "cond_yard_park") || Met(yard, "cond_yard_exit"));

            player.GetModule<Dalmelix.Vehicles.DrivingModule>().LeaveVehicle();
            Assert.True(Met(yard, "cond_yard_exit"));
            TestGame.Seconds(1.1f);
            Assert.True(Met(yard, "cond_yard_park"));

            // The engine's part: a trigger collider that the player's collider overlaps gets OnTriggerEnter.
            var body = player.gameObject.AddComponent<BoxCollider>();
            foreach (var other in Physics.OverlapBox(player.transform.position, Vector3.one * 0.3f, Quaternion.identity, ~0, QueryTriggerInteraction.Collide))
                if (other.isTrigger)
                    other.SendMessage("OnTriggerEnter", body, SendMessageOptions.DontRequireReceiver);
            Assert.True(Met(yard, "cond_yard_reach"));
        }

        [Fact]
        public void Yard_ReadingTheNoteAndRewritingTheSignMeetTheirConditionsAndTheOneForUsingBoth()
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            var note = Spawn<Dalmelix.Interactables.ReadingInteractable>("World/Objects/Note");
            var sign = Spawn<Dalmelix.Interactables.InteractableSign>("World/Objects/Sign");
            var yard = Activate("quest_yard");
            Trigger<OnInteractionConditionTrigger>("cond_yard_use", "_mode", "All", "_interactables", new Dalmelix.Interactables.ExtendedInteractable[] { note, sign });
            Trigger<OnReadableClosedConditionTrigger>("cond_yard_note", "_readable", note);
            Trigger<InteractableSignTextChangedConditionTrigger>("cond_yard_sign", "_sign", sign);
            TestGame.Frames(1);

            note.OnInteract(player);
            TestGame.Seconds(1f);
            Assert.False(Met(yard, "cond_yard_note") || Met(yard, "cond_yard_use"));
            PolymindGames.InputSystem.InputManager.PressEscape();
            TestGame.Frames(2);
            PolymindGames.InputSystem.InputManager.PressEscape();
            Assert.True(Met(yard, "cond_yard_note"));

            sign.OnInteract(player);
            var ui = Object.FindAnyObjectByType<SignUI>();
            ui.transform.Find("Text").GetComponent<TMP_InputField>().text = "CLOSED";
            ui.transform.Find("Save").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            TestGame.Seconds(0.3f);
            Assert.True(Met(yard, "cond_yard_sign") && Met(yard, "cond_yard_use"));
        }

        [Fact]
        public void Yard_WashedDoorsAndSandShovelledIntoTheAreaMeetTheirConditions_TheirProgressSummed()
        {
            TestGame.Start();
            var doors = Spawn<Dalmelix.Interactables.WashableDoors>("World/Objects/WashableDoors", new Vector3(0f, 1f, 40f));
            var outside = Spawn<Dalmelix.Interactables.DiggableMaterialPile>("World/Objects/SandPile", new Vector3(0f, 0f, 45f));
            var inside = Spawn<Dalmelix.Interactables.DiggableMaterialPile>("World/Objects/SandPile", new Vector3(0f, 0f, 50f));
            var shovel = Spawn<Dalmelix.Interactables.ShovelTool>("World/Objects/Shovel", new Vector3(0f, 1f, 47f));
            var area = new GameObject("SandArea").AddComponent<BoxCollider>();
            area.transform.position = inside.transform.position;
            var yard = Activate("quest_yard");
            Trigger<MaterialPilesInsideConditionTrigger>("cond_yard_sand", "_amount", 4, "_colliders", new List<BoxCollider> { area }, "_material", inside.Material);
            Trigger<WashableDoorsClearedConditionTrigger>("cond_yard_doors", "_target", doors, "_mode", "Lower", "_amount", 0.95f);
            TestGame.Frames(2);

            outside.Use(shovel, PolymindGames.InputSystem.Behaviours.UseAction.Use);
            Assert.False(Met(yard, "cond_yard_sand"));
            inside.Use(shovel, PolymindGames.InputSystem.Behaviours.UseAction.Use);
            Assert.True(Met(yard, "cond_yard_sand"));
            Assert.Equal("Work the yard 4/104", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));

            Assert.True(Physics.Raycast(new Ray(new Vector3(0f, 1f, 39f), Vector3.forward), out RaycastHit hit, 2f));
            Spawn<Dalmelix.Interactables.Hose>("Body/Tools/Hose").HandleHit(hit);
            TestGame.Frames(2);
            Assert.True(Met(yard, "cond_yard_doors"));
        }

        private static void Interact(IHoverable target)
        {
            var interaction = PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.InteractionHandler>();
            interaction.SetHoverTarget(target);
            interaction.Interact();
            interaction.SetHoverTarget(null);
            TestGame.Frames(30);
        }

        [Fact]
        public void Bench_DiscsSwappedInTheGrinderAndTheWrenchPutOnTheBoardMeetTheSlotConditions()
        {
            TestGame.Start();
            var grinder = Spawn<Dalmelix.Interactables.GrinderTool>("Body/Tools/Grinder");
            var discSlot = grinder.transform.Find("DiscSlot").GetComponent<Dalmelix.Interactables.Slots.ItemSlot>();
            var wrench = Spawn<Dalmelix.Interactables.ToolWrench>("Hands/Wrench", new Vector3(0f, 1f, 1f));
            var board = Spawn<Transform>("Hands/ToolBoard", new Vector3(2f, 1f, 1f)).Find("WrenchSlot").GetComponent<Dalmelix.Interactables.HoldableSlot>();
            var bench = Activate("quest_bench");
            Trigger<ItemSlotsStateConditionTrigger>("cond_bench_disc", "_mode", "Occupied", "_slots", new List<Dalmelix.Interactables.Slots.ItemSlot> { discSlot });
            Trigger<GrabbableSlotStateChangedConditionTrigger>("cond_bench_swap", "_grabbableSlotHolder", discSlot.gameObject, "_mode", "Detached");
            Trigger<ToolSlotOccupiedConditionTrigger>("cond_bench_rack", "m_Slot", board);
            TestGame.Frames(2);

            grinder.EquipDisc(Spawn<Dalmelix.Interactables.GrinderDisc>("Body/Tools/RustDisc"));
            Assert.True(Met(bench, "cond_bench_disc"));
            Assert.False(Met(bench, "cond_bench_swap"));
            grinder.EquipDisc(Spawn<Dalmelix.Interactables.GrinderDisc>("Body/Tools/PolishDisc"));
            Assert.True(Met(bench, "cond_bench_swap"));

            Interact(wrench);
            Assert.False(Met(bench, "cond_bench_rack"));
            Interact(board);
            Assert.True(Met(bench, "cond_bench_rack"));
        }

        [Fact]
        public void Bench_AToolSpotWorkedUntilDepletedAndASprayedSignMeetTheirConditions()
        {
            TestGame.Start();
            var view = PolymindGames.Player.LocalPlayer.ViewTransform;
            var spot = new GameObject("Bolt");
            spot.transform.position = view.position + view.forward;
            spot.AddComponent<BoxCollider>();
            var tool = spot.AddComponent<Dalmelix.Interactables.SimpleToolInteractable>();
            var wrench = Spawn<Dalmelix.Interactables.ToolWrench>("Hands/Wrench", new Vector3(0f, 1f, 1f));
            var sign = Spawn<Dalmelix.Interactables.InteractableSign>("World/Objects/Sign", new Vector3(0f, 1f, 30f));
            var bench = Activate("quest_bench");
            Trigger<OnToolInteractableUsedConditionTrigger>("cond_bench_tool", "_mode", "Used", "_interactables", new List<Dalmelix.Interactables.SimpleToolInteractable> { tool });
            Trigger<InteractableSignPaintedConditionTrigger>("cond_bench_sign", "_sign", sign);
            Interact(wrench);

            wrench.Use(PolymindGames.WieldableSystem.UsePhase.Start, PolymindGames.InputSystem.Behaviours.UseAction.Primary);
            Assert.True(tool.WasUsed && !Met(bench, "cond_bench_tool"));
            for (int i = 0; i < 70; i++, TestGame.Frames(1))
                wrench.Use(PolymindGames.WieldableSystem.UsePhase.Hold, PolymindGames.InputSystem.Behaviours.UseAction.Primary);
            Assert.True(Met(bench, "cond_bench_tool"));

            // The spray's coverage decal marks fresh paint in blue: one dab paints less than half the sign, a sweep over it more.
            var spray = Spawn<Dalmelix.Interactables.DecalsPaintingTool>("Body/Tools/RedSpray");
            void Spray(float x, float y)
            {
                Assert.True(Physics.Raycast(new Ray(new Vector3(x, y, 29f), Vector3.forward), out RaycastHit hit, 2f));
                spray.HandleHit(hit);
                TestGame.Frames(2);
            }
            Spray(0f, 1f);
            Assert.False(Met(bench, "cond_bench_sign"));
            for (float x = -0.45f; x < 0.5f; x += 0.15f)
                for (float y = 0.75f; y < 1.3f; y += 0.15f)
                    Spray(x, y);
            Assert.True(Met(bench, "cond_bench_sign"));
        }

        [Fact]
        public void Bench_OnlyTheNamedPartDroppedOntoTheSellingSpotMeetsTheSaleCondition_BothArePaid()
        {
            TestGame.Start();
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;
            var spot = new GameObject("Buyer");
            spot.AddComponent<BoxCollider>().isTrigger = true;
            var buyer = spot.AddComponent<Dalmelix.Interactables.SellingBehaviour>();
            var bench = Activate("quest_bench");
            Trigger<SellItemConditionTrigger>("cond_bench_sell", "_any", false, "_sellingBehaviour", buyer, "_soldPart", Content.Load<Dalmelix.Vehicles.CarPart>("Hands/Parts/Hood"));
            TestGame.Frames(1);

            // The engine's part: a loose part's collider entering the spot's trigger.
            foreach (string part in new[] { "Hands/ForeignHood", "Hands/SpareHood" })
            {
                Assert.False(Met(bench, "cond_bench_sell"));
                spot.SendMessage("OnTriggerEnter", Spawn<BoxCollider>(part), SendMessageOptions.DontRequireReceiver);
            }

            Assert.True(Met(bench, "cond_bench_sell"));
            Assert.Equal(money + 10, currency.Money);
            currency.SetMoney(money);
        }

        [Fact]
        public void Bench_ATireFittedOnTheWheelMeetsTheTiresCondition_AfterTheStageItsSlotIsNoLongerMarked()
        {
            TestGame.Start();
            // The tires job's car, its front-left tire taken off.
            var car = Spawn<Dalmelix.Vehicles.Car>("Jobs/Cars/TireCar", new Vector3(0f, 1f, -10f));
            var slot = car.transform.Find("Wheel/Rim/TireSlot").GetComponent<Dalmelix.Vehicles.CarPartSlot>();
            slot.DestroyPart();
            var bench = Activate("quest_bench");
            Trigger<TiresMountedConditionTrigger>("cond_bench_tires", "m_CarIdentifier", car.Identifier, "_wheelsMask", "FL", "_mode", "Occupied");
            TestGame.Frames(2);
            var view = slot.GetComponent<Dalmelix.Vehicles.CarPartSlotView>();
            Assert.True(Get<bool>(view, "m_IsQuest") && !Met(bench, "cond_bench_tires"));

            slot.Attach(Content.Load<Dalmelix.Vehicles.CarPart>("Jobs/Cars/Tire").SpawnPrefab(Vector3.zero, Quaternion.identity).GetComponent<Dalmelix.Vehicles.CarPartBehaviour>());
            TestGame.Seconds(0.5f);
            Assert.True(Met(bench, "cond_bench_tires"));
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);

            slot.DestroyPart();
            TestGame.Frames(2);
            Assert.False(Get<bool>(view, "m_IsQuest"));
        }

        [Fact]
        public void Bench_TiresOfACarNotInTheRoomAreTakenAsMounted_TheStageProgressStillShows()
        {
            TestGame.Start();
            var bench = Activate("quest_bench");
            Trigger<TiresMountedConditionTrigger>("cond_bench_tires", "m_CarIdentifier", Content.Load<Dalmelix.Vehicles.CarIdentifier>("Hands/CarId"), "_wheelsMask", "FL", "_mode", "Occupied");
            TestGame.Frames(2);

            Assert.True(Met(bench, "cond_bench_tires"));
            Assert.Equal("Set up the bench 1/1", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));
        }

        [Theory]
        [InlineData("GeneralWindowOpenCondition")]
        [InlineData("ItemInsertedToStorageCondition")]
        [InlineData("PlayerDroppedItemCondition")]
        [InlineData("PlayerZoomedCondition")]
        public void Tutorial_CompletesOnTheGameEventItsConditionWaitsFor(string condition)
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            var hands = player.GetModule<Dalmelix.Player.IHoldingModule>();
            var tutorials = (TutorialsManager)GameplayManager.GetManager<ITutorialsManager>();
            var tutorial = ScriptableObject.CreateInstance<TutorialData>();
            Set(tutorial, "m_Message", new LocalizedString("Quests", "Tutorial talk"));
            Set(tutorial, "m_Condition", System.Activator.CreateInstance(typeof(TutorialData).Assembly.GetType("Dalmelix.Tutorials." + condition)));
            TutorialData completed = null;
            tutorials.OnTutorialCompleted += t => completed = t;
            hands.Grab(Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>());
            tutorials.SpawnTutorial(tutorial);
            TestGame.Seconds(0.3f);
            Assert.Null(completed);

            if (condition == "GeneralWindowOpenCondition")
                GeneralPanelUI.Toggle();
            else if (condition == "ItemInsertedToStorageCondition")
                Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>().TryToInsertObject(new GameObject("Item"));
            else if (condition == "PlayerDroppedItemCondition")
                hands.Drop();
            else
                player.GetModule<PolymindGames.ILookHandler>().SetZoom(true);

            Assert.Same(tutorial, completed);
            Assert.Null(tutorials.CurrentTutorial);
            if (GeneralPanelUI.IsVisible)
            {
                TestGame.Seconds(0.3f);
                PolymindGames.InputSystem.InputManager.PressEscape();
            }
        }

        [Fact]
        public void MarkIndicator_EnabledLaterFollowsTheActiveMarks_AlsoOnesTurnedOffOrOnOutsideTheTrackedStage()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var indicator = GameObject.Find("Mark");
            var toggle = new Dalmelix.Gameplay.Actions.ToggleCustomMarkIndicator();
            Set(toggle, "_questMark", Asset<QuestMark>("mark_mechanic"));
            bool ShownAfterReenable()
            {
                indicator.SetActive(false);
                indicator.SetActive(true);
                return indicator.transform.GetChild(0).gameObject.activeSelf;
            }

            toggle.Invoke();
            Assert.False(ShownAfterReenable());

            DebugLogConsole.ExecuteCommand("quest_activate quest_first_job");
            TestGame.Seconds(1.5f);
            Set(toggle, "_activate", true);
            toggle.Invoke();
            Assert.True(ShownAfterReenable());
        }
    }
}
