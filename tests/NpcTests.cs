/*
 * Runs the game and checks three kinds of NPC interaction through xunit tests: the shopkeeper's
 * shop, the customer who brings a job in a car, and the trader. Each test starts the game, lets
 * frames or seconds pass, finds the NPC and interacts with it. It then checks raised events,
 * visible UI panels, the player's money and spawned crates.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using Dalmelix.UI;
using Dalmelix.UI.Shop;
using PolymindGames;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NpcTests
    {
        /// <summary>
        /// Picks the one NpcPlayer whose NpcData is the asset loaded from Quests/Npc; Single throws
        /// if the scene has none or more than one such NPC.
        /// </summary>
        private static NpcPlayer Npc(string data) =>
            Object.FindObjectsByType<NpcPlayer>(FindObjectsSortMode.None).Single(n => n.NpcData == Content.Load<NPCData>("Quests/Npc/" + data));

        // The player looks at the NPC and presses the interaction key.
        private static bool Interact(NpcPlayer npc)
        {
            var handler = Player.LocalPlayer.GetModule<InteractionHandler>();
            handler.SetHoverTarget(npc.GetComponent<NpcInteractionBehaviour>());
            bool interacted = handler.Interact();
            // Clearing the hover target keeps the NPC from staying targeted for later interactions
            // in the same test.
            handler.SetHoverTarget(null);
            TestGame.Seconds(1f);
            return interacted;
        }

        [Fact]
        public void Shop_TheShopkeeperOpensTheShopOfItsConfig_AndOffersNothingWithoutOne()
        {
            TestGame.Start();
            TestGame.Frames(2);
            var shopkeeper = Npc("npc_shopkeeper");
            var shop = shopkeeper.GetComponent<NpcShopBehaviour>();
            var opened = new List<ShopConfig>();
            shop.OnShopOpened.AddListener(opened.Add);

            Assert.True(Interact(shopkeeper));
            Assert.Equal(new[] { Content.Load<ShopConfig>("Shop/ShopConfig") }, opened);

            // With the config removed, the interaction reports false and OnShopOpened is not
            // raised again, so the list keeps only its first entry.
            shop.SetConfig(null);
            Assert.False(Interact(shopkeeper));
            Assert.Single(opened);
        }

        [Fact]
        public void Job_TheCustomerArrivesInTheCar_OffersTheJob_AndOnceAcceptedTakesItBack()
        {
            // The room's first job comes by itself after the spawn delay.
            TestGame.Start();
            // 30.5 s of game time covers the spawn delay, so GetGaragedJob returns that first job.
            TestGame.Seconds(30.5f);
            var job = GameplayManager.GetManager<IJobsManager>().GetGaragedJob();
            var customer = Object.FindObjectsByType<NpcPlayer>(FindObjectsSortMode.None).Single(n => n.NpcData == job.Job.Customer);
            var info = Object.FindAnyObjectByType<JobInfoUI>();
            // The customer is parented to the job's car, which is how the test sees that it
            // arrived in it.
            Assert.Same(job.Car.transform, customer.transform.parent);

            Assert.True(Interact(customer));
            Assert.True(info.GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);

            info.transform.Find("Accept").GetComponent<MELRALIX.UI.ExtendedButton>().onClick.Invoke();
            TestGame.Seconds(1f);
            Assert.True(job.IsAccepted);

            Assert.True(Interact(customer));
            Assert.True(Object.FindAnyObjectByType<JobReturnUI>().GetComponent<PolymindGames.UISystem.PanelUI>().IsVisible);
        }

        [Fact]
        public void Trading_IsRefusedWhenThePlayerCannotPay_ElseTakesThePriceAndGivesTheItem()
        {
            TestGame.Start();
            TestGame.Frames(2);
            var trader = Npc("npc_trader");
            var currency = GameplayManager.GetManager<ICurrencyManager>();
            // Counts crates placed exactly at the trader's local point (0, 0.15, 1); Unity's
            // Vector3 == allows only a tiny tolerance, so a crate anywhere else is not counted.
            int Given() => Object.FindObjectsByType<Dalmelix.Player.Holdable>(FindObjectsSortMode.None).Count(x => x.name.StartsWith("Crate") && x.transform.position == trader.transform.TransformPoint(new Vector3(0, 0.15f, 1)));
            currency.SetMoney(9);

            Assert.False(Interact(trader));
            Assert.Equal(9, currency.Money);
            Assert.Equal(0, Given());

            // With 9 the trade is refused and nothing changes; from 12 the money drops to 2, so
            // the price taken is 10 and one crate is handed over.
            currency.SetMoney(12);
            Assert.True(Interact(trader));
            Assert.Equal(2, currency.Money);
            Assert.Equal(1, Given());
        }
    }
}
