/*
 * Tests fluid mixing, splitting and containers directly, then the room's fluid interactions
 * through console lines that Run passes to the host. Fluids are made from loaded FluidData assets
 * with GetFluid, and a mixture keeps one builder per ingredient, which TryGetBuilder finds. The
 * room tests teleport the player, look at objects, interact and hold inputs for set seconds, then
 * check amounts to one or three decimals. OilCar spawns the oil job and finds its car by the
 * clone's name.
 */
using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Jobs;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FluidsTests
    {
        private static FluidData Data(string key) => Content.Load<FluidData>("Fluids/" + key);

        private static T Room<T>(string path) => GameObject.Find("GameRoom/" + path).GetComponent<T>();

        private static void Run(params string[] lines)
        {
            foreach (string line in lines)
                Host.Program.RunLine(line);
        }

        // The oil job's car, brought by its customer.
        private static Car OilCar()
        {
            Run("job_spawn job_oil");
            return GameObject.Find("Hatchback(Clone)").GetComponent<Car>();
        }

        [Fact]
        public void Mix_BlendsPropertiesByAmountAndMergesIngredients()
        {
            TestGame.Start();
            // Mixes 1000 water, then 3000 engine oil, then another 1000 water: 5000 in all. The
            // two water portions merge into one 2000 builder, so the blended properties weigh the
            // two ingredients 2000 to 3000.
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

            // The mixture is 2000 water and 6000 oil, a quarter water. Taking 2000 keeps that
            // ratio: 500 water and 1500 oil. Asking for 10000 returns only the 6000 left and
            // empties the source, builders included.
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
            // Capacity is 1000. Of the 1500 poured, 1000 goes in and 500 stays in the poured
            // fluid. The oil added next finds the container full, so none of it enters and the
            // change event fires once.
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
        public void Pour_FromTheHeldOilIntoTheOilJobsCarAndTheBarrel_ThenOutOnTheGround()
        {
            TestGame.Start();
            var oil = Room<FluidContainerTool>("Fluids/EngineOil");
            var barrel = Room<PourInBehaviour>("Fluids/Corner/Barrel");
            var car = OilCar().GetComponentInChildren<CarFluidContainer>();
            Run("job_accept");
            float before = car.Container.Amount;

            // Takes the engine oil from the room and walks to the oil job's car. There it
            // interacts with the oil filler and pours for 0.3 s.
            Run("tp -10,0,0", "look GameRoom/Fluids/EngineOil", "interact", "tp 1.2,0,6.5", "look Hatchback(Clone)/Oil", "interact", "press Player/Input/Primary 0.3");
            Assert.True(car.Container.Amount > before);
            // The pour only moves oil: the car and the tool together still hold the car's starting
            // amount plus 3500.
            Assert.Equal(3500f + before, car.Container.Amount + oil.Container.Amount, 1);

            Run("tp -10,0,0", "look GameRoom/Fluids/Corner/Barrel", "press Player/Input/Primary 0.3");
            Assert.True(barrel.Container.Amount > 0f);
            Assert.Equal(3500f + before, car.Container.Amount + barrel.Container.Amount + oil.Container.Amount, 1);

            // Looking at nothing and holding the secondary input for 2 s pours the rest out on the
            // ground, emptying the tool.
            Run("look", "press Player/Input/Secondary 2");
            Assert.True(oil.Container.IsEmpty);
        }

        [Fact]
        public void Preview_TheHeldBottleShowsItsFluidAndThatOfTheBarrelItIsPouredInto_UntilLetGo()
        {
            TestGame.Start();
            var panel = Room<PolymindGames.UISystem.PanelUI>("Screens/FluidsPreview");
            // Reads the text of a named child of the preview panel.
            string Text(string name) => panel.transform.Find(name).GetComponent<TMPro.TMP_Text>().text;
            var bottle = Room<FluidContainerTool>("Fluids/Bar/Bottle");
            var barrel = Room<PourInBehaviour>("Fluids/Corner/Barrel");

            Run("tp -10,0,0", "look GameRoom/Fluids/Bar/Bottle", "interact");
            Assert.True(panel.IsVisible);
            // The held bottle is expected to show 500 as its amount.
            Assert.StartsWith("Zawiera płyn w ilości: 500/", Text("Fluid"));
            Run("look GameRoom/Fluids/Corner/Barrel", "press Player/Input/Primary 0.3");
            // While pouring into the barrel, the "Fluid" line shows the bottle's rounded amount
            // and the "Pouring" line shows the barrel's.
            Assert.StartsWith($"Zawiera płyn w ilości: {Mathf.RoundToInt(bottle.Container.Amount)}/", Text("Fluid"));
            Assert.StartsWith($"Zawiera płyn w ilości: {Mathf.RoundToInt(barrel.Container.Amount)}/", Text("Pouring"));
            Assert.True(barrel.Container.Amount > 0f);

            Run("press Player/Input/Drop");
            Assert.False(panel.IsVisible);
        }

        [Fact]
        public void OilJob_TheHoseDrainsTheCarAndTheEmptyOilIsGradedAsMess()
        {
            TestGame.Start();
            Run("job_spawn job_oil", "job_accept");
            var car = GameObject.Find("Hatchback(Clone)").GetComponent<Car>();
            var oil = car.GetComponentInChildren<CarFluidContainer>();
            var fluidMess = Content.Load<Dalmelix.Mess.MessType>("Jobs/Mess/Fluid");

            // Takes the hose from its hook, goes to the car and interacts twice with the oil
            // filler. The asserts then expect the cap open, the hose in place and the oil drained.
            Run("tp -10,0,0", "look GameRoom/Fluids/Hook/Hose", "interact", "tp 1.2,0,6.5", "look Hatchback(Clone)/Oil", "interact", "interact");
            Assert.True(oil.IsCapOpen() && oil.IsOccupied);
            Assert.True(oil.Container.IsEmpty);

            // An empty oil container must be graded as fluid mess in the critical state, which
            // blocks the job.
            var mess = car.GetModule<ICarMessModule>().CalculateMess();
            Assert.Contains(mess.Mess, e => e.Mess == fluidMess && e.State == Dalmelix.Mess.MessState.Critical);
            Assert.True(mess.HasBlockers());
        }

        [Fact]
        public void CarContainer_WithClosedCap_RefusesThePour()
        {
            TestGame.Start();
            var oil = OilCar().GetComponentInChildren<CarFluidContainer>();

            // The cap is closed on a fresh job car, so the pour is refused and the content stays
            // at 1200.
            oil.PourIn(Data("EngineOil").GetFluid(500));

            Assert.False(oil.CanBePourIn);
            Assert.Equal(1200, oil.Container.Amount, 3);
        }

        [Fact]
        public void CarContainer_WithTheWrongFluid_FailsItsFilter()
        {
            TestGame.Start();
            var car = OilCar();
            var oil = car.GetComponentInChildren<CarFluidContainer>();
            // Opens the cap and empties the container, so only water is inside. The filter then
            // yields -1, and the car does not count as repaired.
            oil.ChangeCapState(true);
            oil.Container.Flush();

            oil.PourIn(Data("Water").GetFluid(3500));

            Assert.Equal(-1f, oil.PropertiesQuality);
            Assert.False(car.GetModule<ICarStructureModule>().IsRepaired());
        }

        [Fact]
        public void MixingStation_TakesTheMashPouredFromTheHeldCanister_AndShowsTheMixtureToThePlayerAtIt()
        {
            TestGame.Start();
            var bowl = Room<FluidContainerTool>("Fluids/Rack/Canister");
            var ui = Room<Dalmelix.UI.Gameplay.MixingStationUI>("Fluids/MixingStationUI");

            // Picks up the canister, puts it into the station's slot, takes the mash and looks at
            // the station; the next line holds primary for 1 s to pour.
            Run("tp -10,0,0", "look GameRoom/Fluids/Rack/Canister", "interact", "look GameRoom/Fluids/Bench/MixingStation/Slot", "interact",
                "look GameRoom/Fluids/Mash", "interact", "look GameRoom/Fluids/Bench/MixingStation");
            Run("press Player/Input/Primary 1");
            // Afterwards the canister is expected to hold 1000, and the station's panel, shown to
            // the player at it, must list Mash first.
            Assert.Equal(1000, bowl.Container.Amount, 1);
            Assert.True(ui.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            var rows = ui.transform.Find("Station").GetComponentsInChildren<Dalmelix.UI.Interaction.FluidBuilderUI>();
            Assert.Equal("Mash", rows[0].transform.Find("Title").GetComponent<TMPro.TMP_Text>().text);
        }

        /// <summary>
        /// Scores 1000 mash with the given water to three decimals: 500 gives 1, 350 gives 0.875
        /// and 700 gives 0.75. At 900 the water falls outside its tolerance, giving -1.
        /// </summary>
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

        /// <summary>
        /// A raw quality of 95 scores 1, 70 scores 0.75, and 30 falls outside the range, giving -1.
        /// </summary>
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
        public void Brew_TheSourcesPouredIntoTheStillAndStarted_FillTheCanisterInItsOutputSlot()
        {
            TestGame.Start();
            var still = Room<FluidCreatingStation>("Fluids/Still/CreatingStation");
            var canister = Room<FluidContainerTool>("Fluids/Rack/Canister");

            Run("tp -10,0,0");
            // Each source is taken, poured into the still for 1 s and dropped there, mash first,
            // then water.
            foreach (var source in new[] { "Mash", "Water" })
                Run("look GameRoom/Fluids/" + source, "interact", "look GameRoom/Fluids/Still/CreatingStation", "press Player/Input/Primary 1", "press Player/Input/Drop");
            Assert.True(still.IsReadyToCraft);
            // Interacting with the loaded still starts it. The canister, fitted into the output
            // slot, then takes all 750 of the moonshine.
            Run("look GameRoom/Fluids/Still/CreatingStation", "interact");
            Run("look GameRoom/Fluids/Rack/Canister", "interact", "look GameRoom/Fluids/Still/CreatingStation/OutputSlot", "interact");

            Assert.True(still.OutputContainer.IsEmpty);
            Assert.Equal(750, canister.Container.Amount, 1);
            Assert.True(canister.Container.Fluid.TryGetBuilder(Data("Moonshine"), out _));
        }

        [Fact]
        public void Drink_FromTheRoomsBottle_GivesTheFluidToTheDrinker_ThenItIsPutDown()
        {
            TestGame.Start();
            var bottle = Room<FluidContainerTool>("Fluids/Bar/Bottle");
            var hands = PolymindGames.Player.LocalPlayer.GetModule<IHoldingModule>();

            // With the bottle held, looking at nothing and holding primary for 1 s drinks from it.
            // The 500 falls but not to zero, and the drinker's alcohol amount rises.
            Run("tp -10,0,0", "look GameRoom/Fluids/Bar/Bottle", "interact", "look", "press Player/Input/Primary 1");
            Assert.InRange(bottle.Container.Amount, 1f, 499f);
            Assert.True(PolymindGames.Player.LocalPlayer.GetModule<IDrugsModule>().AlcoholAmount > 0f);

            Run("press Player/Input/Drop");
            Assert.False(hands.IsHolding);
        }
    }
}
