/*
 * Integration tests that start the real game and then drive it from outside. The tests issue debug
 * console commands such as quest_activate, quest_stage_skip and job_spawn, run scripted input
 * lines through Host.Program.RunLine, or call components directly. Between steps they let game
 * time pass with TestGame.Seconds or TestGame.Frames. They then check the quests manager, events
 * they subscribed to, and UI text that they read from non-public fields through the reflection
 * helpers FieldOf, Get, Set and Call. The helpers StartFirstJob, StartChores and Activate put a
 * quest in place and hand back its manager or progress data. Tests that change the player's money
 * read the balance at the start and set it back with SetMoney at the end.
 */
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
    /// <summary>
    /// The class has no fields. Each test calls TestGame.Start itself, and every other piece of
    /// state is read from the game's managers through the static helpers below.
    /// </summary>
    public class QuestsTests
    {
        /// <summary>
        /// The manager is looked up again on every access, so it always belongs to the current
        /// game. The cast to the concrete QuestsManager throws InvalidCastException if the
        /// registered IQuestsManager is some other type.
        /// </summary>
        private static QuestsManager Quests => (QuestsManager)GameplayManager.GetManager<IQuestsManager>();

        /// <summary>
        /// Looks up a scriptable asset by its id in the game database. The tests use it for quests,
        /// stage conditions, quest marks and dialogues.
        /// </summary>
        private static T Asset<T>(string id) where T : class => Game.Instance.Database.Scriptables.Get<T>(id);

        /// <summary>
        /// Searches for an instance field by name, starting at the given type and moving up through
        /// its base types. A lookup on the derived type alone does not return private fields
        /// declared in a base class, so each level is checked with DeclaredOnly. The first
        /// declaring class found, the most derived one, wins. If no class declares the field the
        /// method returns null, and Get and Set then throw.
        /// </summary>
        private static FieldInfo FieldOf(System.Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            return null;
        }

        /// <summary>
        /// Casts the raw field value to T. For value types this unboxes, as in the bool m_IsQuest
        /// read further down.
        /// </summary>
        private static T Get<T>(object target, string field) => (T)FieldOf(target.GetType(), field).GetValue(target);

        /// <summary>
        /// Writes a field found by FieldOf. A string given for an enum field is read as the name of
        /// a member of that enum. For example, Set(compact, "m_Mode", "Or") stores the enum member
        /// named Or. Every other value is stored unchanged, so its runtime type must fit the field.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            var info = FieldOf(target.GetType(), field);
            info.SetValue(target, info.FieldType.IsEnum && value is string name ? System.Enum.Parse(info.FieldType, name) : value);
        }

        /// <summary>
        /// Returns the text of the TMP_Text that a UI component keeps in the named field, such as
        /// "m_Title" or "_messageText".
        /// </summary>
        private static string Text(object ui, string field) => Get<TMP_Text>(ui, field).text;

        /// <summary>
        /// Invokes a parameterless instance method by name, public or not. GetMethod throws
        /// AmbiguousMatchException when the name is overloaded, and a missing name ends in a
        /// NullReferenceException.
        /// </summary>
        private static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, null);

        // The room's trigger of the condition.
        private static T Room<T>(string condition) where T : BaseQuestConditionTrigger =>
            Object.FindObjectsByType<T>(FindObjectsSortMode.None).Single(t => t.Condition?.name == condition);

        // The room's objects, e.g. Find<GrinderTool>("Body/Grinder").
        private static T Find<T>(string path) => GameObject.Find("GameRoom/" + path).GetComponent<T>();

        /// <summary>
        /// Runs script lines one after another through Host.Program.RunLine. The lines include
        /// waits, teleports, looks, clicks, key presses and console commands, and any timing
        /// between steps comes from the "wait" lines themselves.
        /// </summary>
        private static void Play(params string[] lines)
        {
            foreach (string line in lines)
                Host.Program.RunLine(line);
        }

        /// <summary>
        /// Activates a quest through the console, waits 1.5 s for it to be accepted, and returns
        /// its progress entry. Single throws if the quest was not accepted or appears twice.
        /// </summary>
        private static QuestProgressData Activate(string quest)
        {
            DebugLogConsole.ExecuteCommand("quest_activate " + quest);
            TestGame.Seconds(1.5f);
            return Quests.GetAcceptedQuests().Single(p => p.Quest.name == quest);
        }

        // The room's initial quest starts about 9.1 s in; the first-job quest is then started from the console.
        private static QuestsManager StartFirstJob()
        {
            TestGame.Start();
            // 9.5 s leaves a margin past the 9.1 s start, so quest_welcome is already accepted
            // when the first-job quest is added.
            TestGame.Seconds(9.5f);
            DebugLogConsole.ExecuteCommand("quest_activate quest_first_job");
            TestGame.Seconds(1.5f);
            // Returns the manager so callers can chain their checks on it.
            return Quests;
        }

        /// <summary>
        /// Once the initial quest starts, it is tracked at its talk stage, its mark is active, and
        /// its tutorial is running with the English message on the tutorial panel.
        /// </summary>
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
            // At this point both quest_welcome and quest_first_job are accepted, and the first-job
            // quest is the tracked one.
            var quests = StartFirstJob();
            var panel = Object.FindAnyObjectByType<QuestPanelUI>();

            Assert.Equal("quest_first_job", quests.GetTrackedQuest().Quest.name);
            // The mechanic's mark belongs to quest_welcome, so tracking another quest removes it
            // from the active marks.
            Assert.DoesNotContain("mark_mechanic", quests.ActiveQuestMarks);
            Assert.Equal("The first customer", Text(panel, "m_Title"));
            // The stage line is the stage name followed by completed/total from the stage
            // progress. Here that is 0 of 1 before any customer arrives.
            Assert.Equal("Wait for a customer 0/1", Text(panel, "m_Stage"));

            // Switching the tracked quest updates the marks and the panel title with no frames
            // waited in between.
            quests.SetTrackedQuest(Asset<Quest>("quest_welcome"));

            Assert.Contains("mark_mechanic", quests.ActiveQuestMarks);
            Assert.Equal("Welcome to the workshop", Text(panel, "m_Title"));
        }

        [Fact]
        public void Advance_SpawnedJobThenStageDialogueMeetTheStagesThroughTheirTriggers()
        {
            var quests = StartFirstJob();
            // Single requires exactly one spawn trigger in the scene while this stage is active.
            var spawnTrigger = Object.FindObjectsByType<JobSpawnedConditionTrigger>(FindObjectsSortMode.None).Single();
            Assert.True(spawnTrigger.IsEnabled);

            // Spawning a job meets the wait stage. The 10 frames give the quest time to move on to
            // its report stage.
            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            TestGame.Frames(10);

            // The spawn trigger switches off once its stage is left, and the next stage's dialogue
            // trigger switches on.
            Assert.False(spawnTrigger.IsEnabled);
            Assert.Equal("stage_first_job_report", quests.GetTrackedQuest().Stage.name);
            Assert.True(Object.FindObjectsByType<DialogueCompletedConditionTrigger>(FindObjectsSortMode.None).Single().IsEnabled);

            // The report stage is expected to finish within 3 s with no player input.
            TestGame.Seconds(3f);

            Assert.Contains("quest_first_job", quests.GetCompletedQuestsIDs());
        }

        [Fact]
        public void Complete_SkippedStagesPayTheSalaryShowThePopupAndTrackTheNextQuest()
        {
            var quests = StartFirstJob();
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;

            // Two skips cover the two stages of the first-job quest (wait, then report). The
            // frames after each skip let it be handled before the next one.
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);

            Assert.Contains("quest_first_job", quests.GetCompletedQuestsIDs());
            Assert.DoesNotContain(quests.GetAcceptedQuests(), p => p.Quest.name == "quest_first_job");
            // The first-job quest pays 100 on completion. The popup shows the same amount as
            // "+100$".
            Assert.Equal(money + 100, currency.Money);
            Assert.True(QuestCompletedUI.IsVisible);
            Assert.Equal("+100$", Text(Object.FindAnyObjectByType<QuestCompletedUI>(), "_salaryText"));
            // Tracking moves to quest_welcome, the other accepted quest, only after a short delay.
            TestGame.Seconds(0.2f);
            Assert.Equal("quest_welcome", quests.GetTrackedQuest().Quest.name);
            // Sets the balance back to what it was before the salary.
            currency.SetMoney(money);
        }

        [Fact]
        public void Complete_TheOnlyAcceptedQuestLeavesNothingTracked()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            // Right after the start, only quest_welcome is accepted.
            Assert.Single(Quests.GetAcceptedQuests());

            // A single skip completes quest_welcome. With no other quest accepted, nothing is left
            // to track.
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);
            TestGame.Seconds(0.2f);

            Assert.Contains("quest_welcome", Quests.GetCompletedQuestsIDs());
            Assert.Empty(Quests.GetAcceptedQuests());
            Assert.False(Quests.HasTrackedQuest);
        }

        [Fact]
        public void Dialogue_TalkingToTheNpcPlaysSpeechBySpeech_SkipMovesOn_ThenTheQuestAndTutorialComplete_AndTheStoryPlaysOn()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;
            var npc = Object.FindAnyObjectByType<NpcPlayer>();
            var animator = npc.GetComponent<Animator>();
            var subtitles = Object.FindAnyObjectByType<DialoguePanelUI>();
            TutorialData completedTutorial = null;
            // The handler is added before the talk so the tutorial's completion cannot be missed.
            GameplayManager.GetManager<ITutorialsManager>().OnTutorialCompleted += t => completedTutorial = t;

            // Starts the welcome dialogue as if the local player had interacted with the NPC. 0.5
            // s is enough for the first speech to appear.
            npc.GetComponent<NpcInteractionBehaviour>().HandleInteraction(PolymindGames.Player.LocalPlayer);
            TestGame.Seconds(0.5f);

            Assert.Equal("So you're the new one. The garage is yours now.", Text(subtitles, "_messageText"));
            Assert.Equal("Mechanic", Text(subtitles, "_authorText"));
            // The NPC's animator gesticulates while a speech is shown.
            Assert.True(animator.GetBool(NpcAnimatorController.IsGesticulating));

            // Firing the dialogue manager's skip action in its Performed phase moves straight on
            // to the next speech.
            GameplayManager.GetManager<IDialoguesManager>().SkipInput.action.Fire(InputActionPhase.Performed);
            TestGame.Seconds(0.5f);
            Assert.Equal("Customers come in, you fix their cars, they pay. Simple.", Text(subtitles, "_messageText"));

            // After the last speech has ended, the NPC stops gesticulating, the welcome quest and
            // its tutorial complete, and the quest pays 50.
            TestGame.Seconds(3f);
            Assert.False(animator.GetBool(NpcAnimatorController.IsGesticulating));
            Assert.Contains("quest_welcome", Quests.GetCompletedQuestsIDs());
            Assert.Equal("tutorial_welcome", completedTutorial?.name);
            Assert.Equal(money + 50, currency.Money);

            // The storyline plays on: each stage of the story quest plays its event, the quest's end the credits.
            var played = new List<string>();
            // Records the name of each gameplay event's component when it starts, and "-" when an
            // event is triggered without Started.
            GameplayManager.GetManager<IEventBus>().Register<GameplayEventTriggeredEvent>(e => played.Add(e.Started ? ((Component)e.GameplayEvent).name : "-"));
            // Three skips, each after a 3 s wait, advance the story quest. The two escape lines
            // come before the final wait.
            Play("wait 3", "quest_stage_skip", "wait 3", "quest_stage_skip", "wait 3", "quest_stage_skip", "escape", "escape", "wait 2");
            // Each of the three stage events is followed by an end marker. CompleteStory has none
            // and is last, and the credits panel is then active.
            Assert.Equal(new[] { "Cutscene", "-", "Attack", "-", "BurningPotato", "-", "CompleteStory" }, played);
            Assert.True(PolymindGames.UISystem.PlayerUIManager.TryGetPanel(out InGameCreditsUI credits) && credits.GetComponent<Dalmelix.UI.Settings.CreditsUI>().IsActive);
            currency.SetMoney(money);
        }

        [Fact]
        public void Npc_IsRegistered_GivesItsQuestAfterTheTalk_AndKillNpcsRemovesIt()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var npc = Object.FindAnyObjectByType<NpcPlayer>();
            var npcs = GameplayManager.GetManager<INpcManager>();
            // The NPC is registered with the NPC manager under its NpcData, and the lookup finds
            // this exact instance.
            Assert.True(npcs.TryFindNpc(npc.NpcData, out var found) && found == npc);

            // Skipping the welcome stage and talking again hands over quest_first_job, and the
            // talk starts a dialogue.
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Seconds(1f);
            npc.GetComponent<NpcInteractionBehaviour>().HandleInteraction(PolymindGames.Player.LocalPlayer);
            TestGame.Frames(1);

            Assert.Equal("quest_first_job", Quests.GetTrackedQuest().Quest.name);
            Assert.True(GameplayManager.GetManager<IDialoguesManager>().IsDialogueRunning);

            // kill_npcs removes the NPC from the manager, so the same lookup now fails.
            DebugLogConsole.ExecuteCommand("kill_npcs");
            TestGame.Frames(2);
            Assert.False(npcs.TryFindNpc(npc.NpcData, out _));
        }

        [Fact]
        public void SideQuest_TheMechanicGivesTheDismantleQuestOnATalk_AndALoadedGameDoesNotGiveAnyOfHisQuestsAgain()
        {
            TestGame.Start();
            // Clears save slot 2, so the save made later goes through the slot's "Empty/Select"
            // button.
            Game.Instance.SaveManager.Clear(Game.Instance.SaveManager.SavesData.OfType<MELRALIX.Saving.SaveSlotData>().First(x => x.SlotID == 2));
            // Two talks with the mechanic are not enough to give the dismantle quest. The third
            // talk gives it.
            Play("wait 8", "look GameRoom/Quests/Mechanic", "interact", "wait 8", "interact", "wait 6");
            Assert.DoesNotContain(Quests.GetAcceptedQuests(), p => p.Quest.name == "quest_dismantle");

            Play("interact");
            // Keeps the names of the accepted quests, in order, so they can be compared after the
            // reload.
            var given = Quests.GetAcceptedQuests().Select(p => p.Quest.name).ToList();
            Assert.Contains("quest_dismantle", given);

            // Saves the game into the empty slot, leaves to the main menu, continues from that
            // save, and talks to the mechanic again.
            Play("escape", "click GameRoom/Pause/Menu/Save", "click GameRoom/Save/SaveWindow/List/Container/SaveSlot(Clone)[2]/Empty/Select", "escape", "escape",
                "escape", "click GameRoom/Pause/Menu/Leave", "click GameRoom/Pause/LeaveConfirm/Accept", "wait 2", "click MainMenu/Menu/Continue", "wait 2",
                "look GameRoom/Quests/Mechanic", "interact", "wait 0.5");
            // In the loaded game the mechanic opens with his chat line instead of a quest
            // dialogue.
            Assert.Equal("Keep the tools where you found them.", Text(Object.FindAnyObjectByType<DialoguePanelUI>(), "_messageText"));
            Play("wait 6", "interact");
            // Assert.Equal compares the sequences item by item, so the list after two more talks
            // must hold the same quests in the same order.
            Assert.Equal(given, Quests.GetAcceptedQuests().Select(p => p.Quest.name));
        }

        [Fact]
        public void Tutorial_ShowsItsPanelAndCompletesOnlyWhenItsKeyIsPressed()
        {
            TestGame.Start();
            var tutorials = (TutorialsManager)GameplayManager.GetManager<ITutorialsManager>();
            // Builds a tutorial at runtime with a message and a KeyPressedCondition, instead of
            // loading one from the database.
            var tutorial = ScriptableObject.CreateInstance<TutorialData>();
            Set(tutorial, "m_Message", new LocalizedString("Quests", "Tutorial talk"));
            Set(tutorial, "m_Condition", new KeyPressedCondition());
            TutorialData completed = null;
            tutorials.OnTutorialCompleted += t => completed = t;
            var panel = Object.FindAnyObjectByType<TutorialPanelUI>();

            tutorials.SpawnTutorial(tutorial);
            TestGame.Frames(2);
            // Two frames after the spawn, the tutorial panel is showing and the tutorial is not
            // yet complete.
            Assert.True(Get<PolymindGames.UISystem.PanelUI>(panel, "m_Panel").IsVisible);
            Assert.Null(completed);

            // Fires the manager's own key action. The checks below follow with no frames waited,
            // so the tutorial completes and the panel hides within the same call.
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
            // Counts activation requests for this quest only, in case other quests are requested
            // at the same time.
            Quests.QuestActivateRequested += q => requests += q == quest ? 1 : 0;

            // Both requests are made in the same frame. Only one request event is raised and one
            // progress entry created.
            Quests.RequestQuestActivation(quest);
            Quests.RequestQuestActivation(quest);
            TestGame.Seconds(1.5f);

            Assert.Equal(1, requests);
            Assert.Single(Quests.GetAcceptedQuests(), p => p.Quest == quest);
        }

        [Fact]
        public void Progress_IsSummedOverTheStageTriggers_AndADisabledTriggerDropsOut()
        {
            // The tracked first-job quest is at its wait stage, which has 0 of 1 before the extra
            // trigger is added.
            var progress = StartFirstJob().GetTrackedQuest();
            // Adds a second trigger for the stage's spawn condition. After one frame it counts
            // toward the stage.
            var extra = new GameObject("ExtraTrigger").AddComponent<DesignerQuestConditionTrigger>();
            Set(extra, "m_Condition", Asset<StageCondition>("cond_first_job_spawned"));
            TestGame.Frames(1);
            // Marks only the extra trigger as met, through its property's setter.
            extra.GetType().GetProperty("IsConditionMeet").SetValue(extra, true);

            // The stage now sums two triggers with one of them met, which gives 1 of 2.
            Assert.Equal((1, 2), (progress.GetStageProgress().Completed, progress.GetStageProgress().Total));

            // Once disabled, the extra trigger leaves both sums, and the stage falls back to 0 of
            // 1.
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
            // One pass gives the compact trigger itself a callback. The two null entries each
            // become a new designer trigger that also gets a callback and becomes a child.
            foreach (var trigger in new BaseQuestConditionTrigger[] { compact, null, null })
            {
                var t = trigger ?? new GameObject("Child").AddComponent<DesignerQuestConditionTrigger>();
                // Each trigger gets its own non-null UnityEvent as m_Callback.
                Set(t, "m_Callback", new UnityEvent());
                if (t != compact) children.Add(t);
            }
            Set(compact, "m_Triggers", children);
            // The mode name is turned into the enum value by Set.
            Set(compact, "m_Mode", mode);
            // Enable is invoked directly by reflection after the children and the mode have been
            // set.
            Call(compact, "Enable");

            // Only the first child is met, which is enough in Or mode and not in And mode.
            children[0].OnConditionMeet();
            Assert.Equal(mode == "Or", compact.IsConditionMeet);

            // With both children met, the compact trigger is met in either mode.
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

            // chat starts right away. welcome arrives while chat plays, its duplicate is dropped,
            // and chat itself is not queued again.
            dialogues.Show(chat);
            dialogues.Show(welcome);
            dialogues.Show(welcome);
            dialogues.Show(chat);
            TestGame.Frames(1);
            Assert.Equal(new[] { "dialogue_mechanic_chat" }, started);

            // After 7 s, chat has ended, the queued welcome has played once, and no dialogue is
            // running.
            TestGame.Seconds(7f);
            Assert.Equal(new[] { "dialogue_mechanic_chat", "dialogue_welcome" }, started);
            Assert.False(dialogues.IsDialogueRunning);
        }

        // The chores quest has one stage whose conditions come from the shop, the storage bus, the hands, the car and the job.
        private static QuestProgressData StartChores(string job = null)
        {
            TestGame.Start();
            // When a job is given, it is spawned, given 10 frames, and accepted before the chores
            // quest is activated.
            if (job != null)
            {
                DebugLogConsole.ExecuteCommand("job_spawn " + job);
                TestGame.Frames(10);
                DebugLogConsole.ExecuteCommand("job_accept");
            }
            // Waits 2.5 s before activating the quest.
            TestGame.Seconds(2.5f);
            DebugLogConsole.ExecuteCommand("quest_activate quest_chores");
            TestGame.Seconds(1.5f);
            return Quests.GetAcceptedQuests().Single(p => p.Quest.name == "quest_chores");
        }

        /// <summary>
        /// True when the one scene trigger that carries the condition reports it met and no
        /// condition of that name remains in the progress entry's Conditions. Single throws if no
        /// trigger, or more than one, carries the condition.
        /// </summary>
        private static bool Met(QuestProgressData chores, string condition) =>
            Object.FindObjectsByType<BaseQuestConditionTrigger>(FindObjectsSortMode.None).Single(t => t.Condition?.name == condition).IsConditionMeet
            && !chores.Conditions.Any(c => c.name == condition);

        [Fact]
        public void Chores_CrateBoughtAndStoredOnTheShelfMeetsTheShopAndStorageConditions()
        {
            var chores = StartChores();
            var shop = GameplayManager.GetManager<IShopManager>();
            var bought = new List<GameObject>();
            // Collects each object the shop spawns for a purchase, so the crate can be stored
            // afterwards.
            shop.ItemBought += (item, spawned) => bought.Add(spawned);
            // Adds 100 so the crate can be bought. consume_money 100 at the end takes it back.
            DebugLogConsole.ExecuteCommand("add_money 100");
            Assert.False(Met(chores, "cond_chores_buy") || Met(chores, "cond_chores_storage"));

            shop.Buy(Content.Load<Dalmelix.UI.Shop.ShopItem>("Shop/Items/Crate"), 1f, Vector3.zero, Quaternion.identity);
            // The purchase alone meets the buy condition. Storage is met only when the spawned
            // crate is put into the storage.
            Assert.True(Met(chores, "cond_chores_buy"));

            Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>().TryToInsertObject(bought.Single());
            Assert.True(Met(chores, "cond_chores_storage"));
            DebugLogConsole.ExecuteCommand("consume_money 100");
        }

        [Fact]
        public void Chores_GaragedJobCarWithItsTasksDoneMeetsTheJobCondition()
        {
            var chores = StartChores("job_battery");
            // The battery job, once accepted, is the garaged job. Its car's battery slot is looked
            // up through the car's structure module.
            var car = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car;
            car.GetModule<Dalmelix.Vehicles.ICarStructureModule>().TryGetSlot(Content.Load<Dalmelix.Vehicles.CarSlotIdentifier>("Jobs/Cars/BatterySlot"), out var slot);
            Assert.False(Met(chores, "cond_chores_job"));

            // Attaching a freshly spawned battery completes the job's task. After 0.5 s the job
            // condition is met.
            slot.Attach(Content.Load<Dalmelix.Vehicles.CarPart>("Jobs/Cars/Battery").SpawnPrefab(Vector3.zero, Quaternion.identity).GetComponent<Dalmelix.Vehicles.CarPartBehaviour>());
            TestGame.Seconds(0.5f);

            Assert.True(Met(chores, "cond_chores_job"));
        }

        [Fact]
        public void Chores_GrabbingTheBucketAndGatheringPebblesCountTowardsTheTrackedStage()
        {
            var chores = StartChores();
            var bucket = Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>();
            // The tests reuse one spawned pebble object for every collect.
            var pebble = (Dalmelix.Interactables.Collectable)Object.FindAnyObjectByType<Dalmelix.Interactables.CollectablesSpawner>().Spawned;
            Assert.False(Met(chores, "cond_chores_grab"));
            // Grabbing the bucket through the local player's holding module meets the grab
            // condition.
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);
            Assert.True(Met(chores, "cond_chores_grab"));

            // One pebble changes the stage line to 3 of 10 but does not meet the collect
            // condition.
            bucket.Collect(pebble);
            Assert.Equal("Do the chores 3/10", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));
            Assert.False(Met(chores, "cond_chores_collect"));

            // Collecting the same pebble a second time meets the collect condition.
            bucket.Collect(pebble);
            Assert.True(Met(chores, "cond_chores_collect"));
        }

        [Fact]
        public void Chores_TrackedStageKeepsItsCountsAcrossALocaleChange()
        {
            StartChores();
            var bucket = Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>();
            var pebble = (Dalmelix.Interactables.Collectable)Object.FindAnyObjectByType<Dalmelix.Interactables.CollectablesSpawner>().Spawned;
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);
            bucket.Collect(pebble);
            var locales = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales;

            // The locale is switched to Polish for one second. The finally block restores English
            // even if the switch fails, so the English stage text can be checked.
            try
            {
                UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = locales.First(l => l.Identifier.Code == "pl");
                TestGame.Seconds(1);
            }
            finally
            {
                UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = locales.First(l => l.Identifier.Code == "en");
            }
            TestGame.Seconds(1);

            // After the stage is re-localized twice, it still reads 3 of 10, so its counts survive
            // the locale change.
            Assert.Equal("Do the chores 3/10", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));
        }

        [Fact]
        public void Chores_RemovedHoodAndRaisedJackMeetTheCarConditions()
        {
            var chores = StartChores();
            Assert.False(Met(chores, "cond_chores_hood") || Met(chores, "cond_chores_jack"));

            // Destroying the part in the hood slot meets the hood condition after two frames.
            Find<Dalmelix.Vehicles.CarPartSlot>("Hands/HandsCar/HoodSlot").DestroyPart();
            TestGame.Frames(2);
            Assert.True(Met(chores, "cond_chores_hood"));

            // The player picks up the room's car jack, puts it into the car's jack slot, and works
            // it with the primary input.
            Play("tp 10,0,2.8", "look GameRoom/Hands/CarJack", "interact", "look GameRoom/Hands/HandsCar/JackSlot", "interact",
                "look GameRoom/Hands/HandsCar/JackSlot/CarJack", "press Player/Input/Primary 1");
            Assert.True(Met(chores, "cond_chores_jack"));
        }

        [Fact]
        public void ScreenIndicators_PointAtTheTrackedQuestsMarkInItsStyle_UntilTheMarkGoesOff()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var indicators = Object.FindAnyObjectByType<ScreenIndicatorsUI>();
            var mark = GameObject.Find("Mark").GetComponent<QuestMarkIndicator>();

            // After the initial quest starts, exactly one border indicator exists, and it targets
            // the mark's transform.
            var shown = indicators.GetComponentsInChildren<ScreenBorderIndicatorUI>().Single();
            Assert.Same(mark.transform, Get<Transform>(shown, "_target"));
            // The indicator's style is shown by which child is active: Main is on and Side is off.
            Assert.True(shown.transform.Find("Main").gameObject.activeSelf && !shown.transform.Find("Side").gameObject.activeSelf);

            // Skipping the welcome stage turns the mark off, and its indicator is removed.
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);
            Assert.Empty(indicators.GetComponentsInChildren<ScreenBorderIndicatorUI>());
        }

        [Fact]
        public void Brew_StationBrewingItsRecipeMeetsTheStartedThenTheFinishedCondition()
        {
            TestGame.Start();
            var station = Find<Dalmelix.Interactables.FluidCreatingStation>("Fluids/Still/CreatingStation");
            // Both triggers are found before the quest starts, so each one's state can be read
            // directly.
            var triggers = new BaseQuestConditionTrigger[] { Room<FluidCreationStartedConditionTrigger>("cond_brew_started"), Room<FluidCreationFinishedConditionTrigger>("cond_brew_finished") };
            DebugLogConsole.ExecuteCommand("quest_activate quest_brew");
            TestGame.Seconds(1.5f);
            // The quest's single stage counts its two conditions, which gives 0 of 2.
            Assert.Equal("Brew the recipe 0/2", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));
            // The station is filled with 1000 of mash and 500 of water before it starts.
            station.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/Mash").GetFluid(1000));
            station.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/Water").GetFluid(500));

            station.StartProcess();
            TestGame.Frames(1);
            // One frame after the start, only the started condition is met.
            Assert.Equal((true, false), (triggers[0].IsConditionMeet, triggers[1].IsConditionMeet));

            // After 2.5 s the finished condition is met too, which completes the quest.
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
            // Records the name of each dialogue that starts, so the two NPC replies can be checked
            // in order.
            GameplayManager.GetManager<IDialoguesManager>().OnDialogueStarted += d => started.Add(d.name);
            var npc = Object.FindAnyObjectByType<NpcPlayer>().GetComponent<NpcInteractionBehaviour>();
            var bucket = Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>();
            var pebble = (Dalmelix.Interactables.Collectable)Object.FindAnyObjectByType<Dalmelix.Interactables.CollectablesSpawner>().Spawned;
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);
            bucket.Collect(pebble);

            // With only one pebble in the bucket, the talk pays nothing and leaves the pebble in
            // the bucket.
            npc.HandleInteraction(PolymindGames.Player.LocalPlayer);
            TestGame.Seconds(3f);
            Assert.Equal((1, money), (bucket.Count, currency.Money));

            // With a second pebble collected, the talk empties the bucket and pays 10 with no
            // frames waited. The bring condition is met only after the 3 s dialogue.
            bucket.Collect(pebble);
            npc.HandleInteraction(PolymindGames.Player.LocalPlayer);
            Assert.Equal((0, money + 10), (bucket.Count, currency.Money));
            Assert.False(Met(chores, "cond_chores_bring"));
            TestGame.Seconds(3f);

            Assert.True(Met(chores, "cond_chores_bring"));
            // The first talk played the missing-pebbles dialogue and the second the thanks
            // dialogue.
            Assert.Equal(new[] { "dialogue_pebbles_missing", "dialogue_pebbles_thanks" }, started);
            currency.SetMoney(money);
        }

        [Fact]
        public void Chores_ZoomingInMeetsTheZoomCondition()
        {
            var chores = StartChores();
            Assert.False(Met(chores, "cond_chores_zoom"));

            // Zooming through the local player's look handler meets the condition in the same
            // call.
            PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.ILookHandler>().SetZoom(true);

            Assert.True(Met(chores, "cond_chores_zoom"));
        }

        [Fact]
        public void Bodywork_HosingGrindingFillingAndPolishingTheCarMeetTheBodyConditions()
        {
            TestGame.Start();
            // Two frames pass before the body module is looked up.
            TestGame.Frames(2);
            // The room's car comes with rust, dirt and dents at its body's points.
            var body = Find<CarBodyModule>("Hands/HandsCar/Body");
            // The bodywork stage counts four conditions, one for each tool below.
            var bodywork = Activate("quest_bodywork");
            Assert.Equal("Do the bodywork 0/4", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));

            // Each of the room's tools is swept over the hood: its property's counter goes down and the body module reports it.
            foreach (var (condition, tool, disc) in new[] { ("cond_body_clean", "Hose", null), ("cond_body_rust", "Grinder", "RustDisc"), ("cond_body_dents", "Filler", null), ("cond_body_polish", "Polisher", "PolishDisc") })
            {
                Assert.False(Met(bodywork, condition), condition);
                var worker = Find<Dalmelix.Interactables.DecalsPaintingTool>("Body/" + tool);
                // The grinder and the polisher only work with a disc fitted, so the named disc is
                // equipped first.
                if (disc != null)
                    ((Dalmelix.Interactables.GrinderTool)worker).EquipDisc(Find<Dalmelix.Interactables.GrinderDisc>("Body/" + disc));
                // Casts a grid of rays at 0.1 spacing over a square of about 0.9 by 0.9 around the
                // hood's centre. Each ray starts 1 unit in front of the hood on the -z side and
                // points forward with a 2-unit range, and only rays that hit something are handed
                // to the tool.
                Vector3 hood = body.transform.Find("Hood").position;
                for (float y = -0.45f; y <= 0.45f; y += 0.1f)
                    for (float x = -0.45f; x <= 0.45f; x += 0.1f)
                        if (Physics.Raycast(new Ray(hood + new Vector3(x, y, -1f), Vector3.forward), out RaycastHit hit, 2f))
                            worker.HandleHit(hit);
                // The condition is checked 0.5 s after the sweep.
                TestGame.Seconds(0.5f);
                Assert.True(Met(bodywork, condition), condition);
            }
        }

        [Fact]
        public void Yard_CarTakenInsideTheBoxMeetsTheReachCondition_LeftParkedThereTheExitAndParkOnes()
        {
            TestGame.Start();
            var yard = Activate("quest_yard");
            // The player looks at the seat first, so the interact line further down is aimed at
            // it.
            Play("look GameRoom/WorldObjects/Parking/DrivableCar/Seat");
            Assert.False(Met(yard, "cond_yard_reach"));
            // The room's drivable car, moved into the parking area, on its wheels.
            Find<Transform>("WorldObjects/Parking/DrivableCar").position = Room<CarInsideBoundsConditionTrigger>("cond_yard_park").transform.Find("Parking").position + new Vector3(0f, 0.8f, 0f);
            // Getting in meets the reach condition because the car is inside the box. Park and
            // exit stay unmet while the player is still seated.
            Play("interact");
            Assert.False(Met(yard, "cond_yard_park") || Met(yard, "cond_yard_exit"));
            Assert.True(Met(yard, "cond_yard_reach"));

            // Leaving the car meets both the exit condition and the park condition.
            Play("press Player/Input/Leave");
            Assert.True(Met(yard, "cond_yard_exit") && Met(yard, "cond_yard_park"));
        }

        [Fact]
        public void Yard_ReadingTheNoteAndRewritingTheSignMeetTheirConditionsAndTheOneForUsingBoth()
        {
            TestGame.Start();
            var yard = Activate("quest_yard");

            // The first escape still leaves the note condition unmet, as is the condition for
            // using both.
            Play("tp 8,0,0", "look GameRoom/WorldObjects/Desk/Note", "interact", "escape");
            Assert.False(Met(yard, "cond_yard_note") || Met(yard, "cond_yard_use"));
            // The second escape is what meets the note condition.
            Play("escape");
            Assert.True(Met(yard, "cond_yard_note"));

            // Typing CLOSED on the sign and saving it meets the sign condition and the use-both
            // condition.
            Play("look GameRoom/WorldObjects/Door/Sign", "interact", "type GameRoom/Screens/Sign/Text CLOSED", "click GameRoom/Screens/Sign/Save");
            Assert.True(Met(yard, "cond_yard_sign") && Met(yard, "cond_yard_use"));
        }

        [Fact]
        public void Yard_WashedDoorsAndSandShovelledIntoTheAreaMeetTheirConditions_TheirProgressSummed()
        {
            TestGame.Start();
            var yard = Activate("quest_yard");
            // All the sand of the room's pile, dug and thrown onto the ground of the room's sand area.
            Play("look GameRoom/WorldObjects/Corner/Shovel", "interact");
            // The sand condition is still unmet before each of the three dig-and-throw rounds.
            for (int i = 0; i < 3; i++)
            {
                Assert.False(Met(yard, "cond_yard_sand"));
                Play("tp 0,0,1.5", "look GameRoom/WorldObjects/SandPile", "press Player/Input/Primary",
                    "tp -6,0,2", "look GameRoom/Quests/Triggers/YardSand/Area", "press Player/Input/Primary");
            }
            Assert.True(Met(yard, "cond_yard_sand"));
            var progress = yard.GetStageProgress();
            // The stage's progress is summed over its triggers, which gives 3 of 109 at this
            // point.
            Assert.Equal((3, 109), (progress.Completed, progress.Total));

            Assert.False(Met(yard, "cond_yard_doors"));
            // The shovel is dropped, and the hose is taken and sprayed at the gate's washable
            // doors.
            Play("press Player/Input/Drop", "tp 8,0,2.5", "look GameRoom/Body/Hose", "interact", "look GameRoom/WorldObjects/Gate/WashableDoors", "press Player/Input/Primary 0.1");
            Assert.True(Met(yard, "cond_yard_doors"));
        }

        [Fact]
        public void Bench_DiscsSwappedInTheGrinderAndTheWrenchPutOnTheBoardMeetTheSlotConditions()
        {
            TestGame.Start();
            var bench = Activate("quest_bench");

            // Fitting the rust disc into the grinder meets the disc condition but not the swap
            // condition.
            Play("tp 12,0,0", "look GameRoom/Body/Grinder", "interact", "look GameRoom/Body/RustDisc", "interact");
            Assert.True(Met(bench, "cond_bench_disc"));
            Assert.False(Met(bench, "cond_bench_swap"));
            // Taking the spare rust disc with the grinder counts as a swap.
            Play("look GameRoom/Body/SpareDisc/RustDisc", "interact");
            Assert.True(Met(bench, "cond_bench_swap"));

            // The wrench in hand is not enough. The rack condition is met only once the wrench is
            // placed into its board slot.
            Play("press Player/Input/Drop", "look GameRoom/Hands/Wrench", "interact");
            Assert.False(Met(bench, "cond_bench_rack"));
            Play("look GameRoom/Hands/ToolBoard/WrenchSlot", "interact");
            Assert.True(Met(bench, "cond_bench_rack"));
        }

        [Fact]
        public void Bench_TheBoltWorkedUntilDepletedAndASprayedSignMeetTheirConditions()
        {
            TestGame.Start();
            var bench = Activate("quest_bench");
            // The bolt's tool interactable sits under the trigger for cond_bench_tool.
            var tool = Room<OnToolInteractableUsedConditionTrigger>("cond_bench_tool").GetComponentInChildren<Dalmelix.Interactables.SimpleToolInteractable>();
            var wrench = Find<Dalmelix.Interactables.ToolWrench>("Hands/Wrench");
            // The player takes the room's wrench, walks up to the room's bolt and looks at it.
            Play("look GameRoom/Hands/Wrench", "interact", "tp -4,0,5", "look GameRoom/Quests/Triggers/BenchTool/Bolt");

            // The first use marks the bolt as used but does not deplete it.
            wrench.Use(PolymindGames.WieldableSystem.UsePhase.Start, PolymindGames.InputSystem.Behaviours.UseAction.Primary);
            Assert.True(tool.WasUsed && !Met(bench, "cond_bench_tool"));
            // 70 frames of held use deplete the bolt and meet the condition.
            for (int i = 0; i < 70; i++, TestGame.Frames(1))
                wrench.Use(PolymindGames.WieldableSystem.UsePhase.Hold, PolymindGames.InputSystem.Behaviours.UseAction.Primary);
            Assert.True(Met(bench, "cond_bench_tool"));

            // The spray's coverage decal marks fresh paint in blue: one dab paints less than half the room's sign, a sweep over it more.
            var spray = Find<Dalmelix.Interactables.DecalsPaintingTool>("Body/RedSpray");
            Vector3 sign = GameObject.Find("GameRoom/WorldObjects/Door/Sign").transform.position;
            // Each dab must hit the sign. Two frames after the dab let the paint be processed.
            void Spray(float x, float y)
            {
                Assert.True(Physics.Raycast(new Ray(sign + new Vector3(x, y, -1f), Vector3.forward), out RaycastHit hit, 2f));
                spray.HandleHit(hit);
                TestGame.Frames(2);
            }
            Spray(0f, 0f);
            Assert.False(Met(bench, "cond_bench_sign"));
            // The sweep makes 28 dabs: 7 columns from x = -0.45 to 0.45 and 4 rows from y = -0.25
            // to 0.2, both at 0.15 steps.
            for (float x = -0.45f; x < 0.5f; x += 0.15f)
                for (float y = -0.25f; y < 0.3f; y += 0.15f)
                    Spray(x, y);
            Assert.True(Met(bench, "cond_bench_sign"));
        }

        [Fact]
        public void Bench_OnlyTheNamedPartDroppedOntoTheSellingSpotMeetsTheSaleCondition_BothArePaid()
        {
            TestGame.Start();
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;
            var bench = Activate("quest_bench");
            // The parts are placed at the Buyer child of the selling trigger.
            var spot = Room<SellItemConditionTrigger>("cond_bench_sell").transform.Find("Buyer");

            // The room's loose parts, dropped onto the spot.
            foreach (string part in new[] { "Hands/ForeignHood", "Hands/SpareHood" })
            {
                // The sale condition is still unmet before each drop, so the first part dropped
                // does not meet it.
                Assert.False(Met(bench, "cond_bench_sell"));
                GameObject.Find("GameRoom/" + part).transform.position = spot.position;
                TestGame.Frames(2);
            }

            Assert.True(Met(bench, "cond_bench_sell"));
            // The two parts together pay 10. SetMoney then restores the balance.
            Assert.Equal(money + 10, currency.Money);
            currency.SetMoney(money);
        }

        [Fact]
        public void Bench_ATireFittedOnTheWheelMeetsTheTiresCondition_AfterTheStageItsSlotIsNoLongerMarked()
        {
            TestGame.Start();
            // The room car's front-left tire, taken off.
            var slot = Find<Dalmelix.Vehicles.CarPartSlot>("Hands/HandsCar/WheelSlot/Wheel/TireSlot");
            var tire = slot.CarPart;
            // The tire is taken off before the quest starts, so the tires condition has something
            // left to do.
            slot.Detach();
            var bench = Activate("quest_bench");
            var view = slot.GetComponent<Dalmelix.Vehicles.CarPartSlotView>();
            // While its stage is active, the slot's view is marked as a quest slot.
            Assert.True(Get<bool>(view, "m_IsQuest") && !Met(bench, "cond_bench_tires"));

            slot.Attach(tire);
            TestGame.Seconds(0.5f);
            Assert.True(Met(bench, "cond_bench_tires"));
            // Skipping ends the stage. Taking the tire off afterwards no longer marks the slot.
            DebugLogConsole.ExecuteCommand("quest_stage_skip");
            TestGame.Frames(2);

            slot.Detach();
            TestGame.Frames(2);
            Assert.False(Get<bool>(view, "m_IsQuest"));
        }

        [Fact]
        public void Bench_TiresOfACarNotInTheRoomAreTakenAsMounted_TheStageProgressStillShows()
        {
            TestGame.Start();
            // Removing the room's car before the quest starts leaves no tire slot to watch, so the
            // tires condition counts as already met.
            Find<Dalmelix.Vehicles.Car>("Hands/HandsCar").Remove();
            TestGame.Frames(1);
            var bench = Activate("quest_bench");

            Assert.True(Met(bench, "cond_bench_tires"));
            // That one met condition shows on the panel as 1 of the stage's 7.
            Assert.Equal("Set up the bench 1/7", Text(Object.FindAnyObjectByType<QuestPanelUI>(), "m_Stage"));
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
            // The condition type is found by name in the Dalmelix.Tutorials namespace of
            // TutorialData's assembly and built with its parameterless constructor.
            Set(tutorial, "m_Condition", System.Activator.CreateInstance(typeof(TutorialData).Assembly.GetType("Dalmelix.Tutorials." + condition)));
            TutorialData completed = null;
            tutorials.OnTutorialCompleted += t => completed = t;
            // The bucket is grabbed first so that the drop case has something to drop.
            hands.Grab(Object.FindAnyObjectByType<Dalmelix.Interactables.ContainerTool>());
            tutorials.SpawnTutorial(tutorial);
            // 0.3 s with no matching event must not complete the tutorial.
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

            // Each event completes the tutorial within the same call, with no frames waited after
            // it.
            Assert.Same(tutorial, completed);
            Assert.Null(tutorials.CurrentTutorial);
            // If the general window was opened, it is closed with escape after a short wait.
            if (GeneralPanelUI.IsVisible)
            {
                TestGame.Seconds(0.3f);
                PolymindGames.InputSystem.InputManager.PressEscape();
            }
        }

        [Fact]
        public void Dismantle_TwoPartsTakenOffTheScrapCarBeforeTheTimerEndsPayTheStageReachedAndCompleteTheQuest()
        {
            TestGame.Start();
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            int money = currency.Money;
            // Common prefix of the look lines that target parts of the scrap car.
            const string car = "look GameRoom/Quests/Triggers/Dismantle/ScrapCar/";
            // The hood's nut and the cover's clip are rusted: the room's WD40 frees them first.
            Play("tp 12,0,2.5", "look GameRoom/Body/WD40", "interact", "tp 10,0,6.8", car + "HoodSlot/Hood/View/Nut", "press Player/Input/Primary 1.5",
                car + "LeftCoverSlot/Cover/View/Clip", "press Player/Input/Primary 1.5", "press Player/Input/Drop");
            // The quest is activated only after the fasteners have been freed. Its panel lists the
            // stage rewards of 20, 50 and 100.
            Play("quest_activate quest_dismantle");
            var ui = Object.FindAnyObjectByType<DismantleUI>();
            Assert.True(ui.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            Assert.Equal(new[] { "+20 $", "+50 $", "+100 $" }, ui.transform.Find("Stages").GetComponentsInChildren<TMP_Text>().Select(t => t.text));

            // The room's wrench unbolts the hood and flips a cover's clip; both are then lifted off.
            Play("tp 12,0,3.5", "look GameRoom/Hands/Wrench", "interact", "tp 10,0,6.8", car + "HoodSlot/Hood/View/Nut", "press Player/Input/Secondary 1",
                car + "LeftCoverSlot/Cover/View/Clip", "press Player/Input/Primary 0.2", "press Player/Input/Drop",
                car + "HoodSlot/Hood", "hold Player/Input/Primary", "look GameRoom/WorldObjects/Ground", "release Player/Input/Primary");
            Assert.Equal("33%", Text(ui, "_progress"));
            Play(car + "LeftCoverSlot/Cover", "hold Player/Input/Primary", "look GameRoom/WorldObjects/Ground", "release Player/Input/Primary");
            // Taking off the second part shows 66% but pays nothing yet.
            Assert.Equal(("66%", money), (Text(ui, "_progress"), currency.Money));

            // When the timer ends, the quest pays for the stage it reached, which is 50 for two
            // parts. The quest completes and its panel hides.
            Play("wait 60");
            Assert.Equal(money + 50, currency.Money);
            Assert.Contains("quest_dismantle", Quests.GetCompletedQuestsIDs());
            Assert.False(ui.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            currency.SetMoney(money);
        }

        [Fact]
        public void MarkIndicator_EnabledLaterFollowsTheActiveMarks_AlsoOnesTurnedOffOrOnOutsideTheTrackedStage()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            var indicator = GameObject.Find("Mark");
            // The toggle action is built directly and pointed at the mechanic's mark through its
            // _questMark field.
            var toggle = new Dalmelix.Gameplay.Actions.ToggleCustomMarkIndicator();
            Set(toggle, "_questMark", Asset<QuestMark>("mark_mechanic"));
            // Switches the indicator object off and on so its enable logic runs again. The result
            // is whether its first child is shown.
            bool ShownAfterReenable()
            {
                indicator.SetActive(false);
                indicator.SetActive(true);
                return indicator.transform.GetChild(0).gameObject.activeSelf;
            }

            // Invoked without setting _activate, the action turns the mark off, and a re-enabled
            // indicator stays hidden while quest_welcome is still tracked.
            toggle.Invoke();
            Assert.False(ShownAfterReenable());

            // Tracking moves to the first-job quest, whose stage does not carry this mark.
            DebugLogConsole.ExecuteCommand("quest_activate quest_first_job");
            TestGame.Seconds(1.5f);
            // Turning the mark back on from outside the tracked stage still shows it on the
            // re-enabled indicator.
            Set(toggle, "_activate", true);
            toggle.Invoke();
            Assert.True(ShownAfterReenable());
        }
    }
}
