using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Procedural;
using IngameDebugConsole;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BodyTests
    {
        private static CarBodyModule SpawnCar()
        {
            var car = Object.Instantiate(Content.Load<GameObject>("Body/Car")).GetComponent<Car>();
            TestGame.Frames(2);
            return (CarBodyModule)car.GetModule<ICarBodyModule>();
        }

        private static T Tool<T>(string key) where T : Component => Object.Instantiate(Content.Load<GameObject>("Body/Tools/" + key)).GetComponent<T>();

        private static PaintColorData Color(string id) => Content.Load<PaintColorData>("Colors/" + id);

        private static IEnumerable<RaycastHit> Sweep(CarBodyModule body)
        {
            Vector3 hood = body.transform.Find("Hood").position;
            for (float y = -0.45f; y <= 0.45f; y += 0.1f)
                for (float x = -0.45f; x <= 0.45f; x += 0.1f)
                    if (Physics.Raycast(new Ray(hood + new Vector3(x, y, -1f), Vector3.forward), out RaycastHit hit, 2f))
                        yield return hit;
        }

        private static DecalsPaintingTool Make(string tool)
        {
            if (!tool.EndsWith("Disc"))
                return Tool<DecalsPaintingTool>(tool);
            var grinder = Tool<GrinderTool>("Grinder");
            grinder.EquipDisc(Tool<GrinderDisc>(tool));
            return grinder;
        }

        private static void Work(DecalsPaintingTool tool, CarBodyModule body)
        {
            foreach (RaycastHit hit in Sweep(body))
                tool.HandleHit(hit);
            TestGame.Seconds(0.3f);
        }

        private static ToolDurability Wear(object tool) =>
            (ToolDurability)tool.GetType().GetField(tool is GrinderDisc ? "_durability" : "m_Durability", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tool);

        private static void Damage(CarBodyModule body)
        {
            var points = new DecalConfig(new List<int> { 0, 1 });
            body.SpawnRust(points);
            body.SpawnDirt(points);
            body.SpawnDents(points);
            TestGame.Seconds(0.3f);
        }

        [Fact]
        public void Damage_JobSetupPaintsTheCarAndSpawnsRustDirtAndDents()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();

            body.Paint(Color("Blue").Color);
            Damage(body);

            Assert.True(body.CalculatePixels(PaintableProperty.RustRemoved) > 0);
            Assert.True(body.CalculatePixels(PaintableProperty.DirtCleaned) > 0);
            Assert.True(body.CalculatePixels(PaintableProperty.DentsFilled) > 0);
            Assert.Equal(body.GetTotalPixels(), body.GetPaintPixels(Color("Blue")));
        }

        [Fact]
        public void Paint_SprayingTheHoodRedChangesTheColourCountsAndCoverage()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            body.Paint(Color("Blue").Color);
            var spray = Tool<PaintSprayTool>("RedSpray");
            TestGame.Seconds(0.3f);

            foreach (RaycastHit hit in Sweep(body))
                spray.HandleHit(hit);
            TestGame.Seconds(0.3f);

            Assert.Equal(0, body.GetPaintPixels(Color("Blue")));
            Assert.Equal(body.GetTotalPixels(), body.GetPaintPixels(Color("Red")));
            Assert.Equal(body.GetTotalPixels(), body.CalculatePixels(PaintableProperty.FreshPaintCoverage));
            Assert.Equal(1f, body.CalculateTotalPaintProgress(Color("Red")));
            Assert.True(body.HasChanged(PaintableProperty.PaintCoverage));
        }

        [Fact]
        public void Measure_BodyInfoPrintsTheFiguresOfACar()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            Damage(body);
            var logs = new List<string>();
            Application.LogCallback capture = (text, stack, type) => logs.Add(text);
            Application.logMessageReceived += capture;

            DebugLogConsole.ExecuteCommand("body_info bodytestcar");
            DebugLogConsole.ExecuteCommand("colors_info bodytestcar");

            Application.logMessageReceived -= capture;
            Assert.Contains($"For: Total pixels is: {body.GetTotalPixels()} and progress: 0", logs);
            Assert.Contains($"For: RustRemoved pixels is: {body.CalculatePixels(PaintableProperty.RustRemoved)} and progress: 0", logs);
            Assert.Contains(logs, l => l.StartsWith("For color: Red painted pixels: 1024"));
        }
    
        [Theory]
        [InlineData(PaintableProperty.DirtCleaned, 0f, 1f)]
        [InlineData(PaintableProperty.DirtCleaned, 20f, 0f)]
        [InlineData(PaintableProperty.DirtCleaned, 5f, 0.5556f)]
        [InlineData(PaintableProperty.PaintCoverage, 0.5f, 1f)]
        public void Evaluator_RemainingPixelsMapThroughTheBandToProgress(PaintableProperty property, float remaining, float expected)
        {
            TestGame.Start();
            var evaluator = Content.Load<CarBodyProgressEvaluator>("Body/ProgressEvaluator");

            Assert.Equal(expected, evaluator.Evaluate(property, remaining, 100f), 3);
        }
        [Theory]
        [InlineData("Hose", PaintableProperty.DirtCleaned, null)]
        [InlineData("RustDisc", PaintableProperty.RustRemoved, null)]
        [InlineData("Filler", PaintableProperty.DentsFilled, null)]
        [InlineData("PolishDisc", PaintableProperty.FillPolish, "Filler")]
        public void Work_EachToolTakesItsPropertysCounterDown(string tool, PaintableProperty property, string before)
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            Damage(body);
            if (before != null)
                Work(Make(before), body);
            long left = body.CalculatePixels(property);

            Work(Make(tool), body);

            Assert.True(left > 0);
            Assert.Equal(0, body.CalculatePixels(property));
            Assert.True(body.HasChanged(property));
        }

        [Fact]
        public void WD40_HeldOnARustedClipTakesItsRustOffAfterASecondOnTarget()
        {
            TestGame.Start();
            var car = Object.Instantiate(Content.Load<GameObject>("Hands/Car"), new Vector3(0f, 1.2f, 2f), Quaternion.identity);
            var wd40 = Tool<WD40Tool>("WD40");
            TestGame.Seconds(0.5f);
            var clip = car.transform.Find("CoverSlot/Cover/View/Clip").GetComponent<Clip>();
            clip.IsRusted = true;
            var player = PolymindGames.Player.LocalPlayer;
            player.ViewTransform.rotation = Quaternion.LookRotation(clip.transform.position - player.ViewTransform.position);
            var interaction = player.GetModule<PolymindGames.InteractionHandler>();
            interaction.SetHoverTarget(wd40);
            interaction.Interact();
            interaction.SetHoverTarget(null);
            TestGame.Frames(2);
            var module = player.GetComponent<Dalmelix.Player.InteractionsInputModule>();
            var press = ((UnityEngine.InputSystem.InputActionReference)module.GetType()
                .GetField("_inputPrimary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(module)).action;

            press.Fire(UnityEngine.InputSystem.InputActionPhase.Performed);
            TestGame.Seconds(0.5f);
            Assert.True(clip.IsRusted);
            TestGame.Seconds(0.7f);
            press.Fire(UnityEngine.InputSystem.InputActionPhase.Canceled);
            TestGame.Frames(1);

            Assert.False(clip.IsRusted);
            Assert.Equal(2f, wd40.Durability);
        }

        [Fact]
        public void HasChanged_OnlyOnceAToolWasUsed()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            Damage(body);
            var disc = Tool<GrinderDisc>("RustDisc");
            foreach (RaycastHit hit in Sweep(body))
                foreach (var decal in disc.Decals)
                    decal.HandleHitPoint(false, 0, 1f, 0, hit.point, Quaternion.LookRotation(-hit.normal));
            TestGame.Seconds(0.3f);
            Assert.Equal(0, body.CalculatePixels(PaintableProperty.RustRemoved));
            Assert.False(body.HasChanged(PaintableProperty.RustRemoved));

            Make("Hose").HandleHit(System.Linq.Enumerable.First(Sweep(body)));

            Assert.True(body.HasChanged(PaintableProperty.RustRemoved));
        }

        [Fact]
        public void WornOutDisc_DropsOffAndPaintsNothingUntilReplaced()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            Damage(body);
            var grinder = (GrinderTool)Make("RustDisc");
            Wear(grinder.Disc).Setup(5f, 1f, 0.001f);
            grinder.HandleHit(System.Linq.Enumerable.First(Sweep(body)));
            TestGame.Seconds(0.3f);
            long rust = body.CalculatePixels(PaintableProperty.RustRemoved);

            Work(grinder, body);
            Assert.False(grinder.HasDisc);
            Assert.Equal(rust, body.CalculatePixels(PaintableProperty.RustRemoved));
            grinder.EquipDisc(Tool<GrinderDisc>("RustDisc"));
            Work(grinder, body);

            Assert.Equal(0, body.CalculatePixels(PaintableProperty.RustRemoved));
        }

        [Fact]
        public void EmptySpray_PaintsNothing()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            body.Paint(Color("Blue").Color);
            var spray = Tool<PaintSprayTool>("RedSpray");
            Wear(spray).Setup(100f, 10f, 0f);

            Work(spray, body);

            Assert.Equal(0, body.GetPaintPixels(Color("Red")));
            Assert.Equal(body.GetTotalPixels(), body.GetPaintPixels(Color("Blue")));
        }

        [Fact]
        public void RegisterUpdate_CallbacksAreBatchedAtMostEveryQuarterSecond()
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            Damage(body);
            var hits = System.Linq.Enumerable.ToList(Sweep(body));
            var hose = Make("Hose");
            int calls = 0;
            body.RegisterUpdate(PaintableProperty.DirtCleaned, () => calls++);

            hits.GetRange(0, hits.Count / 2).ForEach(hose.HandleHit);
            body.CalculatePixels(PaintableProperty.DirtCleaned);
            for (int i = 0; i < 16 && calls == 0; i++)
                TestGame.Frames(1);
            Assert.Equal(1, calls);
            TestGame.Frames(7);
            hits.GetRange(hits.Count / 2, hits.Count - hits.Count / 2).ForEach(hose.HandleHit);
            body.CalculatePixels(PaintableProperty.DirtCleaned);
            TestGame.Frames(2);
            Assert.Equal(1, calls);
            TestGame.Seconds(0.15f);

            Assert.Equal(2, calls);
        }

        [Theory]
        [InlineData("Hose", PaintableProperty.DirtCleaned)]
        [InlineData("RustDisc", PaintableProperty.RustRemoved)]
        [InlineData("Filler", PaintableProperty.DentsFilled)]
        public void Trackers_ReportTheBodyCountersOfTheirTask(string tool, PaintableProperty property)
        {
            TestGame.Start();
            CarBodyModule body = SpawnCar();
            Damage(body);
            ITaskTracker tracker = tool switch
            {
                "Hose" => new ClearCarTaskTracker(new Dalmelix.Jobs.ClearCarTask(), body.Car),
                "RustDisc" => new RemoveRustTaskTracker(new Dalmelix.Jobs.RemoveRustTask(), body.Car),
                _ => new FillDentsTaskTracker(new Dalmelix.Jobs.FillDentsTask(), body.Car),
            };
            var hits = System.Linq.Enumerable.ToList(Sweep(body));
            var worker = Make(tool);
            void Use(int from, int to)
            {
                for (int i = from; i < to; i++)
                    worker.HandleHit(hits[i]);
                body.CalculatePixels(property);
                TestGame.Seconds(0.3f);
            }

            Use(0, hits.Count * 13 / 20);
            Assert.Equal(TaskState.MessCompleted, tracker.CurrentState);
            Use(hits.Count * 13 / 20, hits.Count);

            Assert.Equal(TaskState.Completed, tracker.CurrentState);
        }
}
}
