using Dalmelix.Fluids;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class UsingTests
    {
        private static void Play(params string[] lines)
        {
            foreach (string line in lines)
                Host.Program.RunLine(line);
        }

        [Fact]
        public void Jack_HoldingPrimaryOnTheLookedAtJackRaisesTheCar_SecondaryLowersIt()
        {
            TestGame.Start();
            var car = Object.Instantiate(Content.Load<GameObject>("Hands/Car"), new Vector3(0f, 1.2f, 2f), Quaternion.identity).GetComponent<Car>();
            var jack = Object.Instantiate(Content.Load<GameObject>("Hands/CarJack")).GetComponent<CarJackTool>();
            Play("look CarJack(Clone)", "interact", "look HandsCar(Clone)/JackSlot", "interact");
            Assert.True(jack.IsInSlot);

            Play("look HandsCar(Clone)/JackSlot/CarJack(Clone)", "press Player/Input/Primary 0.5");
            Assert.InRange(jack.NormalizedProgress, 0.4f, 0.6f);
            Play("press Player/Input/Secondary 1");
            Assert.True(jack.IsClosed);

            Play("press Player/Input/Primary 1");
            Assert.True(jack.IsOpened);
            Assert.True(car.GetModule<ICarJackModule>().IsWheelInAir(WheelIdentifier.FL));
        }

        // The player stands a metre in front of the object, at the height of its view.
        private static void StandBefore(Component target)
        {
            var player = PolymindGames.Player.LocalPlayer;
            player.transform.position = target.transform.position - player.ViewTransform.localPosition - Vector3.forward;
            TestGame.Frames(2);
        }

        [Fact]
        public void Pour_OilFromTheHeldCanisterFillsTheOilJobsCar()
        {
            TestGame.Start();
            Play("job_spawn job_oil");
            var oil = GameplayManager.GetManager<IJobsManager>().GetGaragedJob().Car.GetComponentInChildren<CarFluidContainer>();
            var canister = Object.Instantiate(Content.Load<GameObject>("Fluids/Canister")).GetComponent<FluidContainerTool>();
            canister.Container.Add(Content.Load<FluidData>("Fluids/EngineOil").GetFluid(1000));
            oil.ChangeCapState(true);
            float before = oil.Container.Amount;

            Play("look Canister(Clone)", "interact");
            StandBefore(oil);
            Play("look Hatchback(Clone)/Oil", "press Player/Input/Primary 1");

            Assert.True(oil.Container.Amount > before);
            Assert.Equal(before + 1000, oil.Container.Amount + canister.Container.Amount, 1);
        }

        [Fact]
        public void Drink_AfterDrinkingTheBottleCanBePutDownAgain()
        {
            TestGame.Start();
            var bottle = Object.Instantiate(Content.Load<GameObject>("Fluids/Bottle")).GetComponent<FluidContainerTool>();
            var hands = PolymindGames.Player.LocalPlayer.GetModule<IHoldingModule>();
            Play("look Bottle(Clone)", "interact", "look");
            Assert.Same(bottle, hands.Holding);

            Play("press Player/Input/Primary 0.5", "press Player/Input/Drop");

            Assert.True(bottle.Container.Amount < 500f);
            Assert.False(hands.IsHolding);
        }
    }
}
