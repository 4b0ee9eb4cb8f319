/*
 * Runs the game and checks the local player's drinking, pass-outs and slurs, the gameplay events
 * and actions, driving and leaving vehicles, and walking through xunit tests. Each test begins
 * with TestGame.Start and advances time with TestGame.Frames or TestGame.Seconds before asserting.
 * Helpers find objects under the GameRoom object and write private fields of action objects
 * through reflection. They also pull InputActions out of input components so tests can fire them,
 * and simulate an interaction through the InteractionHandler. Some input is instead sent as
 * console lines through Host.Program.RunLine.
 */
using System.Collections.Generic;
using System.Reflection;
using Dalmelix.Fluids;
using Dalmelix.Gameplay.Actions;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using MELRALIX;
using MELRALIX.Saving;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// These properties look the player, its modules and the room up on every access, so they
        /// still resolve after the Locker test reloads the scene.
        /// </summary>
        private static Player Player => Player.LocalPlayer;
        private static DrugsModule Drugs => Player.GetModule<DrugsModule>();
        private static DrivingModule Driving => Player.GetModule<DrivingModule>();
        private static GameObject Room => GameObject.Find("GameRoom");

        private static T Node<T>(string path) where T : Component => Room.transform.Find(path).GetComponent<T>();

        /// <summary>
        /// Writes a field by name, walking from the runtime type up through base types with
        /// DeclaredOnly so private fields of base classes are found too. An enum field accepts its
        /// number, as with _mode set to 1, through Enum.ToObject. It returns the target so calls
        /// chain, and throws MissingFieldException when no type in the chain declares the field.
        /// </summary>
        private static T Set<T>(T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, info.FieldType.IsEnum ? System.Enum.ToObject(info.FieldType, value) : value);
                    return target;
                }
            }
            throw new System.MissingFieldException(field);
        }

        /// <summary>
        /// Reads the private InputActionReference field of an input component and returns its
        /// InputAction so a test can Fire it directly; private fields of base classes are not
        /// searched, and a missing field makes GetValue run on null and throw
        /// NullReferenceException.
        /// </summary>
        private static InputAction Action(Component module, string field) =>
            ((InputActionReference)module.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(module)).action;

        private static Fluid Moonshine(float amount) => new Fluid(Content.Load<FluidData>("Fluids/Moonshine"), amount);

        private static void Interact(IHoverable target)
        {
            var handler = Player.GetModule<InteractionHandler>();
            handler.SetHoverTarget(target);
            handler.Interact();
            handler.SetHoverTarget(null);
            TestGame.Frames(1);
        }

        // The room's drivable car, moved to the position.
        private static Car RoomCar(Vector3 position)
        {
            var car = Node<Car>("WorldObjects/Parking/DrivableCar");
            car.transform.position = position;
            TestGame.Seconds(1.1f);
            return car;
        }

        [Fact]
        public void Drink_AddsAlcoholUntilThePassOutEventDropsTeleportsAndSobersThePlayer()
        {
            TestGame.Start();
            var holding = Player.GetModule<IHoldingModule>();
            var wrench = GameObject.Find("GameRoom/Hands/Wrench").GetComponent<ToolWrench>();
            // The wrench is grabbed first so the test can later see that passing out empties the
            // hands.
            holding.Grab(wrench);
            int drinks = 0, passOuts = 0;
            Drugs.OnDrinking += () => drinks++;
            Drugs.OnPassOut += () => passOuts++;
            var volume = Node<UnityEngine.Rendering.Volume>("Player/DrunkVolume");
            var drugsConfig = Game.Instance.Database.Settings.Drugs;

            Drugs.Drink(Moonshine(250));
            TestGame.Frames(1);
            // 250 of moonshine brings the amount to about 100, the top of the InverseLerp(3, 100)
            // range checked in the next test, so intoxication nearly reaches 1; the drunk volume
            // weight and the wrench multiplier Lerp(1, 1.5, intoxication) follow it.
            Assert.InRange(Drugs.AlcoholAmount, 99.9f, 100f);
            Assert.Equal(Drugs.Intoxication, volume.weight);
            Assert.InRange(Drugs.Intoxication, 0.99f, 1f);
            Assert.Equal(Mathf.Lerp(1f, 1.5f, Drugs.Intoxication), drugsConfig.WrenchUseMultiplier);

            // The second drink starts the pass-out; the AddAlcohol during it raises neither
            // counter, so drinks is 2 and passOuts 1, and the wrench stays held until the event
            // ends.
            Drugs.Drink(Moonshine(520));
            Assert.True(Drugs.IsPassingOut);
            Drugs.AddAlcohol(50);
            Assert.Equal((2, 1), (drinks, passOuts));
            Assert.Same(wrench, holding.Holding);

            // After 5.2 s the event is over: alcohol, volume weight and multiplier are back at
            // rest, the hands are empty and the player stands at the PassOut event's Bed point.
            TestGame.Seconds(5.2f);
            Assert.False(Drugs.IsPassingOut);
            Assert.Equal(0f, Drugs.AlcoholAmount);
            Assert.Equal(0f, volume.weight);
            Assert.Equal(1f, drugsConfig.WrenchUseMultiplier);
            Assert.False(holding.IsHolding);
            Assert.Equal(Room.transform.Find("World/Events/PassOut/Bed").position, Player.transform.position);
        }

        [Fact]
        public void Alcohol_SobersAtHalfAUnitASecondAndALockHoldsTheAmount()
        {
            TestGame.Start();
            Assert.Equal(0f, Drugs.AlcoholAmount);
            Drugs.AddAlcohol(10);
            TestGame.Seconds(2);
            // Sobering runs at about 0.5 a second: 10 minus 2 s × 0.5 gives 9, and the range
            // leaves room for frame timing. Intoxication maps 3..100 onto 0..1, so 9 gives (9 − 3)
            // / 97 ≈ 0.06.
            Assert.InRange(Drugs.AlcoholAmount, 8.9f, 9.05f);
            Assert.Equal(Mathf.InverseLerp(3, 100, Drugs.AlcoholAmount), Drugs.Intoxication);

            // Locked at 9, the amount does not sober, while drinks still raise it, here to about
            // 12, and it stays there.
            Drugs.SetLockAmount(9);
            TestGame.Seconds(1);
            Assert.InRange(Drugs.AlcoholAmount, 8.9f, 9f);
            Drugs.Drink(Moonshine(10));
            TestGame.Frames(1);
            Drugs.Drink(Moonshine(10));
            TestGame.Seconds(2);
            Assert.InRange(Drugs.AlcoholAmount, 11.8f, 12f);

            Drugs.ResetLockAmount();
            // Unlocked, about 12 at 0.5 a second needs about 24 s, so after 30 s the amount is
            // exactly 0 and not negative.
            TestGame.Seconds(30);
            Assert.Equal(0f, Drugs.AlcoholAmount);
        }

        [Fact]
        public void PassOut_OnlyAtTheThresholdAndNeverWhileTheAmountIsLocked()
        {
            TestGame.Start();
            // A ChangeDrugState whose private fields are set to lock the alcohol state at a target
            // of 400.
            var lockAt = Set(Set(new ChangeDrugState(), "_lockAlcoholState", true), "_targetAlcoholAmount", 400f);
            Drugs.AddAlcohol(299.99f);
            Assert.False(Drugs.IsPassingOut);

            // Once locked, adding 50 to reach about 350 still starts no pass-out.
            lockAt.Invoke();
            TestGame.Frames(1);
            Drugs.AddAlcohol(50);
            Assert.False(Drugs.IsPassingOut);

            // A ChangeDrugState with default fields is invoked next; the test expects still no
            // pass-out, with the amount held near 350.
            new ChangeDrugState().Invoke();
            TestGame.Frames(1);
            Assert.False(Drugs.IsPassingOut);
            Assert.InRange(Drugs.AlcoholAmount, 349f, 350f);
        }

        [Fact]
        public void Slur_PlaysTheFirstClipThenRandomOnesCountsThemAndWaitsTheCooldown()
        {
            TestGame.Start();
            var slurs = Player.GetModule<SlursModule>();
            var data = GameplayManager.GetManager<IGameplayDataManager>();
            var clips = new List<AudioClip>();
            GameplayManager.GetManager<IEventBus>().Register<SlurPlayedEvent>(e => clips.Add(e.Clip));
            var input = Action(Player.GetComponent<SlursInput>(), "_slursInput");
            TestGame.Frames(2);
            Assert.True(slurs.IsActive);

            // Of the four presses, two back to back and two more 0.3 s apart around
            // SetSlurringState, the test expects exactly two clips: the First clip, then one from
            // the Player/Slurs list, with the slurs_used counter at 2.
            input.Fire(InputActionPhase.Performed);
            input.Fire(InputActionPhase.Performed);
            TestGame.Seconds(0.3f);
            input.Fire(InputActionPhase.Performed);
            new SetSlurringState().Invoke();
            TestGame.Seconds(0.3f);
            input.Fire(InputActionPhase.Performed);

            Assert.Equal(2, clips.Count);
            Assert.Same(Content.Load<AudioClip>("Player/Slurs/First"), clips[0]);
            Assert.Contains(clips[1], Content.Load<MELRALIX.ScenesManagment.AudioClipsList>("Player/Slurs").Clips);
            Assert.Equal(2, data.GetValue("slurs_used", 0));
        }

        [Theory]
        [InlineData("PassOut", 5.1f)]
        [InlineData("Cutscene", 2.3f)]
        [InlineData("Attack", 4.85f)]
        [InlineData("BurningPotato", 3f)]
        [InlineData("MortarShell", 0.85f)]
        public void GameplayEvent_PlaysItsSceneAndReportsStartAndFinish(string name, float seconds)
        {
            TestGame.Start();
            // Each start appends "started " with a trailing space and each finish appends
            // "finished", so a full run reads "started finished".
            string events = "";
            GameplayManager.GetManager<IEventBus>().Register<GameplayEventTriggeredEvent>(e => events += e.Started ? "started " : "finished");
            var gameplayEvent = Room.transform.Find("World/Events/" + name).GetComponent<IGameplayEvent>();
            int completed = 0;
            gameplayEvent.Completed.AddListener(() => completed++);
            // A quick save is made first so the MortarShell row can check that its event ends with
            // that slot as the game's initialization data.
            Game.Instance.SaveManager.QuickSave();
            GameplayManager.GetManager<IGameplayEventsManager>().Invoke(Content.Load<UniqueIdentifierSO>("World/Events/" + name));
            TestGame.Frames(1);
            // While the event plays, input runs in a context other than the default one.
            Assert.NotSame(PolymindGames.InputSystem.InputManager.DefaultContext, PolymindGames.InputSystem.InputManager.ActiveContext);
            // Each row's seconds is the event's expected length: with PassOut's 5.1 the event must
            // still be running at about 4.8 s and have finished by about 5.2 s.
            TestGame.Seconds(seconds - 0.3f);
            Assert.Equal(("started ", 0), (events, completed));
            TestGame.Seconds(0.4f);

            Assert.Equal(("started finished", 1), (events, completed));
            if (name == "MortarShell")
            {
                Assert.Same(Game.Instance.SaveManager.QuickSaveSlot, Game.Instance.GameInitializationData.SaveData);
                // SetupNewGame resets the initialization data before the test returns, and the
                // input, UI and fade checks below are skipped for this row.
                Game.Instance.SaveManager.SetupNewGame();
                return;
            }
            Assert.Same(PolymindGames.InputSystem.InputManager.DefaultContext, PolymindGames.InputSystem.InputManager.ActiveContext);
            Assert.True(PolymindGames.UISystem.PlayerUIManager.IsUIEnabled);
            Assert.False(Node<Canvas>("Jobs/FadeScreen").enabled);
        }

        [Fact]
        public void CompleteStory_ShowsTheNoteTheDialogueTheMessageAndTheCredits_ThenReportsFinish()
        {
            TestGame.Start();
            string events = "";
            GameplayManager.GetManager<IEventBus>().Register<GameplayEventTriggeredEvent>(e => events += e.Started ? "started " : "finished");
            int completed = 0;
            Node<Component>("World/Events/CompleteStory").GetComponent<IGameplayEvent>().Completed.AddListener(() => completed++);

            GameplayManager.GetManager<IGameplayEventsManager>().Invoke(Content.Load<UniqueIdentifierSO>("World/Events/CompleteStory"));
            // Three Escape presses with waits between them move through the sequence; the test
            // expects finish to be reported only after the third.
            TestGame.Seconds(1);
            PolymindGames.InputSystem.InputManager.PressEscape();
            TestGame.Frames(1);
            PolymindGames.InputSystem.InputManager.PressEscape();
            TestGame.Seconds(6);
            Assert.Equal(("started ", 0), (events, completed));
            PolymindGames.InputSystem.InputManager.PressEscape();
            TestGame.Seconds(0.5f);

            Assert.Equal(("started finished", 1), (events, completed));
            Assert.Same(PolymindGames.InputSystem.InputManager.DefaultContext, PolymindGames.InputSystem.InputManager.ActiveContext);
        }

        [Fact]
        public void Actions_ChangeTheCarThePlayerAndTheScene()
        {
            TestGame.Start();
            var car = RoomCar(new Vector3(0, 0.8f, 10));
            var driving = car.GetModule<ICarDrivingModule>();
            var carId = Content.Load<CarIdentifier>("World/CarId");
            int invoked = 0;
            var unityEvent = new UnityEvent();
            unityEvent.AddListener(() => invoked++);
            var target = new GameObject("Target").transform;
            target.position = new Vector3(1, 2, 3);

            // Each action is built bare and its private fields are filled through Set before
            // Invoke; _mode 1 goes through the enum conversion in Set.
            Set(Set(new ChangeCarDriveableState(), "_identifier", carId), "_isDriveable", false).Invoke();
            Set(Set(new SetCarInteractionState(), "_car", carId), "_mode", 1).Invoke();
            Set(new InvokeUnityEventAction(), "_event", unityEvent).Invoke();
            Set(Set(new InstantiatePrefabAction(), "_prefab", Content.Load<GameObject>("World/Events/Potato")), "_target", target).Invoke();
            Assert.Equal(target.position, GameObject.Find("Potato(Clone)").transform.position);
            Set(Set(new SetAlcoholAmount(), "_toPassOut", false), "_duration", 0.5f).Invoke();
            // 0.6 s outlasts the 0.5 s duration given to SetAlcoholAmount, after which the amount
            // is expected near 20.
            TestGame.Seconds(0.6f);

            Assert.False(driving.CanBePossessed);
            Assert.False(car.transform.Find("Seat").gameObject.activeSelf);
            Assert.False(car.HasInteraction(CarInteractions.All));
            Assert.Equal(1, invoked);
            Assert.InRange(Drugs.AlcoholAmount, 19.5f, 20.01f);

            Set(new DestroyCarAction(), "_car", carId).Invoke();
            TestGame.Frames(2);
            // Unity's overloaded == makes a destroyed car compare equal to null, so this checks
            // that DestroyCarAction removed it within two frames.
            Assert.True(car == null);
        }

        [Fact]
        public void Locker_AppliesItsDefaultOnceThenItsTriggerStateOnEachDrink_AlsoAfterALoad()
        {
            TestGame.Start();
            var tap = Node<ExtendedInteractable>("World/Tap");
            // The tap starts with interaction off; each drink sets it on again, even after the
            // test switches it off by hand.
            Assert.False(tap.InteractionEnabled);

            Drugs.Drink(Moonshine(10));
            Assert.True(tap.InteractionEnabled);
            tap.InteractionEnabled = false;
            Drugs.Drink(Moonshine(10));
            Assert.True(tap.InteractionEnabled);

            var saves = Game.Instance.SaveManager;
            // Saves to the slot with SlotID 2 and loads it, then steps frames until the scene
            // loader is idle and GameplayManager is initialized, plus two more.
            var slot = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<SaveSlotData>(saves.SavesData), x => x.SlotID == 2);
            saves.Save(slot);
            saves.Load(slot);
            do
                TestGame.Frames(1);
            while (Game.Instance.SceneLoader.IsLoading || !GameplayManager.IsInitialized);
            TestGame.Frames(2);

            // The old reference belongs to the unloaded scene, so the tap is found again; it comes
            // back enabled, and a drink still re-enables it.
            tap = Node<ExtendedInteractable>("World/Tap");
            Assert.True(tap.InteractionEnabled);
            tap.InteractionEnabled = false;
            Drugs.Drink(Moonshine(10));
            Assert.True(tap.InteractionEnabled);
        }

        [Fact]
        public void Drive_PossessesTheCarDrivesItAndLeavesItAtTheExit()
        {
            TestGame.Start();
            var car = RoomCar(new Vector3(0, 0.8f, 10));
            var driving = car.GetModule<ICarDrivingModule>();
            var controller = car.GetComponent<PG.CarController>();
            var seat = car.GetComponentInChildren<VehiclePossessionInteractable>();
            var entered = new List<IDriveableVehicle>();
            var left = new List<IDriveableVehicle>();
            Driving.VehiclePossessed += entered.Add;
            Driving.VehicleLeft += left.Add;
            var input = Player.GetComponent<DrivingInput>();
            var cameras = UnityEngine.Object.FindAnyObjectByType<PG.CameraController>(FindObjectsInactive.Include);
            // Switching camera before possession leaves the index at 0.
            Action(input, "_switchCameraInput").Fire(InputActionPhase.Performed);
            Assert.Equal(0, cameras.CameraIndex);

            // Entering makes the car non-kinematic, turns its seat interaction off and blocks
            // saving; the engine is on after 0.3 s.
            Interact(seat);
            Assert.True(driving.IsPossessed);
            Assert.False(seat.InteractionEnabled);
            Assert.False(car.GetComponent<Rigidbody>().isKinematic);
            Assert.False(Game.Instance.SaveManager.IsSavingAllowed);
            TestGame.Seconds(0.3f);
            Assert.True(controller.EngineIsOn);

            Action(input, "_moveInput").Fire(InputActionPhase.Performed, new Vector2(0, 1));
            TestGame.Seconds(1);
            // One second of forward input takes the car from z 10 to between 18 and 21.
            Assert.InRange(car.transform.position.z, 18f, 21f);
            Action(input, "_switchCameraInput").Fire(InputActionPhase.Performed);
            Assert.Equal(1, cameras.CameraIndex);
            // Leaving is refused while move input is held; after it is canceled and two frames
            // pass, the player is put at the car's Leave point and each event has fired once.
            Action(input, "_leaveInput").Fire(InputActionPhase.Performed);
            Assert.True(driving.IsPossessed);

            Action(input, "_moveInput").Fire(InputActionPhase.Canceled);
            TestGame.Frames(2);
            Action(input, "_leaveInput").Fire(InputActionPhase.Performed);
            Assert.False(driving.IsPossessed);
            Assert.False(controller.EngineIsOn);
            Assert.Equal(car.transform.Find("Leave").position, Player.transform.position);
            Assert.Equal((1, 1), (entered.Count, left.Count));
            Assert.Same(driving, left[0]);
            Assert.True(Game.Instance.SaveManager.IsSavingAllowed);
            // The console press walks the player more than 1 away from the exit point, and the
            // seat is checked again 1.1 s later.
            Host.Program.RunLine("press Player/Input/Move 1 0,1");
            Assert.True(Vector3.Distance(car.transform.Find("Leave").position, Player.transform.position) > 1f);
            TestGame.Seconds(1.1f);
            Assert.True(seat.InteractionEnabled);

            // Teleport places the car at height 1 with a 30° roll; it cannot be possessed until,
            // after 0.4 s, it rests at y 0.8 with the roll removed.
            driving.Teleport(new Vector3(20, 1, 0), Quaternion.Euler(0, 90, 30));
            Assert.False(driving.CanBePossessed);
            TestGame.Seconds(0.4f);
            Assert.InRange(Vector3.Distance(new Vector3(20, 0.8f, 0), car.transform.position), 0f, 0.001f);
            Assert.Equal(0f, car.transform.eulerAngles.z, 3);
            Assert.True(driving.CanBePossessed);
        }

        [Fact]
        public void Bike_IsRiddenLeftAndUnstuck()
        {
            TestGame.Start();
            var bike = Node<BicycleVehicle>("World/Bike");
            var seat = bike.GetComponentInChildren<VehiclePossessionInteractable>();
            Vector3 start = bike.transform.position;

            Interact(seat);
            Assert.True(bike.IsPossessed);
            // The first LeaveVehicle comes right after mounting and is ignored; after 0.3 s, with
            // the engine on, it succeeds.
            Driving.LeaveVehicle();
            Assert.True(bike.IsPossessed);
            TestGame.Seconds(0.3f);
            Assert.True(bike.GetComponent<PG.BikeController>().EngineIsOn);
            Driving.LeaveVehicle();
            Assert.False(bike.IsPossessed);

            TestGame.Seconds(1.1f);
            // Unstuck puts the bike 2 units back from its start along its forward axis, and it can
            // be possessed again.
            bike.Unstuck();
            TestGame.Seconds(1);
            Assert.InRange(Vector3.Distance(start - bike.transform.forward * 2f, bike.transform.position), 0f, 0.001f);
            Assert.True(bike.CanBePossessed);
        }

        [Fact]
        public void Leave_WhenTheExitIsBlocked_PutsThePlayerNextToTheObstacle()
        {
            TestGame.Start();
            // The car is parked at (90, 0.8, 90), and a BoxCollider of the default 1-unit size is
            // placed on its exit point.
            var car = RoomCar(new Vector3(90, 0.8f, 90));
            Vector3 exit = car.transform.Find("Leave").position;
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.transform.position = exit;

            Interact(car.GetComponentInChildren<VehiclePossessionInteractable>());
            TestGame.Seconds(1);
            Driving.LeaveVehicle();

            Assert.False(car.GetModule<ICarDrivingModule>().IsPossessed);
            Assert.NotEqual(exit, Player.transform.position);
            // The player ends between 0.49 and 2 from the blocked exit; the overlap check, with
            // extents shrunk to 98%, ignores mere contact while showing the body is not inside the
            // wall.
            Assert.InRange(Vector3.Distance(exit, Player.transform.position), 0.49f, 2f);
            Bounds body = Player.GetComponent<BoxCollider>().bounds;
            Assert.DoesNotContain(wall, Physics.OverlapBox(body.center, body.extents * 0.98f, Quaternion.identity));
        }

        [Fact]
        public void JournalKey_OpensAndClosesTheJournal()
        {
            TestGame.Start();

            // Each press of the journal key through the console flips the journal's visibility.
            Host.Program.RunLine("press Screens/Input/Journal");
            Assert.True(Dalmelix.UI.GeneralPanelUI.IsVisible);
            Host.Program.RunLine("press Screens/Input/Journal");
            Assert.False(Dalmelix.UI.GeneralPanelUI.IsVisible);
        }

        [Fact]
        public void Move_WalksAlongTheViewAndTheSpeedModifierDoublesTheWay()
        {
            TestGame.Start();
            Vector3 start = Player.transform.position;
            Host.Program.RunLine("press Player/Input/Move 1 0,1");
            Vector3 walked = Player.transform.position - start;
            // The first walk is measured before set_speed_modifier 2, so the second walk with the
            // same input must cover twice its z distance to three decimals; the first walk must
            // also have no x or y part.
            Host.Program.RunLine("set_speed_modifier 2");
            Host.Program.RunLine("press Player/Input/Move 1 0,1");

            Assert.True(walked.z > 1f);
            Assert.Equal(Vector3.zero, new Vector3(walked.x, walked.y, 0f));
            Assert.Equal(2f * walked.z, Player.transform.position.z - start.z - walked.z, 3);
        }
    }
}
