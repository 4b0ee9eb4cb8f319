using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Jobs;
using Dalmelix.Player;
using Dalmelix.Stations;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FluidsTests
    {
        private static FluidData Data(string key) => Content.Load<FluidData>("Fluids/" + key);

        private static T Spawn<T>(string key, Vector3 position = default) where T : Component
        {
            var go = Object.Instantiate(Content.Load<GameObject>("Fluids/" + key));
            go.transform.position = position;
            return go.GetComponent<T>();
        }

        // The local player of the game room; the drugs module (player-state issue) is added when the room has none.
        private static IHoldingModule Hands()
        {
            var player = PolymindGames.Player.LocalPlayer;
            if (!player.TryGetModule(out IDrugsModule _))
                player.gameObject.AddComponent<DrugsModule>();

            return player.GetModule<IHoldingModule>();
        }

        private static void Use(UsableWorkshopTool tool, UseAction action, float seconds)
        {
            tool.Use(UsePhase.Start, action);
            for (int i = 0; i < Mathf.CeilToInt(seconds * 60f); i++)
            {
                tool.Use(UsePhase.Hold, action);
                TestGame.Frames(1);
            }

            tool.Use(UsePhase.Cancel, action);
        }

        private static Vector3 InFront(float distance)
        {
            var view = PolymindGames.Player.LocalPlayer.ViewTransform;
            return view.position + view.forward * distance;
        }

        [Fact]
        public void Mix_BlendsPropertiesByAmountAndMergesIngredients()
        {
            TestGame.Start();
            var fluid = Data("Water").GetFluid(1000);

            fluid.Mix(Data("EngineOil").GetFluid(3000));
            fluid.Mix(Data("Water").GetFluid(1000));

            Assert.Equal(5000, fluid.Amount, 3);
            Assert.Equal(2, fluid.Builders.Count);
            Assert.True(fluid.TryGetBuilder(Data("Water"), out var water));
            Assert.Equal(2000, water.Amount, 3);
            Assert.Equal(40f, fluid.Property.Wateriness, 3);
            Assert.Equal(54f, fluid.Property.Oiliness, 3);
        }

        [Fact]
        public void Get_SplitsAMixtureKeepingItsProportions()
        {
            TestGame.Start();
            var fluid = Data("Water").GetFluid(2000);
            fluid.Mix(Data("EngineOil").GetFluid(6000));

            var part = fluid.Get(2000);
            var rest = fluid.Get(10000);

            Assert.True(part.TryGetBuilder(Data("Water"), out var water));
            Assert.True(part.TryGetBuilder(Data("EngineOil"), out var oil));
            Assert.Equal(500, water.Amount, 3);
            Assert.Equal(1500, oil.Amount, 3);
            Assert.Equal(6000, rest.Amount, 3);
            Assert.Equal(0, fluid.Amount);
            Assert.Empty(fluid.Builders);
        }

        [Fact]
        public void Container_TakesOnlyWhatFitsAndLeavesTheRest()
        {
            TestGame.Start();
            var container = new FluidContainer(1000);
            var poured = Data("Water").GetFluid(1500);
            int changes = 0;
            container.OnAmountChanged += () => changes++;

            container.Add(poured);
            container.Add(Data("EngineOil").GetFluid(100));

            Assert.True(container.IsFull);
            Assert.Equal(1000, container.Amount, 3);
            Assert.Equal(500, poured.Amount, 3);
            Assert.False(container.Fluid.TryGetBuilder(Data("EngineOil"), out _));
            Assert.Equal(1, changes);
        }

        [Fact]
        public void Pour_FromHeldCanisterIntoABarrel_ThenOutOnTheGround()
        {
            TestGame.Start();
            var hands = Hands();
            var barrel = Spawn<PourInBehaviour>("Barrel", InFront(1f));
            var canister = Spawn<FluidContainerTool>("Canister");
            canister.Container.Add(Data("Water").GetFluid(3000));

            Assert.True(hands.Grab(canister));
            TestGame.Frames(30);
            Use(canister, UseAction.Primary, 0.5f);

            Assert.True(barrel.Container.Amount > 0f);
            Assert.Equal(3000f, barrel.Container.Amount + canister.Container.Amount, 1);

            barrel.transform.position = InFront(10f);
            Use(canister, UseAction.Secondary, 2f);

            Assert.True(canister.Container.IsEmpty);
        }

        [Fact]
        public void ServiceCar_OpenCapDrainThroughHoseAndPlug_ThenFillWithOil()
        {
            TestGame.Start();
            Hands();
            var car = Spawn<Car>("ServiceCar", new Vector3(0, 0, 20));
            TestGame.Frames(1);
            var oil = car.GetComponentInChildren<CarFluidContainer>();
            var task = new ChangeFluidTask();
            task.Fluid = oil.Identifier;
            var tracker = new ChangeFluidTaskTracker(task, car);

            oil.HandleInteraction(PolymindGames.Player.LocalPlayer);
            Assert.True(oil.IsCapOpen());

            var hose = Spawn<FluidsHoseTool>("Hose");
            oil.InsertHoldable(hose);
            TestGame.Seconds(0.5f);
            Assert.True(hose.IsFlowing);
            Assert.InRange(oil.Container.Amount, 1f, 999f);
            hose.ForceSlotRemove();

            var canister = Spawn<FluidContainerTool>("Canister");
            var drain = car.GetComponentInChildren<FlowingOutBehaviour>();
            drain.ConnectContainer(canister);
            drain.SetState(true);
            TestGame.Seconds(1f);
            drain.SetState(false);

            Assert.True(oil.Container.IsEmpty);
            Assert.True(canister.Container.Amount > 0f);
            Assert.True(tracker.WasCleared);

            var ui = Spawn<Dalmelix.UI.Gameplay.CarFluidContainerUI>("CarFluidContainerUI");
            car.transform.position = InFront(1f) - oil.transform.localPosition;
            var oilCanister = Spawn<FluidContainerTool>("Canister");
            oilCanister.Container.Add(Data("EngineOil").GetFluid(3500));
            Hands().Grab(oilCanister);
            TestGame.Frames(30);
            var panel = ui.GetComponent<PolymindGames.UISystem.PanelUI>();
            var shown = false;
            oilCanister.Use(UsePhase.Start, UseAction.Primary);
            for (int i = 0; i < 120; i++)
            {
                oilCanister.Use(UsePhase.Hold, UseAction.Primary);
                TestGame.Frames(1);
                shown |= panel.IsVisible;
            }

            oilCanister.Use(UsePhase.Cancel, UseAction.Primary);
            Assert.True(shown);
            Assert.False(ui.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            Assert.Equal(3500, oil.Container.Amount, 1);
            Assert.Equal(1f, oil.AmountQuality, 3);
            Assert.True(oil.PropertiesQuality > 0f);
            Assert.Equal(TaskState.Completed, tracker.CurrentState);
        }

        [Fact]
        public void CarContainer_WithClosedCap_RefusesThePour()
        {
            TestGame.Start();
            Hands();
            var oil = Spawn<Car>("ServiceCar").GetComponentInChildren<CarFluidContainer>();

            oil.PourIn(Data("EngineOil").GetFluid(500));

            Assert.False(oil.CanBePourIn);
            Assert.Equal(1000, oil.Container.Amount, 3);
        }

        [Fact]
        public void CarContainer_WithTheWrongFluid_FailsItsFilter()
        {
            TestGame.Start();
            Hands();
            var car = Spawn<Car>("ServiceCar");
            var oil = car.GetComponentInChildren<CarFluidContainer>();
            oil.ChangeCapState(true);
            oil.Container.Flush();

            oil.PourIn(Data("Water").GetFluid(3500));

            Assert.Equal(-1f, oil.PropertiesQuality);
            Assert.False(car.GetModule<ICarStructureModule>().IsRepaired());
        }

        [Fact]
        public void MixingStation_TakesIngredientsPouredFromTheHeldCanister_AndShowsTheMixture()
        {
            TestGame.Start();
            var hands = Hands();
            var ui = Spawn<Dalmelix.UI.Gameplay.MixingStationUI>("MixingStationUI");
            var station = Spawn<FluidsMixingStation>("MixingStation", InFront(1f));
            var mixed = 0;
            UnityEngine.Events.UnityAction<FluidsMixingStation> onMixing = s => mixed++;
            FluidsMixingStation.OnMixingFluid += onMixing;
            try
            {
                var bowl = Spawn<FluidContainerTool>("Canister");
                station.GetComponentInChildren<HoldableSlot>().InsertHoldable(bowl);
                bowl.Container.Add(Data("Water").GetFluid(500));
                var canister = Spawn<FluidContainerTool>("Canister");
                canister.Container.Add(Data("Mash").GetFluid(1000));

                hands.Grab(canister);
                TestGame.Frames(30);
                station.GetComponentInChildren<ColliderPlayerTrigger>(true).OnPlayerEnter.Invoke();
                Use(canister, UseAction.Primary, 1f);
                TestGame.Frames(2);

                Assert.True(mixed > 0);
                Assert.True(canister.Container.IsEmpty);
                Assert.Equal(1500, bowl.Container.Amount, 1);
                Assert.True(ui.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
                var rows = ui.transform.Find("Station").GetComponentsInChildren<Dalmelix.UI.Interaction.FluidBuilderUI>();
                Assert.Equal("Mash", rows[0].transform.Find("Title").GetComponent<TMPro.TMP_Text>().text);
                Assert.Equal("67%", rows[0].transform.Find("Percent").GetComponent<TMPro.TMP_Text>().text);
                var recipe = Content.Load<FluidRecipe>("Fluids/MoonshineRecipe");
                Assert.Equal(1f, recipe.GetTracker(bowl.Container, null).CalculateQuality(), 3);
            }
            finally
            {
                FluidsMixingStation.OnMixingFluid -= onMixing;
            }
        }

        [Theory]
        [InlineData(500f, 1f)]
        [InlineData(350f, 0.875f)]
        [InlineData(700f, 0.75f)]
        [InlineData(900f, -1f)]
        public void Recipe_ScoresIngredientsWithinTheirTolerance(float water, float quality)
        {
            TestGame.Start();
            var container = new FluidContainer(5000);
            container.Add(Data("Mash").GetFluid(1000));
            container.Add(Data("Water").GetFluid(water));

            var tracker = Content.Load<FluidRecipe>("Fluids/MoonshineRecipe").GetTracker(container, new FluidContainer(5000));

            Assert.Equal(quality, tracker.CalculateQuality(), 3);
        }

        [Theory]
        [InlineData(70f, 0.75f)]
        [InlineData(95f, 1f)]
        [InlineData(30f, -1f)]
        public void QualityRange_RisesFromMessToPerfect(float quality, float score)
        {
            TestGame.Start();

            Assert.Equal(score, Content.Load<ScriptableValueRange>("Fluids/EngineOilQuality").EvaluateQuality(quality), 3);
        }

        [Fact]
        public void CreatingStation_BrewsTheRecipeIntoTheContainerInItsOutputSlot()
        {
            TestGame.Start();
            Hands();
            var station = Spawn<FluidCreatingStation>("CreatingStation");
            var finished = 0;
            station.CreationFinished += () => finished++;

            station.PourIn(Data("Mash").GetFluid(1000));
            station.PourIn(Data("Water").GetFluid(500));
            Assert.True(station.IsReadyToCraft);
            station.StartProcess();
            TestGame.Seconds(1f);
            Assert.True(station.IsCreating);
            TestGame.Seconds(1.5f);

            Assert.Equal(1, finished);
            Assert.True(station.InputContainer.IsEmpty);
            var bottle = Spawn<FluidContainerTool>("Canister");
            station.OutputContainerSlot.InsertHoldable(bottle);
            TestGame.Seconds(1f);

            Assert.True(station.OutputContainer.IsEmpty);
            Assert.Equal(750, bottle.Container.Amount, 1);
            Assert.True(bottle.Container.Fluid.TryGetBuilder(Data("Moonshine"), out _));
        }

        [Fact]
        public void Drink_FromAHeldBottle_GivesTheFluidToTheDrinker()
        {
            TestGame.Start();
            var hands = Hands();
            var drinker = PolymindGames.Player.LocalPlayer.GetModule<IDrugsModule>();
            var bottle = Spawn<FluidContainerTool>("Bottle");
            float before = drinker.AlcoholAmount;

            hands.Grab(bottle);
            TestGame.Frames(30);
            Use(bottle, UseAction.Primary, 1f);

            Assert.True(bottle.Container.Amount < 500f);
            Assert.True(drinker.AlcoholAmount > before);
        }
    }
}
