/*
 * Checks the hover info panels by setting the local player's hover target directly and then
 * reading the panel UI: visibility, TMP texts, fill bars and which child rows are active. Each
 * test starts the game and builds the object it needs, such as a loose car part, the oil job's
 * car, room tools or the storage shelf. It then hovers that object through Hover, which waits one
 * frame so the panel can react. Where a panel should follow later changes live, the test asserts
 * without hovering again. Where the changed state should be read afresh, it hovers null and then
 * the object again.
 */
using System.Linq;
using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Player;
using Dalmelix.UI.Interaction;
using Dalmelix.Vehicles;
using PolymindGames.UISystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class HoverTests
    {
        /// <summary>
        /// Finds the object under the GameRoom root by path and takes the first T on it or its
        /// children; GameObject.Find yields null for an unknown path, so a wrong path throws here.
        /// </summary>
        private static T Room<T>(string path) => GameObject.Find("GameRoom/" + path).GetComponentInChildren<T>();

        // The oil job's car, brought by its customer.
        private static GameObject OilCar()
        {
            // Spawns through the host's command line, then finds the car by the name Unity gives
            // an instantiated copy; with several hatchbacks in the scene, Find returns whichever
            // one it meets first.
            Host.Program.RunLine("job_spawn job_oil");
            return GameObject.Find("Hatchback(Clone)");
        }

        /// <summary>
        /// Reads the TMP text at a path relative to the panel root, e.g. "Main/Container/Amount".
        /// </summary>
        private static string Text(Component root, string path) => root.transform.Find(path).GetComponent<TMP_Text>().text;

        private static bool Visible(Component root, string path = "") => root.transform.Find(path).GetComponent<PanelUI>().IsVisible;

        // The control text of each interaction row the panel shows.
        private static string[] Rows(Component root) => root.transform.Find("Interactions").GetComponentsInChildren<Dalmelix.UI.LocalizedControlUI>().Select(row => row.GetComponent<TMP_Text>().text).ToArray();

        // Plays the view raycast of the local player's interaction module.
        private static void Hover(IHoverable target)
        {
            // Sets the target on the handler the player owns, so panels subscribed to it react as
            // they would to a real look; null clears the target.
            PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.InteractionHandler>().SetHoverTarget(target);
            // One frame lets the panels apply the new target before the test reads them.
            TestGame.Frames(1);
        }

        /// <summary>
        /// Returns one fluid holding both liquids: water first, with oil mixed into it; amounts are
        /// in the unit GetFluid takes, and 1500 + 500 later shows as 2.00 l.
        /// </summary>
        private static Fluid Mixture(float water, float oil)
        {
            var fluid = Content.Load<FluidData>("Fluids/Water").GetFluid(water);
            fluid.Mix(Content.Load<FluidData>("Fluids/EngineOil").GetFluid(oil));
            return fluid;
        }

        [Fact]
        public void CarPartPanel_ShowsNameFittingCarsAndAQualityBarThatFollowsThePart()
        {
            TestGame.Start();
            // A battery part spawned loose in the room; its panel is expected to name Hatchback as
            // the car it fits.
            var part = Object.Instantiate(Content.Load<GameObject>("Jobs/Cars/BatteryPart")).GetComponent<CarPartBehaviour>();
            var panel = Object.FindAnyObjectByType<CarPartInfoDisplayUI>();
            var quality = panel.transform.Find("Quality/Fill").GetComponent<Image>();
            // Set before hovering; at quality 40 the bar is expected at 0.45 to three decimals, in
            // the yellow colour.
            part.Quality = 40f;

            Hover(part);
            Assert.True(Visible(panel));
            Assert.Equal(("Battery", "Hatchback"), (Text(panel, "Title"), Text(panel, "Description/Content")));
            Assert.False(panel.transform.Find("Decoration").gameObject.activeSelf);
            // Exactly one active interaction row, and its control text is empty.
            Assert.Equal(new[] { "" }, Rows(panel));
            Assert.Equal(0.45f, quality.fillAmount, 3);
            Assert.Equal(new Color(0.9f, 0.8f, 0.2f, 1f), quality.color);

            // There is no new Hover here, so the bar must follow Quality at once: full and green
            // at 100, red at 10.
            part.Quality = 100f;
            Assert.Equal((1f, new Color(0.2f, 0.8f, 0.2f, 1f)), (quality.fillAmount, quality.color));
            part.Quality = 10f;
            Assert.Equal(new Color(0.9f, 0.2f, 0.2f, 1f), quality.color);

            Hover(null);
            Assert.False(Visible(panel));
        }

        [Fact]
        public void FluidPanel_ShowsTheDrainedCarContainerWithTheCanisterUnderIt_ThenTheContainerAlone()
        {
            TestGame.Start();
            var car = OilCar();
            var drain = car.GetComponentInChildren<FlowingOutBehaviour>();
            var canister = Room<FluidContainerTool>("Fluids/Rack/Canister");
            // 2000 in all, expected as 2.00 of the canister's 5.00 l, split 1500/2000 = 75% water
            // and 500/2000 = 25% oil.
            canister.Container.Add(Mixture(1500f, 500f));
            // With the canister connected under the drain, hovering the drain shows the car's
            // container as Main and the canister as Additional.
            drain.ConnectContainer(canister);
            var panel = Object.FindAnyObjectByType<FluidContainerInfoDisplayUI>();

            Hover(drain);
            Assert.True(Visible(panel, "Main") && Visible(panel, "Additional"));
            // The car's oil starts at 1200, shown as 1.20 of 4.00 l, a single fluid at 100%.
            Assert.Equal(("1.20 / 4.00 l", "Engine oil", "100%"), (Text(panel, "Main/Container/Amount"), Text(panel, "Main/Container/Row0/Title"), Text(panel, "Main/Container/Row0/Percent")));
            // anchorMin.x is a normalized position within the parent, so the Min and Max markers
            // are expected at 0.8 and 1 across it.
            Assert.Equal((0.8f, 1f), (panel.transform.Find("Main/Container/Min").GetComponent<RectTransform>().anchorMin.x, panel.transform.Find("Main/Container/Max").GetComponent<RectTransform>().anchorMin.x));
            Assert.Equal(("2.00 / 5.00 l", "75%", "25%"), (Text(panel, "Additional/Container/Amount"), Text(panel, "Additional/Container/Row0/Percent"), Text(panel, "Additional/Container/Row1/Percent")));
            // The canister holds only two fluids, so its third row stays inactive, and the
            // canister shows no Min marker.
            Assert.False(panel.transform.Find("Additional/Container/Row2").gameObject.activeSelf);
            Assert.False(panel.transform.Find("Additional/Container/Min").gameObject.activeSelf);

            // Hovering the car's container itself leaves only the Main section.
            Hover(car.GetComponentInChildren<CarFluidContainer>());
            Assert.True(Visible(panel, "Main"));
            Assert.False(Visible(panel, "Additional"));
        }

        [Fact]
        public void HosePanel_ALooseHoseShowsAsAToolAndAnInsertedOneAsTheCarContainer()
        {
            TestGame.Start();
            var oil = OilCar().GetComponentInChildren<CarFluidContainer>();
            var hose = Room<FluidsHoseTool>("Fluids/Hook/Hose");
            var tool = Object.FindAnyObjectByType<ToolsInfoDisplayUI>();
            var fluid = Object.FindAnyObjectByType<FluidContainerInfoDisplayUI>();

            Hover(hose);
            Assert.True(Visible(tool));
            Assert.False(Visible(fluid, "Main"));

            // Clears the target so that the later hover of the same hose is read afresh once the
            // hose is inserted.
            Hover(null);
            // After the player's interaction and the insertion, the hose is expected to report the
            // container it sits in, not itself as a tool.
            oil.HandleInteraction(PolymindGames.Player.LocalPlayer);
            oil.InsertHoldable(hose);
            Hover(hose);
            Assert.False(Visible(tool));
            Assert.True(Visible(fluid, "Main"));
            Assert.Equal("1.20 / 4.00 l", Text(fluid, "Main/Container/Amount"));
        }

        [Fact]
        public void StationPanel_ShowsTheMixtureAndOnlyItsMostPressingProblem()
        {
            TestGame.Start();
            var station = Room<FluidCreatingStation>("Fluids/Still/CreatingStation");
            var panel = Object.FindAnyObjectByType<FluidCreatingStationInfoDisplayUI>();
            var messages = panel.transform.Find("Messages");
            // Names of the active children under Messages; Messages itself is filtered out,
            // because GetComponentsInChildren includes the object it is called on.
            string[] Shown() => messages.GetComponentsInChildren<Transform>().Where(t => t != messages).Select(t => t.name).ToArray();
            // 1000 of mash alone shows as 1.00 of 3.00 l and raises only the Proportions message.
            station.PourIn(Content.Load<FluidData>("Fluids/Mash").GetFluid(1000f));

            Hover(station);
            Assert.True(Visible(panel));
            Assert.Equal("1.00 / 3.00 l", Text(panel, "Container/Amount"));
            Assert.Equal(new[] { "Proportions" }, Shown());
            // With 500 water added, the messages clear and their background image is disabled, all
            // without a re-hover.
            station.PourIn(Content.Load<FluidData>("Fluids/Water").GetFluid(500f));
            Assert.Empty(Shown());
            Assert.False(messages.GetComponent<Image>().enabled);
            station.PourIn(Content.Load<FluidData>("Fluids/EngineOil").GetFluid(500f));
            // With engine oil added, only Ingredients is listed, not Proportions alongside it.
            Assert.Equal(new[] { "Ingredients" }, Shown());
        }

        [Fact]
        public void VehiclePanel_ShowsTheCarsNameAndItsInteractions_OrWhyItCannotBeDriven()
        {
            TestGame.Start();
            var car = Room<Car>("WorldObjects/Parking/DrivableCar");
            var seat = car.GetComponentInChildren<VehiclePossessionInteractable>();
            var panel = Object.FindAnyObjectByType<CarPossessionInfoDisplayUI>();
            var warning = panel.transform.Find("Warning").gameObject;

            Hover(seat);
            Assert.True(Visible(panel));
            Assert.Equal(car.Identifier.CarName, Text(panel, "Title"));
            Assert.False(warning.activeSelf);
            Assert.Equal(new[] { "LeftButton", "R" }, Rows(panel));

            // The oil job car's drained container, counted as the car's.
            var oil = OilCar().GetComponentInChildren<CarFluidContainer>();
            // Once emptied and registered with the parked car, this container is expected to
            // replace the interaction rows with the repair warning.
            oil.Container.Flush();
            car.GetModule<ICarStructureModule>().RegisterFluidContainer(oil);
            // Null and then the seat again, so the panel is built anew for the changed car.
            Hover(null);
            Hover(seat);
            Assert.True(warning.activeSelf);
            Assert.Equal("Repair the car first", Text(panel, "Warning/Text"));
            Assert.False(panel.transform.Find("Interactions").gameObject.activeSelf);
        }

        [Fact]
        public void StoragePanels_TheShelfOffersOpeningOnlyOnceItHoldsSomethingAndTheBucketCountsItsItems()
        {
            TestGame.Start();
            var shelf = Object.FindAnyObjectByType<Dalmelix.Gameplay.Storage.StorageBehaviour>();
            var storage = Object.FindAnyObjectByType<StorageInfoDisplayUI>();
            var items = Object.FindAnyObjectByType<ItemsContainerInfoDisplayUI>();

            // With the shelf empty, the panel shows but has no title and no rows.
            Hover(shelf);
            Assert.True(Visible(storage));
            Assert.False(storage.transform.Find("Title").gameObject.activeSelf);
            Assert.Empty(Rows(storage));
            Hover(null);
            // Once the shelf holds an object, the title reads Open and there is one row.
            shelf.TryToInsertObject(new GameObject("Item"));
            Hover(shelf);
            Assert.True(storage.transform.Find("Title").gameObject.activeSelf);
            Assert.Equal("Open", Text(storage, "Title/Text"));
            Assert.Equal(new[] { "" }, Rows(storage));
            shelf.TryToRetrieveObject(0);
            Hover(null);
            Hover(shelf);
            Assert.Empty(Rows(storage));

            // The bucket tool brings up the items panel, counting 0 of 3, and hides the storage
            // panel.
            Hover(Object.FindAnyObjectByType<ContainerTool>());
            Assert.True(Visible(items) && !Visible(storage));
            Assert.Equal("0 / 3", Text(items, "Amount"));
        }
    }
}
