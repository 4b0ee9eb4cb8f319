using System.Reflection;
using Dalmelix.Interactables;
using Dalmelix.Interactables.Slots;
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

        private static T Spawn<T>(string key, Vector3 position) where T : Component =>
            Object.Instantiate(Content.Load<GameObject>(key), position, Quaternion.identity).GetComponent<T>();

        private static T Child<T>(Component root, string path) where T : Component => root.transform.Find(path).GetComponent<T>();

        private static InputAction Action(string field, Component module = null)
        {
            module ??= Player.GetComponent<InteractionsInputModule>();
            object reference = module.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(module);
            return ((InputActionReference)reference).action;
        }

        private static void Hold(string field, int frames)
        {
            Action(field).Fire(InputActionPhase.Performed);
            TestGame.Frames(frames);
            Action(field).Fire(InputActionPhase.Canceled);
            TestGame.Frames(1);
        }

        private static void LookAt(Vector3 point) =>
            Player.ViewTransform.rotation = Quaternion.LookRotation(point - Player.ViewTransform.position);

        private static void Interact(IHoverable target)
        {
            Interaction.SetHoverTarget(target);
            Interaction.Interact();
            Interaction.SetHoverTarget(null);
            TestGame.Frames(1);
        }

        private static Car SpawnCar() => Spawn<Car>("Hands/Car", new Vector3(0f, 1.2f, 2f));

        [Fact]
        public void Grab_CarriesRotatesAndDropsIntoTheLookedAtSlot()
        {
            TestGame.Start();
            var car = SpawnCar();
            TestGame.Frames(2);
            var slot = Child<CarPartSlot>(car, "HoodSlot");
            slot.DestroyPart();
            var hood = Spawn<CarPartBehaviour>("Hands/SpareHood", new Vector3(0f, 1.7f, 1f));
            var bus = GameplayManager.GetManager<IEventBus>();
            int grabbed = 0, dropped = 0, reached = 0;
            bus.Register<GrabGrabbableEvent>(_ => grabbed++);
            bus.Register<DropGrabbableEvent>(_ => dropped++);
            slot.OnPartAttached += _ => reached++;
            LookAt(hood.transform.position);
            TestGame.Frames(1);

            Action("_inputPrimary").Fire(InputActionPhase.Performed);
            TestGame.Frames(2);
            Assert.Same(hood, Grabbing.HoldingGrabbable);
            Assert.Equal(18, hood.gameObject.layer);
            Assert.False(hood.rigidbody.useGravity);
            Quaternion before = hood.transform.rotation;
            Action("_scrollInput", Player.GetComponent<GrabbingInput>()).Fire(InputActionPhase.Performed, 300f);
            Assert.NotEqual(before, hood.transform.rotation);

            LookAt(slot.transform.position);
            TestGame.Frames(2);
            Action("_inputPrimary").Fire(InputActionPhase.Canceled);
            TestGame.Frames(1);
            Assert.Same(hood, slot.CarPart);
            Assert.Equal(0, reached);
            TestGame.Seconds(0.4f);

            Assert.Equal((1, 1, 1), (grabbed, dropped, reached));
            Assert.Equal(13, hood.gameObject.layer);
            Assert.True(hood.rigidbody.isKinematic);
            Assert.Same(car, hood.Car);
        }

        [Fact]
        public void Tool_IsHeldPutIntoAToolSlotTakenBackAndConsumedByABin()
        {
            TestGame.Start();
            var wrench = Spawn<ToolWrench>("Hands/Wrench", new Vector3(0f, 1f, 1f));
            var board = Spawn<Transform>("Hands/ToolBoard", new Vector3(2f, 1f, 1f));
            var slot = Child<HoldableSlot>(board, "WrenchSlot");
            var bin = Child<DestroyHoldableSlot>(board, "Bin");
            int binned = 0;
            bin.OnInserted.AddListener(() => binned++);

            Interact(wrench);
            TestGame.Frames(30);
            Assert.Same(wrench, Holding.Holding);
            Assert.Equal(Vector3.zero, wrench.transform.localPosition);
            Assert.True(wrench.Rigidbody.isKinematic);
            Assert.True(Grabbing.GrabbingLocker.IsLocked);

            Interact(slot);
            Assert.False(Holding.IsHolding);
            Assert.Same(wrench, slot.Holdable);
            Assert.Same(slot.transform, wrench.transform.parent);

            Interact(wrench);
            Assert.Null(slot.Holdable);
            Assert.False(wrench.IsInSlot);
            Action("_dropInput").Fire(InputActionPhase.Performed);
            TestGame.Frames(1);
            Assert.False(Holding.IsHolding);
            Assert.False(Grabbing.GrabbingLocker.IsLocked);

            Interact(wrench);
            Interact(bin);
            Assert.True(wrench == null);
            Assert.Equal(1, binned);
            Assert.False(bin.InteractionEnabled);
        }

        [Fact]
        public void Wrench_UnboltsAPartThatIsTakenOutPutBackAndBoltedAgain()
        {
            TestGame.Start();
            var car = SpawnCar();
            var wrench = Spawn<ToolWrench>("Hands/Wrench", Vector3.zero);
            TestGame.Seconds(0.5f);
            var slot = Child<CarPartSlot>(car, "HoodSlot");
            var hood = slot.CarPart;
            var nut = Child<Nut>(hood, "View/Nut");
            Assert.True(nut.IsMounted);
            Assert.False(hood.CanBeGrabbed);
            LookAt(nut.transform.position);
            Interact(wrench);

            Hold("_inputSecondary", 40);
            Assert.True(nut.IsDemounted);
            Assert.True(hood.CanBeGrabbed);
            TestGame.Frames(10);
            Interact(wrench);
            Action("_dropInput").Fire(InputActionPhase.Performed);
            TestGame.Frames(1);

            Action("_inputPrimary").Fire(InputActionPhase.Performed);
            TestGame.Frames(2);
            Assert.Same(hood, Grabbing.HoldingGrabbable);
            Assert.Null(slot.CarPart);
            LookAt(slot.transform.position);
            TestGame.Frames(2);
            Action("_inputPrimary").Fire(InputActionPhase.Canceled);
            TestGame.Seconds(0.4f);
            Assert.Same(hood, slot.CarPart);
            Assert.True(nut.IsDemounted);

            int mounted = 0;
            hood.HoldersModule.OnMounted += () => mounted++;
            LookAt(nut.transform.position);
            Interact(wrench);
            Hold("_inputPrimary", 40);
            Assert.True(slot.IsMounted());
            Assert.Equal(1, mounted);
        }

        [Fact]
        public void Clip_FlipsToFreeItsPartAndFlipsBackToHoldItAgain()
        {
            TestGame.Start();
            var car = SpawnCar();
            var wrench = Spawn<ToolWrench>("Hands/Wrench", Vector3.zero);
            TestGame.Seconds(0.5f);
            var slot = Child<CarPartSlot>(car, "CoverSlot");
            var cover = slot.CarPart;
            var clip = Child<Clip>(cover, "View/Clip");
            Assert.True(clip.IsMounted);
            LookAt(clip.transform.position);
            Interact(wrench);

            Hold("_inputPrimary", 10);
            Assert.True(clip.IsDemounted);
            Assert.True(cover.CanBeGrabbed);
            TestGame.Seconds(0.5f);
            Assert.Equal(clip.transform.Find("Hidden").localPosition, clip.transform.Find("Mesh").localPosition);
            Hold("_inputPrimary", 10);
            Assert.True(clip.IsMounted);
            Assert.False(cover.CanBeGrabbed);
            Assert.True(slot.IsMounted());

            TestGame.Seconds(0.5f);
            Hold("_inputPrimary", 10);
            Interact(wrench);
            Action("_dropInput").Fire(InputActionPhase.Performed);
            TestGame.Frames(1);
            Assert.True(cover.TryGrab(Grabbing));
            Assert.Null(slot.CarPart);
        }

        [Fact]
        public void Mount_AttachesAMatchingPartAndRaisesSlotReachedOnceItIsInPlace()
        {
            TestGame.Start();
            var car = SpawnCar();
            TestGame.Frames(2);
            var slot = Child<CarPartSlot>(car, "HoodSlot");
            slot.DestroyPart();
            var hood = Spawn<CarPartBehaviour>("Hands/SpareHood", new Vector3(3f, 0f, 0f));
            int reached = 0;
            hood.SlotReached += () => reached++;

            Assert.True(slot.Attach(hood));
            Assert.Equal(0, reached);
            TestGame.Seconds(0.4f);

            Assert.Equal(1, reached);
            Assert.Equal(slot.transform.position, hood.transform.position);
            Assert.True(car.GetModule<ICarStructureModule>().TryGetSlot(slot.Identifier, out var found) && found.CarPart == hood);
        }

        [Theory]
        [InlineData("Hands/Parts/ForeignHood")]
        [InlineData("Hands/Parts/Trunk")]
        public void Slot_RefusesAPartOfAnotherCarOrSlot(string key)
        {
            TestGame.Start();
            var car = SpawnCar();
            TestGame.Frames(2);
            var slot = Child<CarPartSlot>(car, "HoodSlot");
            slot.DestroyPart();

            Assert.False(slot.CanBeAttached(Content.Load<CarPart>(key)));
            Assert.True(slot.CanBeAttached(Content.Load<CarPart>("Hands/Parts/Hood")));
        }

        [Fact]
        public void Slot_RefusesAPartWhileItsDependencyIsNotMet()
        {
            TestGame.Start();
            var car = SpawnCar();
            TestGame.Frames(2);
            var trunk = Content.Load<CarPart>("Hands/Parts/Trunk");
            var trunkSlot = Child<CarPartSlot>(car, "TrunkSlot");

            Assert.False(trunkSlot.CanBeAttached(trunk));
            Child<CarPartSlot>(car, "HoodSlot").DestroyPart();
            Assert.True(trunkSlot.CanBeAttached(trunk));
        }

        [Fact]
        public void Nut_RustedRefusesToLoosen()
        {
            TestGame.Start();
            var car = SpawnCar();
            var wrench = Spawn<ToolWrench>("Hands/Wrench", Vector3.zero);
            TestGame.Seconds(0.5f);
            var nut = Child<Nut>(Child<CarPartSlot>(car, "HoodSlot").CarPart, "View/Nut");
            nut.IsRusted = true;

            for (int i = 0; i < 40; i++, TestGame.Frames(1))
                nut.Use(wrench, UseAction.AltUse);
            Assert.True(nut.IsMounted);

            nut.IsRusted = false;
            for (int i = 0; i < 40; i++, TestGame.Frames(1))
                nut.Use(wrench, UseAction.AltUse);
            Assert.True(nut.IsDemounted);
        }

        [Fact]
        public void Jack_LiftsTheCarSoThatItsWheelCanBeUnboltedAndTakenOff()
        {
            TestGame.Start();
            var car = SpawnCar();
            var jack = Spawn<CarJackTool>("Hands/CarJack", Vector3.zero);
            var wrench = Spawn<ToolWrench>("Hands/Wrench", Vector3.zero);
            TestGame.Seconds(0.5f);
            var jacks = car.GetModule<ICarJackModule>();
            var jackSlot = Child<CarJackToolSlot>(car, "JackSlot");
            var wheelSlot = Child<CarWheelSlot>(car, "WheelSlot");
            var wheel = wheelSlot.CarPart;
            var nut = Child<Nut>(wheel, "View/Nut");
            Assert.False(nut.CanBeUsed(wrench));

            Interact(jack);
            Interact(jackSlot);
            Assert.Same(jackSlot, jacks.MountedCarJackSlot);
            for (int i = 0; i < 70; i++, TestGame.Frames(1))
                jack.Use(InteractionAction.Primary);

            Assert.True(jack.IsOpened);
            Assert.True(jacks.IsWheelInAir(WheelIdentifier.FL));
            Assert.NotEqual(0f, jackSlot.RotationPivot.localEulerAngles.z);
            for (int i = 0; i < 40; i++, TestGame.Frames(1))
                nut.Use(wrench, UseAction.AltUse);
            Assert.True(wheel.TryGrab(Grabbing));
            Assert.Null(wheelSlot.CarPart);
        }

        [Fact]
        public void WheelSlot_RefusesAWheelWhileItsWheelIsNotInTheAir()
        {
            TestGame.Start();
            var car = SpawnCar();
            TestGame.Frames(2);
            var wheelSlot = Child<CarWheelSlot>(car, "WheelSlot");
            var wheel = Content.Load<CarPart>("Hands/Parts/Wheel");
            wheelSlot.DestroyPart();

            Assert.False(wheelSlot.CanBeAttached(wheel));
            car.GetModule<ICarJackModule>().SetJackRequirements(false);
            Assert.True(wheelSlot.CanBeAttached(wheel));
        }

        [Fact]
        public void Drop_WithNothingLookedAtLeavesThePartLooseWithItsPhysicsBack()
        {
            TestGame.Start();
            var hood = Spawn<CarPartBehaviour>("Hands/SpareHood", new Vector3(0f, 1.7f, 1f));
            LookAt(hood.transform.position);
            TestGame.Frames(1);
            Action("_inputPrimary").Fire(InputActionPhase.Performed);
            TestGame.Frames(2);
            Assert.True(Grabbing.IsHolding);

            LookAt(Player.ViewTransform.position + Vector3.up);
            TestGame.Frames(2);
            Action("_inputPrimary").Fire(InputActionPhase.Canceled);
            TestGame.Frames(1);

            Assert.False(Grabbing.IsHolding);
            Assert.False(hood.IsInsideSlot);
            Assert.True(hood.rigidbody.useGravity);
            Assert.Equal(13, hood.gameObject.layer);
        }

        [Fact]
        public void Car_IsSetUpFromItsConfigurationRegisteredAndRemoved()
        {
            TestGame.Start();
            var car = SpawnCar();
            TestGame.Frames(2);
            var level = GameplayManager.GetManager<ILevelManager>();
            var plate = Child<RegistrationPlate>(car, "Plate");
            Assert.Contains(car, level.GetAllCars());
            Assert.True(Child<CarJackToolSlot>(car, "JackSlot").gameObject.activeSelf);
            Assert.Equal(0, plate.ActiveRegistrationIndex);

            var material = Content.Load<Material>("Hands/PlateMaterial");
            var config = new RegistrationPlateConfig();
            typeof(RegistrationPlateConfig).GetField("_material", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, material);
            car.GetModule<ICarRegistrationPlateModule>().SetPlates(config);
            Assert.Same(material, Child<MeshRenderer>(car, "Plate").sharedMaterials[1]);

            car.Remove();
            TestGame.Frames(1);
            Assert.True(car == null);
            Assert.DoesNotContain(car, level.GetAllCars());
        }
    }
}
