/*
 * Drives the shop, the storage shelf and the container tool in a freshly loaded game room, through
 * direct calls on managers and components and through console lines run by the host. Each case
 * begins with TestGame.Start, so the static helpers look up the shop, the money and the content
 * again on every access rather than caching them. Money is set to a known amount with the
 * add_money debug command before prices are checked. Handlers on ItemBought, ItemUnlocked or the
 * event bus are attached before acting, so every raise can be counted.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Gameplay.Storage;
using Dalmelix.Interactables;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.UI;
using Dalmelix.UI.Shop;
using IngameDebugConsole;
using MELRALIX;
using MELRALIX.Saving;
using PolymindGames.InputSystem.Behaviours;
using PolymindGames.WieldableSystem;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Casts the manager registered for IShopManager to ShopManager so the concrete members
        /// used below can be reached; any other implementation would throw InvalidCastException
        /// here.
        /// </summary>
        private static ShopManager Shop => (ShopManager)GameplayManager.GetManager<IShopManager>();

        private static int Money => GameplayManager.GetManager<ICurrencyManager>().Money;

        /// <summary>
        /// The expected charges below imply a base price of 15 for the crate, since multiplier 1
        /// costs exactly 15.
        /// </summary>
        private static ShopItem Crate => Content.Load<ShopItem>("Shop/Items/Crate");

        private static WorkshopItem Lamp => Content.Load<WorkshopItem>("Shop/Items/WorkbenchLamp");

        /// <summary>
        /// Sends only the difference to the console command, which may be negative: with 250 held,
        /// SetMoney(100) runs "add_money -150".
        /// </summary>
        private static void SetMoney(int amount) => DebugLogConsole.ExecuteCommand($"add_money {amount - Money}");

        [Fact]
        public void Buy_TakesMultipliedPriceSpawnsItemAndCounts()
        {
            // Must run before any Shop or Money access, because those helpers resolve managers of
            // the room it loads.
            TestGame.Start();
            SetMoney(100);
            var bought = new List<GameObject>();
            // Collects each spawned object so the position and components of the first purchase
            // can be inspected.
            Shop.ItemBought += (item, spawned) => bought.Add(spawned);
            ShopConfig config = Content.Load<ShopConfig>("Shop/ShopConfig");

            Assert.True(Shop.Buy(config.Items[0], config.PricesMultiplier, new Vector3(1, 0, 2), Quaternion.identity));
            Assert.True(Shop.Buy(Crate, 1f, Vector3.zero, Quaternion.identity));

            // The first purchase at the config multiplier costs 19 and the crate at multiplier 1
            // costs 15, leaving 66.
            Assert.Equal(100 - 19 - 15, Money);
            Assert.Equal(2, bought.Count);
            Assert.Equal(new Vector3(1, 0, 2), bought[0].transform.position);
            Assert.NotNull(bought[0].GetComponent<Dalmelix.Player.Holdable>());
            // Both purchases are counted under shop_crate, so the config's first item is the crate
            // as well.
            Assert.Equal(2, Shop.BoughtItems["shop_crate"]);
        }

        [Fact]
        public void ShopScreen_TheShopkeeperOpensIt_AClickedRowBuysAtTheSpawnPoint_EscapeClosesIt()
        {
            TestGame.Start();
            SetMoney(100);
            var screen = GameObject.Find("GameRoom/Npcs/ShopPanel").transform;
            Vector3 spawn = GameObject.Find("GameRoom/Npcs/Shopkeeper/SpawnPoint").transform.position;

            // Looking at the shopkeeper and interacting is what opens the shop panel.
            Host.Program.RunLine("look GameRoom/Npcs/Shopkeeper");
            Host.Program.RunLine("interact");
            Assert.True(screen.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            Transform row = screen.Find("Items").GetChild(0);
            // The first row shows the multiplied, rounded price, the same 19 charged in the first
            // case.
            Assert.Equal(("Crate", "19"), (row.Find("Name").GetComponent<TMPro.TMP_Text>().text, row.Find("Price").GetComponent<TMPro.TMP_Text>().text));

            Host.Program.RunLine("click GameRoom/Npcs/ShopPanel/Items/Item(Clone)");
            Assert.Equal(81, Money);
            // Exactly one crate lies at the spawn point's x and z, at a height of 0.15 rather than
            // the spawn point's own height.
            Assert.Single(Object.FindObjectsByType<Dalmelix.Player.Holdable>(FindObjectsSortMode.None), x => x.name.StartsWith("Crate") && x.transform.position == new Vector3(spawn.x, 0.15f, spawn.z));

            Host.Program.RunLine("escape");
            Assert.False(screen.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
        }

        /// <summary>
        /// Prices round up: 15 × 1.01 = 15.15 costs 16, and 15 × 0.5 = 7.5 costs 8.
        /// </summary>
        [Theory]
        [InlineData(1f, 15)]
        [InlineData(1.01f, 16)]
        [InlineData(0.5f, 8)]
        public void Buy_RoundsTheMultipliedPriceUp(float multiplier, int cost)
        {
            TestGame.Start();
            SetMoney(50);

            Shop.Buy(Crate, multiplier, Vector3.zero, Quaternion.identity);

            Assert.Equal(50 - cost, Money);
        }

        [Fact]
        public void Buy_WithoutEnoughMoney_SpawnsNothing()
        {
            TestGame.Start();
            // With multiplier 1.25 the crate costs ceil(18.75) = 19, one more than the 18 held.
            SetMoney(18);
            int raised = 0;
            Shop.ItemBought += (item, spawned) => raised++;
            // Crates already in the room are counted first, so only new spawns would change the
            // later count.
            int crates = Object.FindObjectsByType<Dalmelix.Player.Holdable>(FindObjectsSortMode.None).Count(x => x.name.StartsWith("Crate"));

            Assert.False(Shop.Buy(Crate, 1.25f, Vector3.zero, Quaternion.identity));

            Assert.Equal(18, Money);
            Assert.Equal(0, raised);
            // A refused purchase must not even add a zero entry for the item.
            Assert.False(Shop.BoughtItems.ContainsKey("shop_crate"));
            Assert.Equal(crates, Object.FindObjectsByType<Dalmelix.Player.Holdable>(FindObjectsSortMode.None).Count(x => x.name.StartsWith("Crate")));
        }

        [Fact]
        public void Salary_UnlocksItem_EventOnlyTheFirstTime()
        {
            TestGame.Start();
            var unlocked = new List<string>();
            Shop.ItemUnlocked += unlocked.Add;
            var salary = new UnlockShopItemSalary();
            // The salary's item is a private field, set here by reflection to the lamp.
            typeof(UnlockShopItemSalary).GetField("_item", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(salary, Lamp);

            Assert.False(Shop.IsUnlocked(Lamp));
            salary.Apply(new Dictionary<string, object>());
            // The second Apply finds the lamp already unlocked, so the list below holds a single
            // id.
            salary.Apply(new Dictionary<string, object>());

            Assert.True(Shop.IsUnlocked(Lamp));
            Assert.Equal(new[] { "workshop_lamp" }, unlocked);
        }

        [Fact]
        public void WorkshopUpgrade_TheGiftsJobUnlocksItInTheShop_BoughtItAppears_AndAgainAfterLoad()
        {
            TestGame.Start();
            SetMoney(200);

            // Spawning, accepting and completing the gifts job unlocks the lamp before the shop is
            // opened.
            foreach (string line in new[] { "job_spawn job_gifts", "job_accept", "job_complete", "look GameRoom/Npcs/Shopkeeper", "interact" })
                Host.Program.RunLine(line);
            Assert.Equal("Shop", GameObject.Find("GameRoom/Npcs/ShopPanel/Header").GetComponent<TMPro.TMP_Text>().text);
            // Clicks an indexed row of the item list; the 150 charged afterwards is the lamp's
            // price.
            Host.Program.RunLine("click GameRoom/Npcs/ShopPanel/Items/Item(Clone)[2]");
            Assert.Equal(200 - 150, Money);
            AssertLampInPlace();

            SaveManager saves = Game.Instance.SaveManager;
            // Takes the first manual save slot; First throws if none exists.
            SaveSlotData slot = saves.SavesData.OfType<SaveSlotData>().First(x => x.SaveType == SaveType.ManualSave);
            saves.Save(slot);
            saves.Load(slot);
            // The do-while runs at least one frame so the load can begin, then keeps stepping
            // until loading has finished and the gameplay managers are initialized again.
            do
                TestGame.Frames(1);
            while (Game.Instance.SceneLoader.IsLoading || !GameplayManager.IsInitialized);
            TestGame.Frames(1);

            // The asserts come after SetupNewGame, so they check that the bought and unlocked
            // state still holds after it.
            saves.SetupNewGame();
            Assert.True(Shop.WasBought(Lamp));
            Assert.True(Shop.IsUnlocked(Lamp));
            AssertLampInPlace();
        }

        [Fact]
        public void Storage_StoresHeldItem_OpensCells_AndGivesItBackToTheHands()
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            var hands = player.GetModule<Dalmelix.Player.IHoldingModule>();
            var interaction = player.GetModule<PolymindGames.InteractionHandler>();
            var shelf = Object.FindAnyObjectByType<StorageBehaviour>();
            var actions = new List<StorageItemActionEvent.ActionType>();
            // Records every insert and remove the storage reports, in order.
            GameplayManager.GetManager<IEventBus>().Register<StorageItemActionEvent>(e => actions.Add(e.Action));
            GameObject crate = Crate.SpawnPrefab(Vector3.zero, Quaternion.identity);
            // The crate is put straight into the hands so the shelf interaction receives a held
            // item.
            hands.Grab(crate.GetComponent<Dalmelix.Player.Holdable>());

            interaction.SetHoverTarget(shelf);
            // With something held, interacting with the shelf stores it and empties the hands.
            Assert.True(interaction.Interact());
            Assert.False(hands.IsHolding);
            Assert.Same(crate, shelf.StoredItems[0].Item);

            // Hover is cleared and set again before the second interaction, which, with empty
            // hands, opens the storage panel instead of storing.
            interaction.SetHoverTarget(null);
            interaction.SetHoverTarget(shelf);
            interaction.Interact();
            var panel = Object.FindAnyObjectByType<StoragePanelUI>();
            var cells = panel.CellsContainer.GetComponentsInChildren<StorageCellUI>().ToList();
            Assert.True(panel.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
            // The shelf has two cells; only the first, which holds the crate, shows its icon.
            Assert.Equal(2, cells.Count);
            Assert.True(cells[0].IconImage.enabled);
            Assert.False(cells[1].IconImage.enabled);

            // Invoking the cell button takes its item back out of the shelf.
            cells[0].GetComponent<MELRALIX.UI.ExtendedButton>().onClick.Invoke();

            Assert.True(shelf.IsEmpty);
            Assert.Same(crate, hands.Holding.gameObject);
            Assert.Equal(new[] { StorageItemActionEvent.ActionType.Insert, StorageItemActionEvent.ActionType.Remove }, actions);
        }

        [Fact]
        public void Storage_WhenFull_RefusesTheHeldItem()
        {
            TestGame.Start();
            var hands = PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>();
            var shelf = Object.FindAnyObjectByType<StorageBehaviour>();
            // Two inserts fill both cells of the shelf.
            Assert.True(shelf.TryToInsertObject(Crate.SpawnPrefab(Vector3.zero, Quaternion.identity)));
            Assert.True(shelf.TryToInsertObject(Crate.SpawnPrefab(Vector3.zero, Quaternion.identity)));
            GameObject crate = Crate.SpawnPrefab(Vector3.zero, Quaternion.identity);
            hands.Grab(crate.GetComponent<Dalmelix.Player.Holdable>());

            var interaction = PolymindGames.Player.LocalPlayer.GetModule<PolymindGames.InteractionHandler>();
            interaction.SetHoverTarget(shelf);
            // Interacting while the shelf is full leaves the crate in the hands.
            interaction.Interact();

            Assert.True(shelf.IsFull);
            Assert.Same(crate, hands.Holding.gameObject);
            Assert.False(shelf.TryToInsertObject(crate));
            Assert.DoesNotContain(shelf.StoredItems, cell => cell.Item == crate);
        }

        /// <summary>
        /// Cell 1 is the empty second cell and 5 lies past both cells; neither may raise an event
        /// or move the stored crate.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(5)]
        public void Storage_TakingFromAnEmptyCell_DoesNothing(int cell)
        {
            TestGame.Start();
            var shelf = Object.FindAnyObjectByType<StorageBehaviour>();
            GameObject crate = Crate.SpawnPrefab(Vector3.zero, Quaternion.identity);
            shelf.TryToInsertObject(crate);
            int events = 0;
            // Registered after the insert, so only events from the retrieval are counted.
            GameplayManager.GetManager<IEventBus>().Register<StorageItemActionEvent>(e => events++);

            shelf.TryToRetrieveObject(cell);

            Assert.Equal(0, events);
            Assert.Same(crate, shelf.StoredItems[0].Item);
            Assert.False(PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>().IsHolding);
        }

        [Fact]
        public void ContainerTool_GathersCollectable_EmptiesIntoSlot_AndSpawnerRespawns()
        {
            TestGame.Start();
            var player = PolymindGames.Player.LocalPlayer;
            var bucket = Object.FindAnyObjectByType<ContainerTool>();
            var spawner = Object.FindAnyObjectByType<CollectablesSpawner>();
            var slot = Object.FindAnyObjectByType<ContainerToolSlot>();
            var pebble = Assert.IsType<Collectable>(spawner.Spawned);
            // The bucket must be held for Use to act on what the player looks at.
            player.GetModule<Dalmelix.Player.IHoldingModule>().Grab(bucket);

            LookAt(player, pebble.transform.position);
            bucket.Use(UsePhase.Start, UseAction.Primary);
            // One frame lets the collect take effect before the bucket's count is read.
            TestGame.Frames(1);

            Assert.Equal(1, bucket.Count);
            // Unity's overloaded == treats a destroyed object as null, which a plain null
            // assertion on the reference would not.
            Assert.True(pebble == null);
            Assert.Null(spawner.Spawned);

            LookAt(player, slot.transform.position);
            bucket.Use(UsePhase.Start, UseAction.Primary);

            Assert.Equal(0, bucket.Count);
            Assert.Equal(1, slot.InsertedAmount);
            Assert.True(slot.transform.Find("Filled").gameObject.activeSelf);

            // Seconds(2f) runs ceil(120) + 1 = 121 frames; at thirty times scale the respawn wait
            // passes within them, and the scale is reset before asserting so later code runs at
            // normal speed.
            Time.timeScale = 30f;
            TestGame.Seconds(2f);
            Time.timeScale = 1f;
            Assert.IsType<Collectable>(spawner.Spawned);
        }

        /// <summary>
        /// Moves the player so the view ends up one unit behind the target along world -Z, which
        /// holds while the player's transform is unrotated and unscaled.
        /// </summary>
        private static void LookAt(PolymindGames.Player player, Vector3 target)
        {
            player.transform.position = target - player.ViewTransform.localPosition - Vector3.forward;
            // Two frames pass so the move takes effect before the held tool is used.
            TestGame.Frames(2);
        }

        private static void AssertLampInPlace()
        {
            // The lamp counts as placed when the old lamp is hidden and exactly one WorkbenchLamp
            // renderer sits at the spot's position.
            Transform spot = GameObject.Find("LampSpot").transform;
            Assert.False(spot.Find("OldLamp").gameObject.activeSelf);
            Assert.Single(Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None), x => x.name.StartsWith("WorkbenchLamp") && x.transform.position == spot.position);
        }
    }
}
