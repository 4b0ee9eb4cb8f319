/*
 * Drives the game's screens, HUD and debug tools end to end and checks what each one shows. Each
 * test starts the game with TestGame.Start, acts through debug console commands, simulated input,
 * host script lines or direct button and toggle callbacks, then advances frames or game seconds so
 * updates and coroutines run before it asserts. Three private helpers locate scene objects, read a
 * label under a path, and write private fields. Some tests change process-wide state (selected
 * locale, log listeners, time scale) and set it back, because later tests expect English text and
 * normal time.
 */
using System.IO;
using System.Linq;
using Dalmelix.Debugging;
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.UI;
using IngameDebugConsole;
using MELRALIX;
using PolymindGames.InputSystem;
using TMPro;
using Trello;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ScreensTests
    {
        /// <summary>
        /// Returns whichever loaded instance Unity finds first, or null if there is none, so tests
        /// use it only for types that have a single instance in the room.
        /// </summary>
        private static T Find<T>() where T : Object => Object.FindAnyObjectByType<T>();

        /// <summary>
        /// The path is relative to root and may contain slashes. Transform.Find returns null for a
        /// missing path, so a wrong path fails here with a NullReferenceException, not at an
        /// assertion.
        /// </summary>
        private static TMP_Text Text(Component root, string path) => root.transform.Find(path).GetComponent<TMP_Text>();

        /// <summary>
        /// Writes a non-public instance field by walking from the runtime type up through its base
        /// classes. DeclaredOnly means each class is asked only about its own fields, which is how
        /// private fields of a base class are reached. The field must exist somewhere in the chain:
        /// past System.Object the type becomes null and the loop throws.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); ; type = type.BaseType)
                if (type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly) is { } info)
                {
                    info.SetValue(target, value);
                    return;
                }
        }

        /// <summary>
        /// Spawns a job car, opens both debug windows, picks the car by its name in the Cars list,
        /// and hides a hand-made object through its row in the objects window.
        /// </summary>
        [Fact]
        public void DebugWindows_CarsWindowListsTheJobCarAndObjectsWindowTogglesByName()
        {
            TestGame.Start();
            // The object exists only so the objects window has a row with this exact name; the
            // last assertions check that it ends up inactive.
            var plot = new GameObject("Plot_Scrapyard");
            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            // Ten frames give the spawned job car time to appear and be listed before the windows
            // open.
            TestGame.Frames(10);

            DebugLogConsole.ExecuteCommand("car_debug true");
            DebugLogConsole.ExecuteCommand("objects_debug true");
            TestGame.Frames(2);
            var cars = Find<CarsInfoDebugWindow>();
            string name = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car.Identifier.CarName;
            // The header whose label equals the garaged car's name is selected; First throws if
            // the list has no such car.
            Button header = cars.transform.Find("Cars").GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMP_Text>().text == name);
            header.onClick.Invoke();
            TestGame.Frames(1);
            var rows = Find<DisableObjectsDebugWindow>().transform.Find("Rows");
            // Each toggle's row label is read from its parent, so the match is on the row text,
            // not on the toggle itself.
            Toggle plotToggle = rows.GetComponentsInChildren<Toggle>().First(t => t.transform.parent.GetComponentInChildren<TMP_Text>().text == "Plot_Scrapyard");
            plotToggle.isOn = false;

            // Turning car_debug off must disable the same canvas this line sees as enabled.
            Assert.True(cars.GetComponent<Canvas>().enabled);
            Assert.Equal(name, Text(cars, "Name").text);
            Assert.Contains("pixels", Text(cars, "Info").text);
            Assert.False(plot.activeSelf);
            DebugLogConsole.ExecuteCommand("car_debug false");
            Assert.False(cars.GetComponent<Canvas>().enabled);
        }

        /// <summary>
        /// Starts the performance route from the console, checks that it is running, then checks
        /// that it stops and leaves exactly one new CSV with the expected header.
        /// </summary>
        [Fact]
        public void PerformanceTest_RunsTheRouteAndWritesItsCsv()
        {
            TestGame.Start();
            string folder = Path.Combine(Application.persistentDataPath, "Tests");
            // Files left by earlier runs are counted first, so the check below expects before + 1,
            // not 1. A folder that does not exist yet counts as zero.
            int before = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.csv").Length : 0;

            DebugLogConsole.ExecuteCommand("test_performance");
            TestGame.Seconds(2);
            var tester = Find<PerformanceTester>();
            Assert.True(tester.IsTesting);
            TestGame.Seconds(5);

            Assert.False(tester.IsTesting);
            // The newest file by write time is taken as the one this run produced.
            string csv = Directory.GetFiles(folder, "*.csv").OrderBy(File.GetLastWriteTimeUtc).Last();
            Assert.Equal(before + 1, Directory.GetFiles(folder, "*.csv").Length);
            Assert.StartsWith("Time;FPS;Position;Rotation", File.ReadAllText(csv));
        }

        /// <summary>
        /// Hides clouds, teleports the player, doubles the movement speed and spawns the quest
        /// debug toolbox through console commands, then turns clouds back on.
        /// </summary>
        [Fact]
        public void WorldCommands_CloudsTeleportSpeedAndQuestDebugItems()
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            TestGame.Seconds(9.5f);
            var clouds = Content.Load<CloudLayer>("Screens/Clouds");

            DebugLogConsole.ExecuteCommand("set_clouds false");
            // The position is given as x,y,z separated by commas; one frame passes before the
            // position is checked.
            DebugLogConsole.ExecuteCommand("tp 12.5,0,-3");
            TestGame.Frames(1);

            DebugLogConsole.ExecuteCommand("set_speed_modifier 2");
            DebugLogConsole.ExecuteCommand("spawn_quest_debug_items");

            Assert.False(clouds.active);
            Assert.Equal(new Vector3(12.5f, 0f, -3f), player.transform.position);
            // The value is read back through the movement controller's velocity modifier, so the
            // command must feed that modifier and not a separate speed field.
            Assert.Equal(2f, player.GetModule<PolymindGames.MovementSystem.IMovementController>().VelocityModifier.EvaluateValue());
            Assert.True(Find<DebugQuestListener>().transform.Find("DebugToolbox").gameObject.activeSelf);
            DebugLogConsole.ExecuteCommand("set_clouds true");
            Assert.True(clouds.active);
        }

        /// <summary>
        /// Loads the intro over a hidden room load and checks that a short hold of the skip action
        /// does nothing while a longer hold ends the intro and lets the room finish loading.
        /// </summary>
        [Fact]
        public void Intro_PlaysWhileTheRoomLoadsAndHoldingSkipLetsTheRoomStart()
        {
            TestGame.Start();
            var loader = Game.Instance.SceneLoader;
            var skip = Content.Load<UnityEngine.InputSystem.InputActionReference>("Screens/Input/SkipIntro").action;

            loader.LoadSceneHidden(Game.Instance.Database.Scenes.Intro);
            TestGame.Seconds(2f);
            var intro = Find<Dalmelix.Intro.IntroController>();
            // After two seconds the bar is full and the loading group is hidden, yet the loader
            // still reports loading: the room waits for the intro to end.
            Assert.Equal(1f, intro.transform.Find("Loading/Bar").GetComponent<SlicedFilledImage>().fillAmount);
            Assert.False(intro.transform.Find("Loading").gameObject.activeSelf);
            Assert.Equal("Hold Space to skip", Text(intro, "Skip").text);
            Assert.True(Text(intro, "Captions/Town").color.a > 0f);
            Assert.True(loader.IsLoading);

            // A hold of 0.3 s followed by release must not skip: the intro still exists and
            // loading continues.
            skip.Fire(UnityEngine.InputSystem.InputActionPhase.Started);
            TestGame.Seconds(0.3f);
            skip.Fire(UnityEngine.InputSystem.InputActionPhase.Canceled);
            TestGame.Frames(2);
            // Unity's overloaded == treats a destroyed object as null, which is how this line and
            // the later intro == null tell whether the intro was torn down.
            Assert.True(intro != null && loader.IsLoading);
            skip.Fire(UnityEngine.InputSystem.InputActionPhase.Started);
            TestGame.Seconds(1f);

            Assert.True(intro == null);
            Assert.False(loader.IsLoading);
            // The debug window belongs to the room scene, so finding it proves that the room was
            // activated after the skip.
            Assert.NotNull(Find<CarsInfoDebugWindow>());
        }

        /// <summary>
        /// Opens the demo panel's links, checks the two most recently opened URLs, then uses Escape
        /// twice: first to close the bug report and show the panel again, then to leave for the
        /// main menu.
        /// </summary>
        [Fact]
        public void Demo_LinksAreRecordedAndEscapeClosesTheReportThenLeavesForTheMenu()
        {
            TestGame.Start();
            var loader = Game.Instance.SceneLoader;
            var escape = Content.Load<UnityEngine.InputSystem.InputActionReference>("Screens/Input/Close").action;
            loader.LoadScene(Game.Instance.Database.Scenes.Demo, true, true);
            TestGame.Seconds(2f);
            var demo = Find<DemoPanelUI>();
            var panel = demo.GetComponent<PolymindGames.UISystem.PanelUI>();

            demo.OpenForm();
            demo.transform.Find("Discord").GetComponent<Button>().onClick.Invoke();
            // The form and the second button each open one link; TakeLast(2) compares only those
            // two, whatever earlier tests opened.
            Assert.Equal(new[] { "https://example.com/demo-survey?lang=en", "https://example.com/community" }, Application.OpenedURLs.TakeLast(2));
            demo.OpenBugReport();
            // Opening the bug report hides the demo panel, so the first Escape is expected to
            // reverse exactly that.
            Assert.True(BugReportUI.Instance.IsActive && !panel.IsVisible);
            escape.Fire(UnityEngine.InputSystem.InputActionPhase.Performed);
            Assert.True(!BugReportUI.Instance.IsActive && panel.IsVisible);
            escape.Fire(UnityEngine.InputSystem.InputActionPhase.Performed);
            // The second Escape starts a scene change; two seconds let the demo unload, and the
            // destroyed panel then compares equal to null.
            TestGame.Seconds(2f);

            Assert.True(demo == null);
            Assert.Equal("MainMenu", loader.Current.Name);
        }

        /// <summary>
        /// Opens the journal on the quests tab, selects and tracks a quest other than the tracked
        /// one, switches to the car tab, and closes with Escape.
        /// </summary>
        [Fact]
        public void Journal_OpensOnQuestsTrackingAnotherQuestAndTabsSwitch()
        {
            TestGame.Start();
            TestGame.Seconds(9.5f);
            DebugLogConsole.ExecuteCommand("quest_activate quest_first_job");
            TestGame.Seconds(1.5f);
            var quests = GameplayManager.GetManager<IQuestsManager>();

            GeneralPanelUI.Toggle();
            var journal = Find<GeneralPanelUI>();
            var labels = journal.transform.Find("Quests/List").GetComponentsInChildren<Dalmelix.UI.Quests.DetailsLabelUI>();
            Assert.True(GeneralPanelUI.IsVisible);
            Assert.Equal(quests.GetTrackedQuest().Quest.Title, Text(journal, "Quests/Details/Title").text);
            // First needs at least one listed quest that is not the tracked one, which is why two
            // quests must be active by this point.
            var other = labels.First(l => l.Quest != quests.GetTrackedQuest().Quest);
            other.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(other.Quest.Title, Text(journal, "Quests/Details/Title").text);
            journal.transform.Find("Quests/Details/Track").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(other.Quest, quests.GetTrackedQuest().Quest);

            // Switching the tab toggle hides the quests panel and shows the car panel in the same
            // call, without a frame in between.
            journal.transform.Find("CarTab").GetComponent<Toggle>().isOn = true;
            Assert.False(Find<QuestsPanelUI>().IsVisible);
            Assert.True(Find<PlayerCarPanelUI>().IsVisible);
            // The wait passes the journal's Escape cooldown; the next test shows that an earlier
            // Escape keeps it open.
            TestGame.Seconds(0.3f);
            InputManager.PressEscape();
            Assert.False(GeneralPanelUI.IsVisible);
        }

        /// <summary>
        /// Escape right after opening is ignored, and one pressed 0.3 s later closes the journal.
        /// </summary>
        [Fact]
        public void Journal_EscapeWithinTheCooldownKeepsItOpenAndALaterEscapeClosesIt()
        {
            TestGame.Start();
            TestGame.Seconds(1);

            GeneralPanelUI.Toggle();
            Assert.True(GeneralPanelUI.IsVisible);
            InputManager.PressEscape();
            Assert.True(GeneralPanelUI.IsVisible);
            TestGame.Seconds(0.3f);
            InputManager.PressEscape();
            Assert.False(GeneralPanelUI.IsVisible);
        }

        /// <summary>
        /// Accepts a job, clears tracking so the details start in the untracked state, then checks
        /// that the jobs tab lists it and that its details can track it.
        /// </summary>
        [Fact]
        public void Journal_JobsTabListsTheAcceptedJobAndItsDetailsTrackIt()
        {
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            TestGame.Frames(10);
            DebugLogConsole.ExecuteCommand("job_accept");
            TestGame.Seconds(1);
            var jobs = GameplayManager.GetManager<IJobsManager>();
            JobData data = jobs.GetTrackedJob();
            // With tracking cleared, the button reads Track; after the click it must read Tracked
            // and stop being interactable.
            jobs.SetTrackedJob(null);

            GeneralPanelUI.Toggle();
            var journal = Find<GeneralPanelUI>();
            journal.transform.Find("JobsTab").GetComponent<Toggle>().isOn = true;
            // Single requires exactly one job label, the one just accepted.
            var label = journal.transform.Find("Jobs/List").GetComponentsInChildren<Dalmelix.UI.Quests.DetailsLabelUI>().Single();
            Assert.Equal(data.Job, label.Job);
            label.Select();
            var details = Find<DetailedJobInfoUI>();
            Assert.True(details.IsVisible);
            Assert.Equal(data.Job.Title, Text(details, "Title").text);
            // The task line in the details must match the description that the car's single task
            // tracker gives; Single fails if the car has more than one.
            Assert.Equal(data.Car.GetModule<Dalmelix.Vehicles.ICarJobsModule>().TasksTrackers.Single().GetTaskDescription(), details.transform.Find("Tasks").GetComponentInChildren<TaskTrackerUI>().GetComponentInChildren<TMP_Text>().text);
            Assert.Equal("0%", Text(details, "Progress").text);
            Assert.Equal("Track", Text(details, "Track/Label").text);

            details.transform.Find("Track").GetComponent<Button>().onClick.Invoke();
            Assert.Same(data, jobs.GetTrackedJob());
            Assert.Equal(("Tracked", false), (Text(details, "Track/Label").text, details.transform.Find("Track").GetComponent<Button>().interactable));
            // The wait passes the journal cooldown before the final toggle closes it.
            TestGame.Seconds(0.3f);
            GeneralPanelUI.Toggle();
        }

        /// <summary>
        /// Raises pause events on the event bus and checks the pause indicator's alpha, then mounts
        /// the bicycle and checks that only the bike hints show until the player leaves.
        /// </summary>
        [Fact]
        public void Hud_PauseEventShowsTheIndicatorAndRidingTheBikeShowsOnlyTheBikeHints()
        {
            TestGame.Start();
            var pause = Find<PauseIndicator>().GetComponent<CanvasGroup>();
            var vehicle = Find<VehicleUI>().transform;
            var bus = GameplayManager.GetManager<IEventBus>();
            var handler = PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.InteractionHandler>();

            bus.Rise(new PauseChangedEvent(true));
            // The alpha changes inside Rise itself; no frame passes between the event and the
            // check.
            Assert.Equal(1f, pause.alpha);
            bus.Rise(new PauseChangedEvent(false));
            Assert.Equal(0f, pause.alpha);

            // Hovering the bicycle's possession interactable and then interacting is the same path
            // a player takes to mount it.
            handler.SetHoverTarget(Find<Dalmelix.Vehicles.BicycleVehicle>().GetComponentInChildren<Dalmelix.Vehicles.VehiclePossessionInteractable>());
            handler.Interact();
            Assert.True(vehicle.Find("Bike").gameObject.activeSelf && !vehicle.Find("Car").gameObject.activeSelf);
            TestGame.Seconds(0.3f);
            PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Vehicles.IDrivingModule>().LeaveVehicle();
            Assert.False(vehicle.Find("Bike").gameObject.activeSelf);
        }

        /// <summary>
        /// Starts the still with mash and water and checks the countdown text and fill bar.
        /// </summary>
        [Fact]
        public void Hud_BrewingTimerCountsDownAndFillsItsBar()
        {
            TestGame.Start();
            var station = GameObject.Find("GameRoom/Fluids/Still/CreatingStation").GetComponent<Dalmelix.Interactables.FluidCreatingStation>();
            var timer = station.GetComponentInChildren<TimerUI>();
            station.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/Mash").GetFluid(1000));
            station.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/Water").GetFluid(500));

            station.StartProcess();
            TestGame.Frames(1);
            // One frame after the start the label reads 00:02; after one second it reads 00:01,
            // and a fill between 0.4 and 0.6 matches about half of the two seconds being left.
            Assert.Equal("00:02", timer.GetComponent<TMP_Text>().text);
            TestGame.Seconds(1);

            Assert.Equal("00:01", timer.GetComponent<TMP_Text>().text);
            Assert.InRange(timer.GetComponent<Image>().fillAmount, 0.4f, 0.6f);
        }

        /// <summary>
        /// Builds a dismantle condition trigger at runtime and checks the dismantle panel's stage
        /// labels, progress, stage colors and timer, and when its condition is met.
        /// </summary>
        [Fact]
        public void Hud_DismantleShowsItsStagesMarksThoseReachedAndItsTimerEndsTheCondition()
        {
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("job_spawn job_battery");
            TestGame.Frames(10);
            DebugLogConsole.ExecuteCommand("job_accept");
            DebugLogConsole.ExecuteCommand("quest_activate quest_brew");
            TestGame.Seconds(1.5f);
            var holder = new GameObject("Dismantle");
            // The holder stays inactive while private fields are written, so the trigger's setup
            // runs only at SetActive(true) and sees the condition, the callback and the config.
            holder.SetActive(false);
            var trigger = holder.AddComponent<Dalmelix.Quests.Conditions.DismantleCarConditionTrigger>();
            Set(trigger, "m_Condition", Game.Instance.Database.Scriptables.Get<Dalmelix.Quests.Conditions.StageCondition>("cond_brew_started"));
            Set(trigger, "m_Callback", new UnityEngine.Events.UnityEvent());
            var config = new Dalmelix.Quests.Conditions.DismantleQuestConfig { Duration = 2f };
            // Two stages at progress 0.5 and 1 pay 10 and 50; their labels are checked below.
            config.Stages.Add(new() { Progress = 0.5f, Money = 10 });
            config.Stages.Add(new() { Progress = 1f, Money = 50 });
            Set(trigger, "_config", config);
            holder.SetActive(true);
            TestGame.Frames(1);

            var ui = Find<DismantleUI>();
            var stages = ui.transform.Find("Stages").GetComponentsInChildren<TMP_Text>();
            Assert.True(ui.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            Assert.Equal(new[] { "+10 $", "+50 $" }, stages.Select(t => t.text));
            Assert.Equal(("00:02", "0%"), (Text(ui, "Time").text, Text(ui, "Progress").text));
            // Destroying the mirror part takes progress to 100%, so the second stage (threshold 1)
            // takes on the reached color.
            GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car.transform.Find("Mirror").GetComponent<Dalmelix.Vehicles.CarPartSlot>().DestroyPart();
            TestGame.Frames(1);
            Assert.Equal("100%", Text(ui, "Progress").text);
            Assert.Equal(new Color(0.2f, 0.9f, 0.2f, 1f), stages[1].color);
            // With 2 s duration and 1.5 s passed, about 0.5 s is left and the label still reads
            // 00:01 while the condition is not met; one more second reaches 00:00 and meets it.
            TestGame.Seconds(1.5f);
            Assert.Equal("00:01", Text(ui, "Time").text);
            Assert.False(trigger.IsConditionMeet);

            TestGame.Seconds(1f);
            Assert.Equal("00:00", Text(ui, "Time").text);
            Assert.True(trigger.IsConditionMeet);
        }

        /// <summary>
        /// Shows the shell health bar after damage and places two quest indicators, one behind the
        /// camera and one ahead, to check that only the off-screen one is shown at the screen edge.
        /// </summary>
        [Fact]
        public void Hud_ShellBarFollowsAndDrainsAndEdgeIndicatorPointsOnlyAtATargetOffScreen()
        {
            TestGame.Start();
            var shell = Find<Dalmelix.Interactables.MortarShell>();
            var bar = Find<MortarShellUI>();
            Transform camera = Camera.main.transform;
            var behind = new GameObject("Behind").transform;
            // This point lies 10 units behind the camera and 2 to the right, so it is off screen;
            // the other lies 10 units straight ahead, in view.
            behind.position = camera.position - camera.forward * 10f + camera.right * 2f;
            var ahead = new GameObject("Ahead").transform;
            ahead.position = camera.position + camera.forward * 10f;

            MortarShellUI.Show(shell);
            shell.Damage(40f);
            ScreenIndicatorsUI.AddIndicator(behind, QuestMarkerStyle.SideQuest);
            ScreenIndicatorsUI.AddIndicator(ahead, QuestMarkerStyle.SideQuest);
            TestGame.Seconds(0.5f);

            Assert.True(bar.GetComponent<Canvas>().enabled);
            // After 40 damage the bar fill is 0.6, compared to three decimal places.
            Assert.Equal(0.6f, bar.transform.Find("Bar").GetComponent<Image>().fillAmount, 3);
            // The bar sits 0.5 units above the shell.
            Assert.Equal(shell.transform.position + new Vector3(0f, 0.5f, 0f), bar.transform.position);
            var indicators = Find<ScreenIndicatorsUI>().GetComponentsInChildren<ScreenBorderIndicatorUI>();
            // Indicators are expected in the order they were added: the behind one visible, the
            // ahead one hidden.
            Assert.Equal(new[] { 1f, 0f }, indicators.Select(i => i.GetComponent<CanvasGroup>().alpha));
            // The behind target is pinned 50 pixels in from the right edge at half the screen
            // height.
            Assert.Equal(new Vector3(Screen.width - 50f, Screen.height / 2f, 0f), indicators[0].transform.position);
        }

        /// <summary>
        /// Adds a vignette to the scene's volume profile and checks that the animator drives its
        /// intensity while enabled and restores both values when disabled.
        /// </summary>
        [Fact]
        public void Vignette_AnimatedWhileEnabledAndRestoredWhenDisabled()
        {
            TestGame.Start();
            var vignette = ScriptableObject.CreateInstance<Vignette>();
            // Roundness override starts on so the test can see the animator switch it off and back
            // on.
            vignette.roundness.overrideState = true;
            Object.FindAnyObjectByType<Volume>().profile.components.Add(vignette);
            var animate = new GameObject("Vignette").AddComponent<Dalmelix.Effects.AnimateVignette>();

            animate.Intensity = 0.7f;
            TestGame.Frames(1);
            Assert.Equal((0.7f, false), (vignette.intensity.value, vignette.roundness.overrideState));
            animate.enabled = false;

            // No frame passes after disabling: the restore happens when enabled becomes false.
            Assert.Equal((0f, true), (vignette.intensity.value, vignette.roundness.overrideState));
        }

        /// <summary>
        /// Hovers the wrench and checks that the tool panel, not the generic info panel, shows its
        /// title and interaction row, then clears the hover and checks that the panel hides.
        /// </summary>
        [Fact]
        public void HoverInfo_ToolPanelShowsTheHoveredToolAndHidesWhenNothingIsHovered()
        {
            TestGame.Start();
            var wrench = GameObject.Find("GameRoom/Hands/Wrench").GetComponent<Dalmelix.Interactables.ToolWrench>();
            var handler = PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.InteractionHandler>();
            var tool = Find<Dalmelix.UI.Interaction.ToolsInfoDisplayUI>();
            TestGame.Frames(1);

            handler.SetHoverTarget(wrench);
            TestGame.Frames(1);
            Assert.True(tool.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            Assert.Equal("Wrench", Text(tool, "Title").text);
            Assert.Equal(new[] { "" }, tool.transform.Find("Interactions").GetComponentsInChildren<Dalmelix.UI.LocalizedControlUI>().Select(row => row.GetComponent<TMPro.TMP_Text>().text));
            Assert.False(Find<Dalmelix.UI.Interaction.UIGenericInteractableInfoDisplayUI>().GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);

            handler.SetHoverTarget(null);
            TestGame.Frames(1);
            Assert.False(tool.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
        }

        /// <summary>
        /// Restarts the room and reloads it by name, checking each time that the room's debug
        /// window is replaced, and captures log messages to check the auto save command's reply.
        /// </summary>
        [Fact]
        public void SceneCommands_RestartAndLoadByNameReplaceTheGameRoom()
        {
            TestGame.Start();
            var logs = new System.Collections.Generic.List<string>();
            // Every message text is collected; the handler is removed before the asserts so it
            // does not outlive this test.
            Application.LogCallback capture = (text, stack, type) => logs.Add(text);
            Application.logMessageReceived += capture;
            var first = Find<CarsInfoDebugWindow>();

            DebugLogConsole.ExecuteCommand("rr");
            TestGame.Seconds(3);
            var second = Find<CarsInfoDebugWindow>();
            // A restart destroys the old window and creates a new one.
            Assert.True(first == null && second != null);
            // Loading an unknown scene name comes first and is not asserted on; after the valid
            // load, exactly one window must exist.
            DebugLogConsole.ExecuteCommand("ls NoSuchScene");
            DebugLogConsole.ExecuteCommand("ls GameRoom");
            TestGame.Seconds(3);
            DebugLogConsole.ExecuteCommand("auto_save_remaining_cooldown");
            Application.logMessageReceived -= capture;

            Assert.True(second == null);
            Assert.Single(Object.FindObjectsByType<CarsInfoDebugWindow>(FindObjectsSortMode.None));
            Assert.Contains("Auto Save is ready to save!", logs);
        }

        /// <summary>
        /// Fills the bug report form, checks when Accept is enabled, sends it and checks the
        /// appended card line, the confirmation panel and closing by Escape.
        /// </summary>
        [Fact]
        public void BugReport_AcceptNeedsBothFieldsAndSendingRecordsTheCard()
        {
            TestGame.Start();
            var report = Find<InGameBugReportUI>();
            var form = report.GetComponent<BugReportUI>();
            var accept = form.transform.Find("Accept").GetComponent<Button>();
            string cards = Path.Combine(Application.persistentDataPath, TrelloPoster.CardsFileName);
            // Existing lines are counted first so the check can expect exactly one new line.
            int before = File.Exists(cards) ? File.ReadAllLines(cards).Length : 0;

            report.Show();
            form.transform.Find("Title").GetComponent<TMP_InputField>().text = "Car falls through floor";
            Assert.False(accept.interactable);
            form.transform.Find("Description").GetComponent<TMP_InputField>().text = "Car drops";
            // A title with a short description keeps Accept disabled; the longer description
            // enables it.
            Assert.False(accept.interactable);
            form.transform.Find("Description").GetComponent<TMP_InputField>().text = "After the jack is lowered the car drops.";
            Assert.True(accept.interactable);
            accept.onClick.Invoke();
            TestGame.Frames(1);

            string[] lines = File.ReadAllLines(cards);
            Assert.Equal(before + 1, lines.Length);
            Assert.Contains("list-en", lines[^1]);
            Assert.True(form.GetComponentsInChildren<UIConfirmPanel>().Single().IsActive);
            // PressEscape returns whether something handled the key; here the form takes it and
            // closes.
            Assert.True(InputManager.PressEscape());
            Assert.False(form.IsActive);
        }

        /// <summary>
        /// Shows a note that types itself in, checks that the untyped tail is hidden by a color
        /// tag, that the first Escape completes the text, and that a later Escape closes the note
        /// and runs the callback.
        /// </summary>
        [Fact]
        public void Readable_TypesTheNoteAndEscapeSkipsThenClosesAfterTheCooldown()
        {
            TestGame.Start();
            var config = Content.Load<ReadableConfig>("Screens/Note");
            bool finished = false;

            ReadablePanelUI.Show(config, () => finished = true);
            TestGame.Seconds(1);
            var text = Find<ReadableContentUI>().GetComponent<TMP_Text>();
            Assert.StartsWith("Gone", text.text);
            Assert.Contains("<color=#0000>", text.text);
            InputManager.PressEscape();
            TestGame.Frames(1);
            // The first Escape only reveals the whole text; the callback has not run.
            Assert.Equal("Gone fishing. Back on Monday.", text.text);
            Assert.False(finished);

            TestGame.Frames(1);
            InputManager.PressEscape();
            Assert.True(finished);
        }

        /// <summary>
        /// Escape pressed at once, and again within the cooldown, is taken by the note but does not
        /// close it; after 0.6 s Escape closes it and runs the callback.
        /// </summary>
        [Fact]
        public void Readable_EscapeWithinTheCooldownKeepsTheNoteOpenAndItClosesLater()
        {
            TestGame.Start();
            var config = Content.Load<ReadableConfig>("Screens/Note");
            bool finished = false;
            ReadablePanelUI.Show(config, () => finished = true);
            InputManager.PressEscape();

            Assert.True(InputManager.PressEscape());
            Assert.False(finished);
            TestGame.Seconds(0.6f);
            Assert.True(InputManager.PressEscape());
            Assert.True(finished);
        }

        /// <summary>
        /// Switches the locale while the note is showing and checks that the full text appears in
        /// the new language.
        /// </summary>
        [Fact]
        public void Readable_LocaleChangeShowsTheWholeNoteInTheNewLanguage()
        {
            TestGame.Start();
            ReadablePanelUI.Show(Content.Load<ReadableConfig>("Screens/Note"), null);
            TestGame.Frames(5);
            var text = Find<ReadableContentUI>().GetComponent<TMP_Text>();

            try
            {
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.First(l => l.Identifier.Code == "pl");
                TestGame.Seconds(1);

                Assert.Equal("Poszedłem na ryby. Wracam w poniedziałek.", text.text);
            }
            finally
            {
                // The English locale is restored even if the assertion fails, since other tests
                // compare English strings.
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.First(l => l.Identifier.Code == "en");
            }
        }

        /// <summary>
        /// Adds money and checks that the HUD label follows the manager's balance, and that a 0.5 s
        /// fade is fully opaque one second later.
        /// </summary>
        [Fact]
        public void Hud_MoneyFollowsTheBalanceAndTheFadeCoversTheScreen()
        {
            TestGame.Start();
            var money = Find<MoneyPanelUI>();

            DebugLogConsole.ExecuteCommand("add_money 25");
            BackgroundFadeUI.FadeIn(0.5f);
            TestGame.Seconds(1);

            int balance = GameplayManager.GetManager<ICurrencyManager>().Money;
            // The expected text is built from the manager's balance, not from the 25 added, so any
            // starting balance works.
            Assert.Equal($"{balance} $", money.GetComponent<TMP_Text>().text);
            Assert.Equal(1f, Find<BackgroundFadeUI>().GetComponent<CanvasGroup>().alpha);
        }

        /// <summary>
        /// Saves an edited sign, checks which text and color reach the callbacks, then reopens it
        /// and cancels with Escape.
        /// </summary>
        [Fact]
        public void Sign_SaveKeepsTheEditAndEscapeCancelsBackToTheOriginal()
        {
            TestGame.Start();
            string text = "OPEN";
            Color color = Color.white;
            var sign = Find<SignUI>();
            var input = sign.transform.Find("Text").GetComponent<TMP_InputField>();

            SignUI.Show(text, color, 0.1f, t => text = t, c => color = c);
            input.text = "CLOSED\nfor\nlunch";
            sign.transform.Find("Colors").GetComponentsInChildren<Button>()[1].onClick.Invoke();
            sign.transform.Find("Save").GetComponent<Button>().onClick.Invoke();
            // Of the three typed lines only the first two are kept, and the second color button
            // gives the saved red.
            Assert.Equal(("CLOSED\nfor", new Color(0.9f, 0.2f, 0.2f, 1f)), (text, color));

            SignUI.Show(text, color, 0.1f, t => text = t, c => color = c);
            input.text = "X";
            // The limit label counts the one typed character against 40.
            Assert.Equal("1/40", Text(sign, "Limit").text);
            InputManager.PressEscape();
            Assert.Equal("CLOSED\nfor", text);
            Assert.False(sign.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            // Neither closing left a callback of the sign: the next Escape opens the pause menu.
            InputManager.PressEscape();
            Assert.True(GameObject.Find("GameRoom/Pause/Menu").GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
        }

        /// <summary>
        /// Starts a 2 s countdown and a text display together, records each distinct countdown
        /// value frame by frame, and checks the values and the display's end state.
        /// </summary>
        [Fact]
        public void Overlays_CountdownTicksToZeroAndTextDisplayFadesAway()
        {
            TestGame.Start();
            var shown = new System.Collections.Generic.List<string>();
            bool counted = false, displayed = false;
            var value = Text(Find<CountdownUI>(), "Value");

            CountdownUI.Countdown(2f, () => counted = true);
            TextDisplayUI.Show(0.2f, 0.5f, new UnityEngine.Localization.LocalizedString("Screens", "Note"), () => displayed = true);
            // The loop stops when the countdown callback runs or after 300 frames, whichever comes
            // first; a value is recorded only when it differs from the last one.
            for (int i = 0; i < 300 && !counted; i++)
            {
                TestGame.Frames(1);
                if (shown.LastOrDefault() != value.text)
                    shown.Add(value.text);
            }

            Assert.Equal(new[] { "2", "1", "0" }, shown);
            Assert.True(displayed);
            Assert.Equal("Gone fishing. Back on Monday.", Text(Find<TextDisplayUI>(), "Text").text);
            // By the time the countdown ends, the display has finished and disabled its canvas but
            // kept its text.
            Assert.False(Find<TextDisplayUI>().GetComponent<Canvas>().enabled);
        }

        /// <summary>
        /// Shows credits without skipping, checks that Escape leaves them open while music plays,
        /// then that they close by themselves and Escape reaches the pause menu.
        /// </summary>
        [Fact]
        public void InGameCredits_WithoutSkipEscapeKeepsThemAndTheyCloseThemselves()
        {
            TestGame.Start();
            Assert.True(PolymindGames.UISystem.PlayerUIManager.TryGetPanel(out InGameCreditsUI credits));
            var menu = credits.GetComponent<Dalmelix.UI.Settings.CreditsUI>();

            credits.Show(new Dalmelix.UI.Settings.CreditsConfig(false, true, false));
            TestGame.Seconds(1);
            InputManager.PressEscape();
            Assert.True(menu.IsActive);
            Assert.True(credits.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(new[] { "The workshop", "The mechanic", "Every customer" }, menu.transform.Find("View/Content").GetComponentsInChildren<TMP_Text>().Select(t => t.text));
            // Eight more seconds let the credits finish; afterwards Escape must open the pause
            // menu, so the credits leave no Escape handler behind.
            TestGame.Seconds(8);

            Assert.False(menu.IsActive);
            InputManager.PressEscape();
            Assert.True(GameObject.Find("GameRoom/Pause/Menu").GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
        }

        /// <summary>
        /// Uses host script lines to pause, visit the save window and settings and return to the
        /// menu each time, then resumes.
        /// </summary>
        [Fact]
        public void PauseMenu_EscapeStopsTimeUntilResumed_AndTheSaveWindowReturnsToIt()
        {
            TestGame.Start();
            var indicator = GameObject.Find("GameRoom/Screens/Pause").GetComponent<CanvasGroup>();
            var menu = GameObject.Find("GameRoom/Pause/Menu").GetComponent<PolymindGames.UISystem.PanelUI>();

            Host.Program.RunLine("escape");
            Assert.True(menu.IsVisible);
            // Pausing sets the time scale to 0 and shows the pause indicator; resuming must
            // restore 1 and 0.
            Assert.Equal((0f, 1f), (Time.timeScale, indicator.alpha));

            Host.Program.RunLine("click GameRoom/Pause/Menu/Save");
            Assert.True(Simplicity.SaveSystem.UI.SaveGameWindowUI.Instance.IsActive);
            Assert.False(menu.IsVisible);
            Host.Program.RunLine("escape");
            Assert.False(Simplicity.SaveSystem.UI.SaveGameWindowUI.Instance.IsActive);
            Assert.True(menu.IsVisible);

            Host.Program.RunLine("click GameRoom/Pause/Menu/Settings");
            Assert.True(Dalmelix.UI.Settings.SettingsUI.Instance.IsActive);
            // Revert in the settings screen returns to the pause menu.
            Host.Program.RunLine("click GameRoom/Settings/Screen/Revert");
            Assert.True(menu.IsVisible);

            Host.Program.RunLine("escape");
            Assert.False(menu.IsVisible);
            Assert.Equal((1f, 0f), (Time.timeScale, indicator.alpha));
        }

        /// <summary>
        /// Pauses, loads the main menu while paused, and presses Escape again; the time scale must
        /// then be 1, so nothing from the paused room kept time stopped.
        /// </summary>
        [Fact]
        public void PauseMenu_LeavingTheRoomWhilePaused_LeavesNoEscapeCallbackOfIt()
        {
            TestGame.Start();

            foreach (string line in new[] { "escape", "ls MainMenu", "escape" })
                Host.Program.RunLine(line);

            Assert.Equal(1f, Time.timeScale);
        }
    }
}
