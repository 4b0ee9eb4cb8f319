/*
 * Exercises the player's hands in the room's hands area. This covers grabbing and carrying car
 * parts into slots, holding tools and hanging them on a board, nuts and clips, the car jack, and
 * job cars. Some steps go through console lines via Play; others fire the private input actions
 * directly. Action pulls an InputActionReference out of a module by reflection, and Hold, Carry
 * and LookAt build presses, view turns and releases from it, with frames or seconds of game time
 * between. Interact works on a target without needing it in view. Each test starts from Start.
 */
using System.Reflection;
using Dalmelix.Interactables;
using Dalmelix.Interactables.Slots;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class HandsTests
    {
        private static Player Player => Player.LocalPlayer;
        private static GrabbingHandler Grabbing => Player.GetModule<GrabbingHandler>();
        private static HoldingModule Holding => Player.GetModule<HoldingModule>();
        private static InteractionHandler Interaction => Player.GetModule<InteractionHandler>();

        // The room's objects of the hands area, e.g. Room<ToolWrench>("Wrench").
        private static T Room<T>(string path) where T : Component => GameObject.Find("GameRoom/Hands/" + path).GetComponent<T>();

        private static Car Car => Room<Car>("HandsCar");

        private static void Play(params string[] lines)
        {
            foreach (string line in lines)
                Host.Program.RunLine(line);
        }

        // A fresh room with the player standing in front of the room car's hood.
        private static void Start()
        {
            TestGame.Start();
            Play("tp 10,0,2.8");
        }

        /// <summary>
        /// Reads the named private field of the module, by default the player's
        /// InteractionsInputModule, and returns the action of the InputActionReference stored
        /// there. A wrong field name makes GetField return null and the call throw.
        /// </summary>
        private static InputAction Action(string field, Component module = null)
        {
            module ??= Player.GetComponent<InteractionsInputModule>();
            object reference = module.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(module);
            return ((InputActionReference)reference).action;
        }

        /// <summary>
        /// Presses the action, keeps it held for the given frames and releases it. One more frame
        /// then runs, so the release is handled before the caller checks.
        /// </summary>
        private static void Hold(string field, int frames)
        {
            Action(field).Fire(InputActionPhase.Performed);
            TestGame.Frames(frames);
            Action(field).Fire(InputActionPhase.Canceled);
            TestGame.Frames(1);
        }

        /// <summary>
        /// Points the view at a world point. A point at the view's own position gives a zero
        /// direction and no usable rotation.
        /// </summary>
        private static void LookAt(Vector3 point) =>
            Player.ViewTransform.rotation = Quaternion.LookRotation(point - Player.ViewTransform.position);

        /// <summary>
        /// Interacts with the target as if it were hovered, then clears the hover, so the next step
        /// starts with no target.
        /// </summary>
        private static void Interact(IHoverable target)
        {
            Interaction.SetHoverTarget(target);
            Interaction.Interact();
            Interaction.SetHoverTarget(null);
            TestGame.Frames(1);
        }

        // Grabs what is looked at, turns the view to the target and releases there.
        private static void Carry(Component part, Vector3 to)
        {
            LookAt(part.transform.position);
            TestGame.Frames(1);
            Action("_inputPrimary").Fire(InputActionPhase.Performed);
            TestGame.Frames(2);
            LookAt(to);
            TestGame.Frames(2);
            Action("_inputPrimary").Fire(InputActionPhase.Canceled);
            // The 0.4 s wait lets the released part settle or attach before the caller checks.
            TestGame.Seconds(0.4f);
        }

        [Fact]
        public void CarriedPart_FollowsTheView_LetGoFallsToTheGround_TheShellLetGoIsKnocked()
        {
            Start();
            var hood = Room<CarPartBehaviour>("SpareHood");
            // Grabs the spare hood, then turns to look at the wrench while still holding it.
            Play("look GameRoom/Hands/SpareHood", "hold Player/Input/Primary", "look GameRoom/Hands/Wrench");
            Transform view = Player.ViewTransform;
            // A carried part must stay 1.5 units along the view's forward, within 0.05.
            Assert.InRange(Vector3.Distance(view.position + view.forward * 1.5f, hood.transform.position), 0f, 0.05f);
            Play("release Player/Input/Primary");
            // Once let go, the hood comes to rest with its position 0.05 above the ground.
            Assert.Equal(0.05f, hood.transform.position.y, 3);

            // Lifted a little off the ground and let go, the shell is knocked but holds.
            var shell = GameObject.Find("GameRoom/World/Events/MortarShell/Shell").GetComponent<MortarShell>();
            Play("tp 3,0,4", "look GameRoom/World/Events/MortarShell/Shell", "hold Player/Input/Primary", "release Player/Input/Primary");
            // A hold and release without moving the view counts as a short drop: the shell must
            // stay active, with its Duration between 0.5 and 0.99.
            Assert.True(shell.IsActive);
            Assert.InRange(shell.Duration, 0.5f, 0.99f);
        }

        [Fact]
        public void Grab_CarriesRotatesAndDropsIntoTheLookedAtSlot()
        {
            Start();
            var slot = Room<CarPartSlot>("HandsCar/HoodSlot");
            slot.DestroyPart();
            var hood = Room<CarPartBehaviour>("SpareHood");
            var bus = GameplayManager.GetManager<IEventBus>();
            // Counts grab and drop events on the bus and attachments on the slot.
            int grabbed = 0, dropped = 0, reached = 0;
            bus.Register<GrabGrabbableEvent>(_ => grabbed++);
            bus.Register<DropGrabbableEvent>(_ => dropped++);
            slot.OnPartAttached += _ => reached++;
            LookAt(hood.transform.position);
            TestGame.Frames(1);

            Action("_inputPrimary").Fire(InputActionPhase.Performed);
            TestGame.Frames(2);
            Assert.Same(hood, Grabbing.HoldingGrabbable);
            // While grabbed, the part is on layer 18 with gravity off; once attached, it moves to
            // layer 13 and becomes kinematic.
            Assert.Equal(18, hood.gameObject.layer);
            Assert.False(hood.rigidbody.useGravity);
            Quaternion before = hood.transform.rotation;
            // A scroll value of 300 on the grabbing input's scroll action must turn the held part.
            Action("_scrollInput", Player.GetComponent<GrabbingInput>()).Fire(InputActionPhase.Performed, 300f);
            Assert.NotEqual(before, hood.transform.rotation);

            LookAt(slot.transform.position);
            TestGame.Frames(2);
            Action("_inputPrimary").Fire(InputActionPhase.Canceled);
            TestGame.Frames(1);
            Assert.Same(hood, slot.CarPart);
            // Right after release the part already belongs to the slot, but the attach event fires
            // only after the 0.4 s wait. By then each of the three events has come exactly once.
            Assert.Equal(0, reached);
            TestGame.Seconds(0.4f);

            Assert.Equal((1, 1, 1), (grabbed, dropped, reached));
            Assert.Equal(slot.transform.position, hood.transform.position);
            Assert.Equal(13, hood.gameObject.layer);
            Assert.True(hood.rigidbody.isKinematic);
            Assert.Same(Car, hood.Car);
            // The car's structure module must find the slot by its identifier and report the hood
            // in it.
            Assert.True(Car.GetModule<ICarStructureModule>().TryGetSlot(slot.Identifier, out var found) && found.CarPart == hood);
        }

        [Fact]
        public void Tool_IsHeldPutIntoAToolSlotTakenBackAndConsumedByABin()
        {
            Start();
            var wrench = Room<ToolWrench>("Wrench");
            var slot = Room<HoldableSlot>("ToolBoard/WrenchSlot");
            var bin = Room<DestroyHoldableSlot>("ToolBoard/Bin");
            int binned = 0;
            // Counts insertions into the bin.
            bin.OnInserted.AddListener(() => binned++);

            Play("look GameRoom/Hands/Wrench", "interact");
            Assert.Same(wrench, Holding.Holding);
            // A held tool sits at the hand's origin, is kinematic and keeps grabbing locked until
            // it is let go.
            Assert.Equal(Vector3.zero, wrench.transform.localPosition);
            Assert.True(wrench.Rigidbody.isKinematic);
            Assert.True(Grabbing.GrabbingLocker.IsLocked);

            Play("look GameRoom/Hands/ToolBoard/WrenchSlot", "interact");
            Assert.False(Holding.IsHolding);
            Assert.Same(wrench, slot.Holdable);
            Assert.Same(slot.transform, wrench.transform.parent);

            // Interacting with the slotted wrench takes it out of the slot and back into the
            // hands.
            Interact(wrench);
            Assert.Null(slot.Holdable);
            Assert.False(wrench.IsInSlot);
            Play("press Player/Input/Drop");
            Assert.False(Holding.IsHolding);
            Assert.False(Grabbing.GrabbingLocker.IsLocked);

            Interact(wrench);
            Interact(bin);
            // Unity's == null holds once the bin has destroyed the wrench, and after that one
            // insertion the bin turns its interaction off.
            Assert.True(wrench == null);
            Assert.Equal(1, binned);
            Assert.False(bin.InteractionEnabled);
        }

        [Fact]
        public void Wrench_UnboltsTheHoodThatIsTakenOffPutBackAndBoltedAgain()
        {
            Start();
            var slot = Room<CarPartSlot>("HandsCar/HoodSlot");
            var hood = slot.CarPart;
            var nut = Room<Nut>("HandsCar/HoodSlot/Hood/View/Nut");
            Assert.True(nut.IsMounted);
            // A bolted hood can't be grabbed. Holding secondary for 1 s with the wrench on the nut
            // loosens it.
            Assert.False(hood.CanBeGrabbed);

            Play("look GameRoom/Hands/Wrench", "interact", "look GameRoom/Hands/HandsCar/HoodSlot/Hood/View/Nut", "press Player/Input/Secondary 1");
            Assert.True(nut.IsDemounted);
            Assert.True(hood.CanBeGrabbed);
            Play("press Player/Input/Drop");

            // Pulls the hood out and releases it while looking at the trunk, so it lands outside
            // any slot. Carry then brings it back to the slot.
            Play("look GameRoom/Hands/HandsCar/HoodSlot/Hood", "hold Player/Input/Primary", "look GameRoom/Hands/Trunk", "release Player/Input/Primary");
            Assert.Null(slot.CarPart);
            Assert.False(hood.IsInsideSlot);
            Carry(hood, slot.transform.position);
            Assert.Same(hood, slot.CarPart);
            // Putting the hood back does not tighten its nut.
            Assert.True(nut.IsDemounted);

            int mounted = 0;
            hood.HoldersModule.OnMounted += () => mounted++;
            // Holding primary for 1 s on the nut bolts it again, which mounts the slot and fires
            // OnMounted once.
            Play("look Wrench", "interact", "look GameRoom/Hands/HandsCar/HoodSlot/Hood/View/Nut", "press Player/Input/Primary 1");
            Assert.True(slot.IsMounted());
            Assert.Equal(1, mounted);
        }

        [Fact]
        public void Clip_FlipsToFreeItsPartAndFlipsBackToHoldItAgain()
        {
            Start();
            var wrench = Room<ToolWrench>("Wrench");
            var slot = Room<CarPartSlot>("HandsCar/CoverSlot");
            var cover = slot.CarPart;
            var clip = Room<Clip>("HandsCar/CoverSlot/Cover/View/Clip");
            Assert.True(clip.IsMounted);
            LookAt(clip.transform.position);
            Interact(wrench);

            // Ten frames of primary with the wrench flip the clip loose. After 0.5 s the mesh has
            // moved to the Hidden marker's position.
            Hold("_inputPrimary", 10);
            Assert.True(clip.IsDemounted);
            Assert.True(cover.CanBeGrabbed);
            TestGame.Seconds(0.5f);
            Assert.Equal(clip.transform.Find("Hidden").localPosition, clip.transform.Find("Mesh").localPosition);
            // Ten more frames flip it back, so the cover is held again and the slot counts as
            // mounted.
            Hold("_inputPrimary", 10);
            Assert.True(clip.IsMounted);
            Assert.False(cover.CanBeGrabbed);
            Assert.True(slot.IsMounted());

            TestGame.Seconds(0.5f);
            // Flips the clip loose once more, interacts with the wrench and fires the drop input;
            // the cover can then be grabbed out of its slot.
            Hold("_inputPrimary", 10);
            Interact(wrench);
            Action("_dropInput").Fire(InputActionPhase.Performed);
            TestGame.Frames(1);
            Assert.True(cover.TryGrab(Grabbing));
            Assert.Null(slot.CarPart);
        }

        [Theory]
        [InlineData("ForeignHood")]
        [InlineData("Trunk")]
        public void Slot_RefusesAPartOfAnotherCarOrSlot(string part)
        {
            Start();
            var slot = Room<CarPartSlot>("HandsCar/HoodSlot");
            slot.DestroyPart();

            // Once emptied, the hood slot takes the spare hood but not the other car's hood or the
            // trunk.
            Assert.False(slot.CanBeAttached(Room<CarPartBehaviour>(part).Part));
            Assert.True(slot.CanBeAttached(Room<CarPartBehaviour>("SpareHood").Part));
        }

        [Fact]
        public void Trunk_GoesInOnlyOnceTheHoodSlotIsEmpty()
        {
            Start();
            var trunk = Room<CarPartBehaviour>("Trunk");
            var trunkSlot = Room<CarPartSlot>("HandsCar/TrunkSlot");

            // While the hood slot is filled, the trunk is refused. Destroying the hood part lets
            // the same carry attach it.
            Carry(trunk, trunkSlot.transform.position);
            Assert.False(trunk.IsInsideSlot);
            Room<CarPartSlot>("HandsCar/HoodSlot").DestroyPart();
            Carry(trunk, trunkSlot.transform.position);

            Assert.Same(trunk, trunkSlot.CarPart);
        }

        [Fact]
        public void Nut_RustedRefusesToLoosen()
        {
            Start();
            var wrench = Room<ToolWrench>("Wrench");
            var nut = Room<Nut>("HandsCar/HoodSlot/Hood/View/Nut");
            nut.IsRusted = true;

            // Forty frames of loosening, one use per frame, leave a rusted nut mounted, while the
            // same forty frames on a clean nut demount it.
            for (int i = 0; i < 40; i++, TestGame.Frames(1))
                nut.Use(wrench, UseAction.AltUse);
            Assert.True(nut.IsMounted);

            nut.IsRusted = false;
            for (int i = 0; i < 40; i++, TestGame.Frames(1))
                nut.Use(wrench, UseAction.AltUse);
            Assert.True(nut.IsDemounted);
        }

        [Fact]
        public void Jack_HoldingPrimaryRaisesTheCar_SecondaryLowersIt_ItsLiftedWheelIsUnboltedAndTakenOff()
        {
            Start();
            var jack = Room<CarJackTool>("CarJack");
            var wrench = Room<ToolWrench>("Wrench");
            var jacks = Car.GetModule<ICarJackModule>();
            var jackSlot = Room<CarJackToolSlot>("HandsCar/JackSlot");
            var wheelSlot = Room<CarWheelSlot>("HandsCar/WheelSlot");
            var wheel = wheelSlot.CarPart;
            var nut = Room<Nut>("HandsCar/WheelSlot/Wheel/View/Nut");
            nut.IsRusted = false;
            // The wheel's nut can't be worked while the car stands on its wheels.
            Assert.False(nut.CanBeUsed(wrench));

            Play("look GameRoom/Hands/CarJack", "interact", "look GameRoom/Hands/HandsCar/JackSlot", "interact");
            // Placing the jack in the jack slot registers that slot with the car's jack module.
            Assert.Same(jackSlot, jacks.MountedCarJackSlot);
            Play("look GameRoom/Hands/HandsCar/JackSlot/CarJack", "press Player/Input/Primary 0.5");
            // Half a second of primary brings the jack to about half, between 0.4 and 0.6. A
            // second of secondary then closes it, and a second of primary opens it fully.
            Assert.InRange(jack.NormalizedProgress, 0.4f, 0.6f);
            Play("press Player/Input/Secondary 1");
            Assert.True(jack.IsClosed);
            Play("press Player/Input/Primary 1");

            Assert.True(jack.IsOpened);
            // Fully open, the jack holds the front-left wheel in the air and tilts the slot's
            // pivot on z. The nut can then be loosened and the wheel grabbed.
            Assert.True(jacks.IsWheelInAir(WheelIdentifier.FL));
            Assert.NotEqual(0f, jackSlot.RotationPivot.localEulerAngles.z);
            Play("look GameRoom/Hands/Wrench", "interact", "look GameRoom/Hands/HandsCar/WheelSlot/Wheel/View/Nut", "press Player/Input/Secondary 1", "press Player/Input/Drop");
            Assert.True(nut.IsDemounted);
            Assert.True(wheel.TryGrab(Grabbing));
            Assert.Null(wheelSlot.CarPart);
        }

        [Fact]
        public void WheelSlot_RefusesAWheelWhileItsWheelIsNotInTheAir()
        {
            Start();
            var wheelSlot = Room<CarWheelSlot>("HandsCar/WheelSlot");
            var wheel = wheelSlot.CarPart.Part;
            wheelSlot.DestroyPart();

            // With its wheel on the ground the slot refuses the wheel; turning off the jack
            // requirement lets it in.
            Assert.False(wheelSlot.CanBeAttached(wheel));
            Car.GetModule<ICarJackModule>().SetJackRequirements(false);
            Assert.True(wheelSlot.CanBeAttached(wheel));
        }

        [Fact]
        public void Car_IsSetUpFromItsConfigurationRegisteredAndRemoved()
        {
            Start();
            var car = Car;
            var level = GameplayManager.GetManager<ILevelManager>();
            var plate = Room<RegistrationPlate>("HandsCar/Plate");
            // A fresh room car must be registered with the level, have its jack slot active and
            // show the first plate.
            Assert.Contains(car, level.GetAllCars());
            Assert.True(Room<CarJackToolSlot>("HandsCar/JackSlot").gameObject.activeSelf);
            Assert.Equal(0, plate.ActiveRegistrationIndex);

            var material = Content.Load<Material>("Hands/PlateMaterial");
            var config = new RegistrationPlateConfig();
            // The config's material sits in a private field, set here by reflection. SetPlates
            // must then put it in the plate renderer's second material slot.
            typeof(RegistrationPlateConfig).GetField("_material", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, material);
            car.GetModule<ICarRegistrationPlateModule>().SetPlates(config);
            Assert.Same(material, Room<MeshRenderer>("HandsCar/Plate").sharedMaterials[1]);

            // Removal destroys the car after a frame, and the level no longer lists it.
            car.Remove();
            TestGame.Frames(1);
            Assert.True(car == null);
            Assert.DoesNotContain(car, level.GetAllCars());
        }

        [Fact]
        public void JobCarMirror_IsTakenOutAndPutBackIn()
        {
            Start();
            // Spawns and accepts the mirror job, then stands the player by the garaged car.
            Play("job_spawn job_mirror", "job_accept", "tp -0.9,0,3.5");
            var slot = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car.transform.Find("Mirror").GetComponent<CarPartSlot>();
            var mirror = slot.CarPart;

            // Held all the way: let go in the air, it would fall out of reach.
            LookAt(mirror.transform.position);
            TestGame.Frames(1);
            Action("_inputPrimary").Fire(InputActionPhase.Performed);
            TestGame.Frames(2);
            LookAt(Player.ViewTransform.position + Vector3.up);
            TestGame.Seconds(0.4f);
            // While held up, the mirror is out of its slot. Turning back to the slot and letting
            // go attaches it.
            Assert.False(mirror.IsInsideSlot);
            LookAt(slot.transform.position);
            TestGame.Frames(2);
            Action("_inputPrimary").Fire(InputActionPhase.Canceled);
            TestGame.Seconds(0.4f);

            Assert.Same(mirror, slot.CarPart);
        }

        [Fact]
        public void BoughtBattery_IsPickedUpAndPutIntoTheJobCar()
        {
            Start();
            // Money is added before the battery is bought from the shop.
            Play("job_spawn job_battery", "job_accept", "add_money 100", "tp 0.6,0,4.5");
            var slot = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car.transform.Find("Battery").GetComponent<CarPartSlot>();
            var shop = GameplayManager.GetManager<IShopManager>();
            GameObject bought = null;
            // The shop event hands back the spawned object, which is then carried to the battery
            // slot.
            shop.ItemBought += (item, spawned) => bought = spawned;
            shop.Buy(Content.Load<CarPart>("Jobs/Cars/Battery"), 1f, new Vector3(1.5f, 0.8f, 5.5f), Quaternion.identity);

            Carry(bought.transform, slot.transform.position);

            Assert.Same(bought, slot.CarPart.gameObject);
        }

        [Fact]
        public void TireJobCar_IsLiftedByTheRoomJackSoItsWheelSlotOpens()
        {
            Start();
            Play("job_spawn job_tires", "job_accept");
            var car = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car;
            var wheelSlot = car.transform.Find("Wheel").GetComponent<CarWheelSlot>();
            var jack = Room<CarJackTool>("CarJack");
            // The tire job car's wheel slot stays blocked until the room jack lifts the car. The
            // jack is placed in the car's jack slot and used for 70 frames.
            Assert.True(wheelSlot.IsBlocked());

            Interact(jack);
            Interact(car.transform.Find("JackSlot").GetComponent<CarJackToolSlot>());
            for (int i = 0; i < 70; i++, TestGame.Frames(1))
                jack.Use(InteractionAction.Primary);

            Assert.False(wheelSlot.IsBlocked());
        }
    }
}
