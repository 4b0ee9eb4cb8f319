/*
 * Drives the garage job cycle from end to end: jobs are spawned, accepted, worked, completed,
 * cancelled or rejected. This runs through console commands (DebugLogConsole and the host's
 * scripted input lines) and through direct JobsManager calls. Work is played by attaching parts to
 * car slots, pouring or draining fluids, and sweeping paint and grinder tools over the hood with
 * raycasts. The tests then compare tracker states, gameplay counters, the player's money and the
 * job screens. Each test calls TestGame.Start first; the waits in frames or seconds give the game
 * time to spawn and move cars and to batch tracker updates before assertions run.
 */
using System.Linq;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.UI;
using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using IngameDebugConsole;
using MELRALIX;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class JobsTests
    {
        /// <summary>
        /// Casts to the concrete manager, from which the tests read events, the queue, the job
        /// index and the job list; the cast throws if another IJobsManager is registered.
        /// </summary>
        private static JobsManager Manager => (JobsManager)GameplayManager.GetManager<IJobsManager>();
        private static ICurrencyManager Money => GameplayManager.GetManager<ICurrencyManager>();
        /// <summary>
        /// Reads a gameplay counter such as "jobs_completed", giving 0 for one never written.
        /// </summary>
        private static int Counter(string key) => GameplayManager.GetManager<IGameplayDataManager>().GetValue(key, 0);

        /// <summary>
        /// Spawns a job by its console id and returns the job waiting in the garage; with accept
        /// set, it also accepts the job and waits a second before reading it.
        /// </summary>
        private static JobData Spawn(string id, bool accept = false)
        {
            DebugLogConsole.ExecuteCommand("job_spawn " + id);
            // Ten frames pass before the garaged job is read, so the spawn has taken effect.
            TestGame.Frames(10);
            if (accept)
            {
                DebugLogConsole.ExecuteCommand("job_accept");
                TestGame.Seconds(1);
            }
            return Manager.GetGaragedJob();
        }

        private static CarPartSlot Slot(JobData data, string slot)
        {
            // Looks up a slot by its identifier asset under Jobs/Cars, e.g. "BatterySlot".
            data.Car.GetModule<ICarStructureModule>().TryGetSlot(Content.Load<CarSlotIdentifier>("Jobs/Cars/" + slot), out var found);
            return found;
        }

        /// <summary>
        /// Spawns a new part at the origin, asserts the slot takes it, then waits half a second so
        /// the trackers see the mount.
        /// </summary>
        private static void MountNew(JobData data, string slot, string part)
        {
            var spawned = Content.Load<CarPart>("Jobs/Cars/" + part).SpawnPrefab(Vector3.zero, Quaternion.identity);
            Assert.True(Slot(data, slot).Attach(spawned.GetComponent<CarPartBehaviour>()));
            TestGame.Seconds(0.5f);
        }

        // The room's body tools, e.g. Tool<GrinderTool>("Grinder").
        private static T Tool<T>(string key) where T : Component => GameObject.Find("GameRoom/Body/" + key).GetComponent<T>();

        /// <summary>
        /// States in the module's tracker order, so tests compare them position by position, e.g.
        /// [Failed, InProgress] for the oil job's two trackers.
        /// </summary>
        internal static TaskState[] States(JobData data) => data.Car.GetModule<ICarJobsModule>().TasksTrackers.Select(t => t.CurrentState).ToArray();

        /// <summary>Sweeps the tool over the hood from its left edge to <paramref name="right"/>, bottom up to <paramref name="top"/>.</summary>
        internal static void Work(JobData data, DecalsPaintingTool tool, float right, float top = 0.45f)
        {
            // Each ray starts 1 unit on −z from the hood at offset (x, y) and travels +z for up to
            // 2 units, so only points landing on something within reach reach the tool; the grid
            // steps 0.1 from −0.45.
            Vector3 hood = data.Car.transform.Find("Body/Hood").position;
            for (float y = -0.45f; y <= top; y += 0.1f)
                for (float x = -0.45f; x <= right; x += 0.1f)
                    if (Physics.Raycast(new Ray(hood + new Vector3(x, y, -1f), Vector3.forward), out RaycastHit hit, 2f))
                        tool.HandleHit(hit);
            // 0.3 s lets the batched layer updates run before the states are read.
            TestGame.Seconds(0.3f);
        }

        [Fact]
        public void Spawn_ByCommand_CarArrivesWithItsTasks()
        {
            JobData spawned = null;
            TestGame.Start();
            // The spawn event must hand over the same JobData that the garage then reports.
            Manager.OnJobSpawned += d => spawned = d;
            JobData data = Spawn("job_battery");

            Assert.Same(spawned, data);
            Assert.False(data.IsAccepted);
            Assert.False(Slot(data, "BatterySlot").IsOccupied);
            Assert.Equal(1, data.Car.GetModule<ICarJobsModule>().TotalTasks);
            Assert.Equal(1, Counter("jobs_spawned"));
            // The plate's second material slot carries the first plate in the game database's
            // list.
            Assert.Same(Game.Instance.Database.RegistrationPlates.List[0], data.Car.transform.Find("Plate").GetComponent<MeshRenderer>().sharedMaterials[1]);
        }

        [Fact]
        public void Spawn_AfterDefaultDelayFromConfiguration_WhileNotLocked()
        {
            TestGame.Start();
            DebugLogConsole.ExecuteCommand("job_lock_spawn 1");
            // While spawning is locked, no job comes even after 31 s.
            TestGame.Seconds(31);
            Assert.Empty(Manager.Jobs);

            DebugLogConsole.ExecuteCommand("job_lock_spawn 0");
            // After unlocking, BatteryJob is expected within ten frames, with the job index at 1.
            TestGame.Frames(10);
            Assert.Equal("BatteryJob", Manager.GetGaragedJob().Job.name);
            Assert.Equal(1, Manager.JobIndex);
        }

        [Fact]
        public void Order_AfterTheStoryJobsTheOthersComeByThemselves_EachOnce()
        {
            TestGame.Start();
            var spawned = new System.Collections.Generic.List<string>();
            Manager.OnJobSpawned += d => spawned.Add(d.Job.name);
            // Spawning delay set to zero; each accept and complete pair below ends the current job
            // so that the next one comes by itself.
            Host.Program.RunLine("job_spawn_delay 0 0");
            Host.Program.RunLine("wait 30");
            for (int i = 0; i < 11; i++)
            {
                Host.Program.RunLine("job_accept");
                Host.Program.RunLine("job_complete");
            }

            // The first two are the story jobs, in order; the first eleven must all differ, which
            // also needs at least eleven spawns.
            Assert.Equal(new[] { "BatteryJob", "MirrorJob" }, spawned.Take(2));
            Assert.Equal(11, spawned.Take(11).Distinct().Count());
        }

        [Fact]
        public void Queue_StoryJobsGoFirst()
        {
            TestGame.Start();
            var plain = Content.Load<Job>("Jobs/MirrorJob");
            // A copy, so setting the private story flag by reflection leaves the loaded asset
            // untouched.
            var story = Object.Instantiate(Content.Load<Job>("Jobs/BatteryJob"));
            typeof(Job).GetField("m_IsStoryJob", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(story, true);

            Manager.QueueGaragedJob(plain);
            Manager.QueueGaragedJob(story);

            // The story job is queued second but listed first.
            Assert.Equal(new[] { story, plain }, Manager.JobsQueue);
        }

        [Fact]
        public void Accept_ByCommand_MovesCarToGarageAndTracksIt()
        {
            JobData accepted = null;
            TestGame.Start();
            Manager.OnJobAccepted += d => accepted = d;
            JobData data = Spawn("job_battery", accept: true);

            Assert.Same(data, accepted);
            Assert.True(data.IsAccepted);
            Assert.Same(data, Manager.GetTrackedJob());
            // An accepted car stands at (0, 0, 5).
            Assert.Equal(new Vector3(0, 0, 5), data.Car.transform.position);
        }

        [Fact]
        public void Work_MountingThePart_CompletesTheTaskAndTheProgressPanelShowsIt()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            // The room's progress panel follows the tracked job.
            var progress = Object.FindAnyObjectByType<JobProgressPanelUI>();
            // Progress text of the panel that follows the tracked job.
            string Shown() => progress.transform.Find("Progress").GetComponent<TMPro.TMP_Text>().text;
            Assert.True(progress.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            Assert.False(data.AreTasksCompleted());
            Assert.Equal("0%", Shown());
            // Before mounting, the task list holds a "Missing parts" row.
            Assert.Equal("Missing parts", progress.transform.Find("Tasks/MissingParts(Clone)/Title").GetComponent<TMPro.TMP_Text>().text);

            MountNew(data, "BatterySlot", "Battery");

            Assert.True(data.AreTasksCompleted());
            Assert.True(Manager.IsJobReadyToComplete(data));
            Assert.Equal("100%", Shown());
        }

        [Fact]
        public void Work_ChangingThePart_TrackerFollowsRemovalAndMountAndJobCompletes()
        {
            TestGame.Start();
            JobData data = Spawn("job_mirror", accept: true);
            // The mirror job has one change-part tracker, in progress while the old mirror is
            // still on.
            var tracker = data.Car.GetModule<ICarJobsModule>().TasksTrackers.OfType<ChangePartTaskTracker>().Single();
            Assert.Equal(TaskState.InProgress, tracker.CurrentState);

            Slot(data, "MirrorSlot").Detach();
            // Removing the old mirror counts as failed until a new one is mounted.
            Assert.Equal(TaskState.Failed, tracker.CurrentState);

            MountNew(data, "MirrorSlot", "Mirror");
            Assert.Equal(TaskState.Completed, tracker.CurrentState);
            // The battery is mounted as well, because an unforced completion does not go through
            // while a required part is absent (see
            // Complete_MissingRequiredPart_IsBlockedUnlessForced).
            MountNew(data, "BatterySlot", "Battery");
            Manager.CompleteJob(data, new JobCompleteConfig(false, true));
            Assert.Equal(1, Counter("jobs_completed"));
        }

        [Fact]
        public void Work_MirrorJobByHand_PartsBoughtInTheShopAreMountedAndTheJobIsPaid()
        {
            TestGame.Start();
            // Played as a player would: take the job from the customer, get 100 money, buy two
            // shop items, carry the battery into its slot, drop the old mirror on the spare hood,
            // and mount the new mirror.
            foreach (string line in new[] { "job_spawn job_mirror", "look Hatchback(Clone)/Customer(Clone)", "interact", "click GameRoom/Jobs/JobInfoUI/Accept",
                "add_money 100", "tp -3,0,2.5", "look GameRoom/Npcs/Shopkeeper", "interact",
                "click GameRoom/Npcs/ShopPanel/Items/Item(Clone)[2]", "click GameRoom/Npcs/ShopPanel/Items/Item(Clone)[1]", "escape",
                "tp -2,0,4.2", "look Battery(Clone)", "hold Player/Input/Primary", "tp 0.6,0,4.5", "look Hatchback(Clone)/Battery", "release Player/Input/Primary",
                "tp -0.9,0,3.5", "look Hatchback(Clone)/Mirror/Mirror", "hold Player/Input/Primary", "look GameRoom/Hands/SpareHood", "release Player/Input/Primary",
                "tp -2,0,4.2", "look Mirror(Clone)", "hold Player/Input/Primary", "look Hatchback(Clone)/Mirror", "release Player/Input/Primary" })
                Host.Program.RunLine(line);
            // Money is read after the purchases, so the 120 checked below is the job's pay alone.
            int before = Money.Money;

            // Talking to the customer again opens the return screen, and its Complete/Return
            // button ends the job.
            foreach (string line in new[] { "look Hatchback(Clone)/Customer(Clone)", "interact", "click GameRoom/Jobs/JobReturnUI/Complete/Return" })
                Host.Program.RunLine(line);

            Assert.Equal(1, Counter("jobs_completed"));
            Assert.Equal(before + 120, Money.Money);
        }

        [Fact]
        public void Work_ChangingTheTire_WheelIsRefusedOnTheGround_TrackerFollowsTheTireOnTheRim()
        {
            TestGame.Start();
            JobData data = Spawn("job_tires", accept: true);
            var tracker = data.Car.GetModule<ICarJobsModule>().TasksTrackers.OfType<ChangeTiresTaskTracker>().Single();
            var wheel = Slot(data, "WheelSlot").CarPart;

            // Its nut holds the wheel until the jack lifts the car.
            foreach (string line in new[] { "tp -0.9,0,4.8", "look TireCar(Clone)/Wheel/Rim", "hold Player/Input/Primary", "look GameRoom/Hands/SpareHood", "release Player/Input/Primary" })
                Host.Program.RunLine(line);
            // After the scripted pull, the same wheel part is still in its slot.
            Assert.Same(wheel, Slot(data, "WheelSlot").CarPart);

            // The tire on the rim is then swapped directly, failing the tracker until a new tire
            // goes on.
            Slot(data, "TireSlot").Detach();
            Assert.Equal(TaskState.Failed, tracker.CurrentState);

            MountNew(data, "TireSlot", "Tire");
            Assert.Equal(TaskState.Completed, tracker.CurrentState);
            Assert.True(data.AreTasksCompleted());
        }

        [Fact]
        public void Work_FluidTasks_AddGradesTheLevelAndChangeOnlyAfterADrain()
        {
            TestGame.Start();
            JobData data = Spawn("job_oil", accept: true);
            var oil = data.Car.GetComponentInChildren<CarFluidContainer>();
            var drain = data.Car.GetComponentInChildren<FlowingOutBehaviour>();
            // Pours engine oil of the given amount straight into the car's container.
            void Pour(float amount) => oil.PourIn(Content.Load<Dalmelix.Fluids.FluidData>("Fluids/EngineOil").GetFluid(amount));
            Assert.Equal(1200, oil.Container.Amount, 3);
            // At the starting level of 1200, the first tracker is already failed and the second is
            // in progress.
            Assert.Equal(new[] { TaskState.Failed, TaskState.InProgress }, States(data));

            // Opens the cap, then pours 1200 more; the first tracker becomes mess-completed, while
            // the second still waits.
            oil.ChangeCapState(true);
            Pour(1200);
            Assert.Equal(new[] { TaskState.MessCompleted, TaskState.InProgress }, States(data));

            // Draining for 1.5 s and closing the drain fails both trackers.
            drain.SetState(true);
            TestGame.Seconds(1.5f);
            drain.SetState(false);
            Assert.Equal(new[] { TaskState.Failed, TaskState.Failed }, States(data));

            // Refilling after the drain completes both trackers.
            Pour(3600);
            Assert.Equal(new[] { TaskState.Completed, TaskState.Completed }, States(data));
            Assert.True(data.AreTasksCompleted());
        }

        [Fact]
        public void SkipTo_ByCommand_CompletesTheJobAndSpawnsTheChosenOneNext()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);

            DebugLogConsole.ExecuteCommand("job_skip_to 1");
            // Skipping to index 1 completes the current job; 31 s covers the wait until MirrorJob
            // spawns and the index reaches 2.
            TestGame.Seconds(31);

            Assert.Equal(1, Counter("jobs_completed"));
            Assert.DoesNotContain(data, Manager.Jobs);
            Assert.Equal("MirrorJob", Manager.GetGaragedJob().Job.name);
            Assert.Equal(2, Manager.JobIndex);
        }

        [Fact]
        public void InfoScreen_AcceptButton_AcceptsTheOfferedJob()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery");
            var screen = Object.FindAnyObjectByType<JobInfoUI>();
            // Shows the info screen for the offered job directly.
            JobInfoUI.Show(data.Job);
            var panel = screen.GetComponent<PolymindGames.UISystem.PanelUI>();
            Assert.True(panel.IsVisible);
            Assert.Equal(3, screen.transform.Find("Tasks").childCount);
            // Tasks has three children, and the first task's description sits on the second one.
            Assert.Equal(data.Job.Tasks[0].Description, screen.transform.Find("Tasks").GetChild(1).GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.Equal("The car has no battery; mount a new one.", screen.transform.Find("Title/Description").GetComponent<TMPro.TMP_Text>().text);

            // Presses Accept through its click event, then waits a second for the accept to take
            // effect.
            screen.transform.Find("Accept").GetComponent<MELRALIX.UI.ExtendedButton>().onClick.Invoke();
            TestGame.Seconds(1);

            Assert.False(panel.IsVisible);
            Assert.True(data.IsAccepted);
            Assert.Same(data, Manager.GetTrackedJob());
        }

        [Fact]
        public void ResultScreen_ShowsGradeAfterCompletingWithResult()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            MountNew(data, "BatterySlot", "Battery");

            Manager.CompleteJob(data, new JobCompleteConfig(true, true));
            // Completing with a result starts the reveal, and 8 s lets it finish.
            TestGame.Seconds(8);

            var screen = Object.FindAnyObjectByType<JobResultUI>();
            Assert.True(JobResultUI.IsVisible);
            Assert.False(screen.IsAnimating);
            Assert.Equal("Perfect", screen.transform.Find("GradeText").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void ResultScreen_EscapeSkipsTheRevealAndAfterClosingEscapeOpensThePauseMenu()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            MountNew(data, "BatterySlot", "Battery");

            Manager.CompleteJob(data, new JobCompleteConfig(true, true));
            TestGame.Seconds(1);
            var screen = Object.FindAnyObjectByType<JobResultUI>();
            Assert.True(JobResultUI.IsVisible && screen.IsAnimating);

            // Escape is consumed by the result screen and skips to the end of the reveal.
            Assert.True(PolymindGames.InputSystem.InputManager.PressEscape());
            Assert.False(screen.IsAnimating);
            Host.Program.RunLine("click GameRoom/Jobs/JobResultUI/Close");
            Assert.False(JobResultUI.IsVisible);

            // The screen left no callback behind: the next Escape opens the pause menu.
            PolymindGames.InputSystem.InputManager.PressEscape();
            Assert.True(GameObject.Find("GameRoom/Pause/Menu").GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
        }

        [Fact]
        public void Work_WashingTheCar_TheWallHoseWalkedToTheCarFollowsTheDirtAndMessCountsWhatIsLeft()
        {
            TestGame.Start();
            JobData data = Spawn("job_wash", accept: true);
            var tracker = data.Car.GetModule<ICarJobsModule>().TasksTrackers.Single();
            // Total dirt left on the car, the value the job's mess config grades.
            float Mess() => data.Car.GetModule<ICarMessModule>().CalculateMess().GetTotal();
            // Sprays the hood's near face column by column, the hose's disc (radius 0.15 of its unit square) every 0.2.
            void Spray(params string[] columns)
            {
                Host.Program.RunLine("hold Player/Input/Primary");
                foreach (string x in columns)
                    foreach (string y in new[] { "-0.4", "-0.2", "0", "0.2", "0.4" })
                        Host.Program.RunLine($"look Hatchback(Clone)/Body/Hood {x},{y},-0.05");
                Host.Program.RunLine("release Player/Input/Primary");
            }
            // Takes the wall hose, then walks forward for 1.5 s toward the car while looking at
            // the hood.
            foreach (string line in new[] { "tp 5,0,2.5", "look GameRoom/Body/Hose", "interact", "look Hatchback(Clone)/Body/Hood", "press Player/Input/Move 1.5 0,1" })
                Host.Program.RunLine(line);

            Spray("-0.4", "-0.2", "0");
            // The left three columns leave the hood partly clean: mess-completed, with mess still
            // left.
            Assert.Equal(TaskState.MessCompleted, tracker.CurrentState);
            Assert.True(Mess() > 0);

            Spray("0.2", "0.4");
            Assert.Equal(TaskState.Completed, tracker.CurrentState);
            // The last two columns leave no mess, which grades Perfect.
            Assert.Equal(0, Mess());
            Assert.Equal(CompleteGrade.Perfect, data.Job.Mess.CalculateGrade(Mess()));
        }

        [Fact]
        public void Work_PaintingThenPolishing_EachTrackerFollowsItsLayer()
        {
            TestGame.Start();
            JobData data = Spawn("job_paint", accept: true);
            var spray = Tool<DecalsPaintingTool>("RedSpray");
            var grinder = Tool<GrinderTool>("Grinder");
            // The polish disc is fitted before any painting.
            grinder.EquipDisc(Tool<GrinderDisc>("PolishDisc"));

            // Two strokes: the colour count is taken at a stroke's first dab and held 0.1 s, and the polish-layer
            // update (batched every 0.25 s, its phase set by Time.time) may come within that; the second stroke's
            // update is sure to count the whole first.
            Work(data, spray, -0.25f);
            Work(data, spray, 0.05f);
            // With half the hood painted, paint is mess-completed and polish has not begun.
            Assert.Equal(new[] { TaskState.MessCompleted, TaskState.InProgress }, States(data));
            Work(data, spray, 0.5f);

            // The paint tracker takes the colour count again on each polish-layer update.
            Work(data, grinder, 0.25f);
            // Polishing the left part already completes the paint task, with polish itself
            // mess-completed.
            Assert.Equal(new[] { TaskState.Completed, TaskState.MessCompleted }, States(data));
            Work(data, grinder, 0.5f);
            Assert.Equal(new[] { TaskState.Completed, TaskState.Completed }, States(data));
        }

        [Fact]
        public void Work_PaintingThePart_TrackerFollowsFreshPaintOnIt()
        {
            TestGame.Start();
            JobData data = Spawn("job_paint_part", accept: true);
            var spray = Tool<DecalsPaintingTool>("RedSpray");
            // The single paint tracker is in progress before any paint.
            Assert.Equal(new[] { TaskState.InProgress }, States(data));

            Work(data, spray, -0.25f);
            Work(data, spray, 0.05f);
            Assert.Equal(new[] { TaskState.MessCompleted }, States(data));

            // A stroke's colour count is taken at its first dab that changes the paint (held 0.1 s), so
            // the last stroke, which only adds the top right corner, counts all the rest.
            Work(data, spray, 0.5f, 0.3f);
            Work(data, spray, 0.5f);
            Assert.Equal(new[] { TaskState.Completed }, States(data));
        }

        [Fact]
        public void Aim_TheRedSprayDabbedOverPointsOfTheHoodCoversItAndCompletesThePaintTask()
        {
            TestGame.Start();
            JobData data = Spawn("job_paint_part", accept: true);
            // Paints through the scripted player input instead of handing hits to the tool.
            Coat("RedSpray");
            Assert.Equal(new[] { TaskState.Completed }, States(data));
        }

        [Fact]
        public void Aim_TheRedSprayOverAWhiteCoatCompletesThePaintTask()
        {
            TestGame.Start();
            JobData data = Spawn("job_paint", accept: true);
            Coat("WhiteSpray");
            // The white spray is dropped before the red one is picked up; the paint task is the
            // first tracker.
            Host.Program.RunLine("press Player/Input/Drop");
            Coat("RedSpray");
            Assert.Equal(TaskState.Completed, States(data)[0]);
        }

        // The spray taken from the bench, its disc (radius 0.15 of the hood's unit square) dabbed every 0.2 over the hood's near face.
        private static void Coat(string spray)
        {
            // Walks to the bench, picks up the spray by interacting, then stands at (0, 0, 4)
            // facing the hood.
            foreach (string line in new[] { "tp 10,0,2.8", "look GameRoom/Body/" + spray, "interact", "tp 0,0,4" })
                Host.Program.RunLine(line);
            string[] at = { "-0.4", "-0.2", "0", "0.2", "0.4" };
            foreach (string y in at)
                foreach (string x in at)
                {
                    Host.Program.RunLine($"look Hatchback(Clone)/Body/Hood {x},{y},-0.05");
                    // A 0.1 s press of the primary input gives one dab at each of the 25 points.
                    Host.Program.RunLine("press Player/Input/Primary 0.1");
                }
        }

        [Fact]
        public void Work_PaintingTheShape_TrackerFollowsTheMatchAndShowsThePreview()
        {
            TestGame.Start();
            JobData data = Spawn("job_paint_shape", accept: true);
            var spray = GameObject.Find("GameRoom/Body/WhiteSpray").GetComponent<DecalsPaintingTool>();
            var hood = data.Car.transform.Find("Body/Hood").GetComponent<MeshRenderer>();
            // Before any paint, the hood's materials are replaced by the single shape preview
            // material.
            Assert.Equal(new[] { Content.Load<Material>("Jobs/Shape/Preview") }, hood.sharedMaterials);

            Work(data, spray, -0.25f);
            Work(data, spray, 0.05f);
            Assert.Equal(new[] { TaskState.MessCompleted }, States(data));

            Work(data, spray, 0.5f);
            Assert.Equal(new[] { TaskState.Completed }, States(data));
        }

        [Fact]
        public void Work_MountingAndChangingMultipleParts_EachTrackerFollowsItsSlots()
        {
            TestGame.Start();
            JobData data = Spawn("job_parts", accept: true);
            Assert.False(Slot(data, "BatterySlot").IsOccupied);
            // The battery slot starts empty and both trackers are in progress.
            Assert.Equal(new[] { TaskState.InProgress, TaskState.InProgress }, States(data));

            MountNew(data, "BatterySlot", "Battery");
            Slot(data, "MirrorSlot").Detach();
            // The battery completes the first tracker; removing the mirror fails the second until
            // a new mirror goes on.
            Assert.Equal(new[] { TaskState.Completed, TaskState.Failed }, States(data));

            MountNew(data, "MirrorSlot", "Mirror");
            Assert.Equal(new[] { TaskState.Completed, TaskState.Completed }, States(data));
            Assert.True(data.AreTasksCompleted());
        }

        [Fact]
        public void Work_RustDentsAndFiller_EachBodyTrackerFollowsItsLayer()
        {
            TestGame.Start();
            JobData data = Spawn("job_bodywork", accept: true);
            var grinder = Tool<GrinderTool>("Grinder");
            grinder.EquipDisc(Tool<GrinderDisc>("RustDisc"));
            var filler = Tool<DecalsPaintingTool>("Filler");

            Work(data, grinder, 0.05f);
            // Grinding off half the rust leaves the first tracker mess-completed.
            Assert.Equal(new[] { TaskState.MessCompleted, TaskState.InProgress, TaskState.InProgress }, States(data));
            Work(data, grinder, 0.5f);
            Work(data, filler, 0.05f);
            Assert.Equal(new[] { TaskState.Completed, TaskState.MessCompleted, TaskState.InProgress }, States(data));

            // The filler leaves the whole stroke to polish; its progress counts only once under a tenth is left.
            Work(data, filler, 0.5f);
            grinder.EquipDisc(Tool<GrinderDisc>("PolishDisc"));
            // Polishing with the top at 0.25 leaves part of the filler, so the third tracker is
            // only mess-completed.
            Work(data, grinder, 0.5f, 0.25f);
            Assert.Equal(new[] { TaskState.Completed, TaskState.Completed, TaskState.MessCompleted }, States(data));
            Work(data, grinder, 0.5f);
            Assert.True(data.AreTasksCompleted());
        }

        [Fact]
        public void ReturnScreen_CompleteOfReadyJob_CompletesItAndCloses()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            MountNew(data, "BatterySlot", "Battery");
            var screen = Object.FindAnyObjectByType<JobReturnUI>();
            var panel = screen.GetComponent<PolymindGames.UISystem.PanelUI>();

            // With all tasks done, the return screen shows its Complete section and hides
            // Incomplete.
            JobReturnUI.RequestPanel(data.Job);
            Assert.True(panel.IsVisible);
            Assert.True(screen.transform.Find("Complete").gameObject.activeSelf);
            Assert.False(screen.transform.Find("Incomplete").gameObject.activeSelf);

            screen.CompleteActiveJob();
            // Two frames let the screen close and the job be removed.
            TestGame.Frames(2);

            Assert.False(panel.IsVisible);
            Assert.DoesNotContain(data, Manager.Jobs);
            Assert.Equal(1, Counter("jobs_completed"));
        }

        [Fact]
        public void ReturnScreen_CancelConfirm_ClosesAfterNoAndAfterYes()
        {
            TestGame.Start();
            // Accepts the job, comes back with it unfinished, asks to cancel and answers No.
            foreach (string line in new[] { "job_spawn job_battery", "look Hatchback(Clone)/Customer(Clone)", "interact", "click GameRoom/Jobs/JobInfoUI/Accept",
                "look Hatchback(Clone)/Customer(Clone)", "interact", "click GameRoom/Jobs/JobReturnUI/Incomplete/Cancel", "click GameRoom/Jobs/JobReturnUI/Confirm/No" })
                Host.Program.RunLine(line);
            var confirm = GameObject.Find("GameRoom/Jobs/JobReturnUI/Confirm").GetComponent<UIConfirmPanel>();
            Assert.False(confirm.IsActive);

            Host.Program.RunLine("click GameRoom/Jobs/JobReturnUI/Incomplete/Cancel");
            // Yes closes the confirm panel too and cancels the job, leaving the manager with no
            // jobs.
            Host.Program.RunLine("click GameRoom/Jobs/JobReturnUI/Confirm/Yes");
            Assert.False(confirm.IsActive);
            Assert.Empty(Manager.Jobs);
        }

        [Fact]
        public void Complete_MissingRequiredPart_IsBlockedUnlessForced()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            // Without its battery, the job is mess-blocked.
            Assert.True(data.IsMessBlocked());

            // An unforced completion leaves the job in the list; the third argument below forces
            // it through.
            Manager.CompleteJob(data, new JobCompleteConfig(false, true));
            Assert.Contains(data, Manager.Jobs);

            Manager.CompleteJob(data, new JobCompleteConfig(false, true, true));
            Assert.DoesNotContain(data, Manager.Jobs);
        }

        [Fact]
        public void Complete_ByCommand_PaysSalaryRemovesCarAndPreparesNext()
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            MountNew(data, "BatterySlot", "Battery");
            int before = Money.Money;

            DebugLogConsole.ExecuteCommand("job_complete");
            TestGame.Frames(2);

            // This job's salary is 200.
            Assert.Equal(before + 200, Money.Money);
            // Unity's overloaded == reports a destroyed car as null.
            Assert.True(data.Car == null);
            Assert.Equal(1, Counter("jobs_completed"));
            Assert.True(Manager.IsJobPreparing);
        }

        [Fact]
        public void Complete_OtherSalaries_GiveItemActivateQuestAndUnlockShopItem()
        {
            TestGame.Start();
            var quests = GameplayManager.GetManager<Dalmelix.Quests.IQuestsManager>();
            var shop = GameplayManager.GetManager<IShopManager>();
            var lamp = Content.Load<ScriptableObject>("Shop/Items/WorkbenchLamp");
            // Counts crate holdables by name prefix, before and after the rewards.
            int Crates() => Object.FindObjectsByType<Dalmelix.Player.Holdable>(FindObjectsSortMode.None).Count(x => x.name.StartsWith("Crate"));
            int crates = Crates();
            JobData data = Spawn("job_gifts", accept: true);
            Assert.Equal("Gifts", Object.FindAnyObjectByType<JobProgressPanelUI>().transform.Find("Title").GetComponent<TMPro.TMP_Text>().text);
            MountNew(data, "BatterySlot", "Battery");
            Assert.False(shop.IsUnlocked(lamp));

            DebugLogConsole.ExecuteCommand("job_complete");
            // 1.5 s for the rewards: one more crate, the chores quest accepted and the lamp
            // unlocked in the shop.
            TestGame.Seconds(1.5f);

            Assert.Equal(crates + 1, Crates());
            Assert.Contains(quests.GetAcceptedQuests(), p => p.Quest.name == "quest_chores");
            Assert.True(shop.IsUnlocked(lamp));
        }

        [Theory]
        [InlineData(100, 70)]
        [InlineData(10, 0)]
        public void Cancel_PaysHalfOfDoneTasksLessMissingPartsCappedByBalance(int balance, int expected)
        {
            TestGame.Start();
            JobData data = Spawn("job_battery", accept: true);
            // The balance is set after accepting, and the cancellation works from it: 100 ends at
            // 70, while 10 stops at 0 instead of going negative.
            Money.SetMoney(balance);

            Manager.CancelJob(data);
            TestGame.Seconds(2);

            Assert.Equal(expected, Money.Money);
            Assert.Equal(1, Counter("jobs_canceled"));
            Assert.Empty(Manager.Jobs);
        }

        [Fact]
        public void Reject_ByCommand_RemovesCarAndPreparesNext()
        {
            TestGame.Start();
            JobData data = Spawn("job_mirror");

            DebugLogConsole.ExecuteCommand("job_reject");
            TestGame.Frames(2);

            // Rejected without being accepted, the car is destroyed, no job remains, the rejected
            // counter rises and the next job is already being prepared.
            Assert.True(data.Car == null);
            Assert.Empty(Manager.Jobs);
            Assert.Equal(1, Counter("jobs_rejected"));
            Assert.True(Manager.IsJobPreparing);
        }

        [Fact]
        public void Money_Commands_AddAndConsumeOnlyWhatIsThere()
        {
            TestGame.Start();
            int before = Money.Money;
            DebugLogConsole.ExecuteCommand("add_money 100");
            DebugLogConsole.ExecuteCommand("consume_money 30");
            // A consumption larger than the balance is refused, so only the 100 added and the 30
            // taken count: before + 70.
            DebugLogConsole.ExecuteCommand("consume_money 100000");
            Assert.Equal(before + 70, Money.Money);
        }

        /// <summary>
        /// Pins the Standard config's limits, half a unit either side: up to 20 is Perfect, above
        /// that up to 45 is Good, and above 45 is Tragedy.
        /// </summary>
        [Theory]
        [InlineData(20f, CompleteGrade.Perfect)]
        [InlineData(20.5f, CompleteGrade.Good)]
        [InlineData(45f, CompleteGrade.Good)]
        [InlineData(45.5f, CompleteGrade.Tragedy)]
        public void Grade_Boundaries(float mess, CompleteGrade grade)
        {
            TestGame.Start();
            Assert.Equal(grade, Content.Load<MessConfig>("Jobs/Mess/Standard").CalculateGrade(mess));
        }
    }
}
