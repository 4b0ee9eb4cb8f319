/*
 * Drives the body-work room through its paint, damage and tool systems and checks the per-property
 * pixel counters the car body keeps. Most tests start a fresh game with SpawnCar and add rust,
 * dirt and dents with Damage. A tool is then used either directly, through HandleHit on the rays
 * Sweep casts at the hood, or through console lines that Play feeds to the host as a player's
 * inputs. Make turns a key into a ready tool, fitting a grinder disc where needed, and Wear
 * reaches a tool's private durability so a test can drain it. Most steps end with a short wait of
 * game time before counts are read.
 */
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
        // The room's objects, e.g. Room<GrinderTool>("Body/Grinder").
        private static T Room<T>(string path) where T : Component => GameObject.Find("GameRoom/" + path).GetComponent<T>();

        /// <summary>
        /// Runs each line through the host's console in order, one full line per call, so a
        /// sequence reads like a player's inputs: teleport, look, interact, press.
        /// </summary>
        private static void Play(params string[] lines)
        {
            foreach (string line in lines)
                Host.Program.RunLine(line);
        }

        // A fresh room's car body, painted by its setup.
        private static CarBodyModule SpawnCar()
        {
            TestGame.Start();
            // Two frames let the room's setup run before the body is fetched.
            TestGame.Frames(2);
            return Room<CarBodyModule>("Hands/HandsCar/Body");
        }

        /// <summary>
        /// Tools sit under GameRoom/Body, so "Grinder" resolves to GameRoom/Body/Grinder.
        /// </summary>
        private static T Tool<T>(string key) where T : Component => Room<T>("Body/" + key);

        private static PaintColorData Color(string id) => Content.Load<PaintColorData>("Colors/" + id);

        /// <summary>
        /// Casts a grid of rays at the hood. Each ray starts one unit behind it on the z axis,
        /// offset by up to 0.45 in x and y in steps of 0.1, and travels 2 units forward. Only rays
        /// that hit a collider are yielded, and lazily, so each enumeration casts afresh.
        /// </summary>
        private static IEnumerable<RaycastHit> Sweep(CarBodyModule body)
        {
            Vector3 hood = body.transform.Find("Hood").position;
            for (float y = -0.45f; y <= 0.45f; y += 0.1f)
                for (float x = -0.45f; x <= 0.45f; x += 0.1f)
                    if (Physics.Raycast(new Ray(hood + new Vector3(x, y, -1f), Vector3.forward), out RaycastHit hit, 2f))
                        yield return hit;
        }

        /// <summary>
        /// Keys that don't end in "Disc" are tools of their own. A disc key is fitted onto its
        /// power tool, and that tool is returned: "PolishDisc" goes on the Polisher, and every
        /// other disc, e.g. "RustDisc", goes on the Grinder.
        /// </summary>
        private static DecalsPaintingTool Make(string tool)
        {
            if (!tool.EndsWith("Disc"))
                return Tool<DecalsPaintingTool>(tool);
            var grinder = Tool<GrinderTool>(tool == "PolishDisc" ? "Polisher" : "Grinder");
            grinder.EquipDisc(Tool<GrinderDisc>(tool));
            return grinder;
        }

        private static void Work(DecalsPaintingTool tool, CarBodyModule body)
        {
            // Applies every sweep hit in one pass, then waits 0.3 s of game time before the caller
            // reads counts.
            foreach (RaycastHit hit in Sweep(body))
                tool.HandleHit(hit);
            TestGame.Seconds(0.3f);
        }

        /// <summary>
        /// Reads the private durability object by reflection: a GrinderDisc keeps it in
        /// "_durability" and every other tool in "m_Durability". A wrong name makes GetField return
        /// null and the call throw.
        /// </summary>
        private static ToolDurability Wear(object tool) =>
            (ToolDurability)tool.GetType().GetField(tool is GrinderDisc ? "_durability" : "m_Durability", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tool);

        private static void Damage(CarBodyModule body)
        {
            // The same list of two indices, 0 and 1, drives all three spawns.
            var points = new DecalConfig(new List<int> { 0, 1 });
            body.SpawnRust(points);
            body.SpawnDirt(points);
            body.SpawnDents(points);
            TestGame.Seconds(0.3f);
        }

        [Fact]
        public void Damage_JobSetupPaintsTheCarAndSpawnsRustDirtAndDents()
        {
            CarBodyModule body = SpawnCar();

            // Painting blue first gives a known base, so the last assert can expect every pixel to
            // count as blue.
            body.Paint(Color("Blue").Color);
            Damage(body);

            // Each damage counter above zero shows that its kind of damage was spawned.
            Assert.True(body.CalculatePixels(PaintableProperty.RustRemoved) > 0);
            Assert.True(body.CalculatePixels(PaintableProperty.DirtCleaned) > 0);
            Assert.True(body.CalculatePixels(PaintableProperty.DentsFilled) > 0);
            Assert.Equal(body.GetTotalPixels(), body.GetPaintPixels(Color("Blue")));
        }

        [Fact]
        public void Paint_SprayingTheHoodRedChangesTheColourCountsAndCoverage()
        {
            CarBodyModule body = SpawnCar();

            // Stands before the hood, picks up the red spray, aims at the hood and holds the
            // primary input for one second.
            Play("tp 10,0,2.8", "look GameRoom/Body/RedSpray", "interact", "look GameRoom/Hands/HandsCar/Body/Hood", "press Player/Input/Primary 1");

            long red = body.GetPaintPixels(Color("Red"));
            Assert.True(red > 0);
            // Red and blue together must account for every pixel, so spraying only recolours and
            // leaves no pixel uncounted.
            Assert.Equal(body.GetTotalPixels(), red + body.GetPaintPixels(Color("Blue")));
            // Fresh paint coverage is expected to count exactly the newly red pixels.
            Assert.Equal(red, body.CalculatePixels(PaintableProperty.FreshPaintCoverage));
            Assert.True(body.HasChanged(PaintableProperty.PaintCoverage));
        }

        [Fact]
        public void Measure_BodyInfoPrintsTheFiguresOfACar()
        {
            CarBodyModule body = SpawnCar();
            Damage(body);
            var logs = new List<string>();
            // Collects every log text so the console commands' printed output can be searched.
            Application.LogCallback capture = (text, stack, type) => logs.Add(text);
            Application.logMessageReceived += capture;

            DebugLogConsole.ExecuteCommand("body_info carid");
            DebugLogConsole.ExecuteCommand("colors_info carid");

            // Removed before the asserts, so a failing assert leaves no handler attached for later
            // tests.
            Application.logMessageReceived -= capture;
            Assert.Contains($"For: Total pixels is: {body.GetTotalPixels()} and progress: 0", logs);
            Assert.Contains($"For: RustRemoved pixels is: {body.CalculatePixels(PaintableProperty.RustRemoved)} and progress: 0", logs);
            // A blue entry with 1024 painted pixels is expected from the room car's setup paint.
            Assert.Contains(logs, l => l.StartsWith("For color: Blue painted pixels: 1024"));
        }
    
        /// <summary>
        /// Each row gives the pixels remaining out of 100 and the progress expected to three
        /// decimals. For DirtCleaned, 0 left gives 1, 20 left gives 0 and 5 left gives 0.5556. For
        /// PaintCoverage, 0.5 left already gives 1.
        /// </summary>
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
            CarBodyModule body = SpawnCar();
            Damage(body);
            // The polish row first runs the filler over the body; the other rows start straight
            // from the damage.
            if (before != null)
                Work(Make(before), body);
            // Read before working, so the asserts can show the count was above zero and then
            // reached zero.
            long left = body.CalculatePixels(property);

            Work(Make(tool), body);

            Assert.True(left > 0);
            Assert.Equal(0, body.CalculatePixels(property));
            Assert.True(body.HasChanged(property));
        }

        [Fact]
        public void WD40_HeldOnTheRustedWheelNutTakesItsRustOff()
        {
            TestGame.Start();
            var nut = Room<Nut>("Hands/HandsCar/WheelSlot/Wheel/View/Nut");
            var wd40 = Tool<WD40Tool>("WD40");
            // The room's wheel nut starts rusted. Holding the WD40 on it for 1.5 s must clear the
            // rust and leave the can's durability at 2.
            Assert.True(nut.IsRusted);

            Play("tp 10,0,2.8", "look GameRoom/Body/WD40", "interact", "look GameRoom/Hands/HandsCar/WheelSlot/Wheel/View/Nut", "press Player/Input/Primary 1.5");

            Assert.False(nut.IsRusted);
            Assert.Equal(2f, wd40.Durability);
        }

        [Theory]
        [InlineData("Hose")]
        [InlineData("RedSpray")]
        [InlineData("Filler")]
        [InlineData("Grinder")]
        [InlineData("Polisher")]
        [InlineData("WD40")]
        public void Tool_IsPickedUpPutIntoTheToolSlotTakenBackAndDropped(string name)
        {
            TestGame.Start();
            var tool = Tool<Dalmelix.Player.Holdable>(name);
            var holding = PolymindGames.Player.LocalPlayer.GetModule<Dalmelix.Player.IHoldingModule>();

            // The player stands at the tool board, within the wall hose's length of its mount.
            Play("tp 13,0,2", "look GameRoom/Body/" + name, "interact", "look GameRoom/Hands/ToolBoard/WrenchSlot", "interact");
            // After the first interact the tool hangs in the slot, and the next interact on it
            // takes it back into the hands.
            Assert.Same(tool, Room<HoldableSlot>("Hands/ToolBoard/WrenchSlot").Holdable);
            Play("look GameRoom/Hands/ToolBoard/WrenchSlot/" + name, "interact");
            Assert.Same(tool, holding.Holding);
            Play("press Player/Input/Drop");

            Assert.False(holding.IsHolding);
        }

        [Fact]
        public void HasChanged_OnlyOnceAToolWasUsed()
        {
            CarBodyModule body = SpawnCar();
            Damage(body);
            var disc = Tool<GrinderDisc>("RustDisc");
            // Runs the rust disc's decals at each hit point without any tool. As asserted, this
            // clears the rust counter but does not mark the property as changed.
            foreach (RaycastHit hit in Sweep(body))
                foreach (var decal in disc.Decals)
                    decal.HandleHitPoint(false, 0, 1f, 0, hit.point, Quaternion.LookRotation(-hit.normal));
            TestGame.Seconds(0.3f);
            Assert.Equal(0, body.CalculatePixels(PaintableProperty.RustRemoved));
            Assert.False(body.HasChanged(PaintableProperty.RustRemoved));

            // A single hose hit on the first sweep point is enough to flag RustRemoved as changed.
            Make("Hose").HandleHit(System.Linq.Enumerable.First(Sweep(body)));

            Assert.True(body.HasChanged(PaintableProperty.RustRemoved));
        }

        [Fact]
        public void WornOutDisc_DropsOffAndPaintsNothingUntilReplaced()
        {
            CarBodyModule body = SpawnCar();
            Damage(body);
            var grinder = (GrinderTool)Make("RustDisc");
            // Drains the fitted disc through its private durability. One hit and a wait then
            // record how much rust is left while the disc still works.
            Wear(grinder.Disc).Setup(5f, 1f, 0.001f);
            grinder.HandleHit(System.Linq.Enumerable.First(Sweep(body)));
            TestGame.Seconds(0.3f);
            long rust = body.CalculatePixels(PaintableProperty.RustRemoved);

            // Working the body wears the disc out: it falls off, and the rust count stays where it
            // was.
            Work(grinder, body);
            Assert.False(grinder.HasDisc);
            Assert.Equal(rust, body.CalculatePixels(PaintableProperty.RustRemoved));
            var spare = Tool<GrinderDisc>("SpareDisc/RustDisc");
            // The spare disc sits under SpareDisc. Interacting with the grinder and then with the
            // disc fits it, and the next pass clears all rust.
            Play("look GameRoom/Body/Grinder", "interact", "look GameRoom/Body/SpareDisc/RustDisc", "interact");
            Assert.Same(spare, grinder.Disc);
            Work(grinder, body);

            Assert.Equal(0, body.CalculatePixels(PaintableProperty.RustRemoved));
        }

        [Fact]
        public void EmptySpray_PaintsNothing()
        {
            CarBodyModule body = SpawnCar();
            body.Paint(Color("Blue").Color);
            var spray = Tool<PaintSprayTool>("RedSpray");
            // Sets up the spray's durability as spent; working the body must then leave it all
            // blue.
            Wear(spray).Setup(100f, 10f, 0f);

            Work(spray, body);

            Assert.Equal(0, body.GetPaintPixels(Color("Red")));
            Assert.Equal(body.GetTotalPixels(), body.GetPaintPixels(Color("Blue")));
        }

        [Fact]
        public void EmptySpray_IsRefilledAtItsPaintStockAndPaintsAgain()
        {
            CarBodyModule body = SpawnCar();
            var spray = Tool<PaintSprayTool>("RedSpray");
            var stock = Tool<RefillToolContainer>("RedPaintStock");
            // Stock level before the refill, so the transfer can be checked: the spray is refilled
            // to 100, and exactly 100 leaves the stock.
            float amount = stock.Amount;
            Wear(spray).Setup(100f, 10f, 0f);

            Play("tp 10,0,2.8", "look GameRoom/Body/RedSpray", "interact", "look GameRoom/Body/RedPaintStock", "interact");
            Assert.Equal(100f, spray.Durability);
            Assert.Equal(amount - 100f, stock.Amount);
            Play("look GameRoom/Hands/HandsCar/Body/Hood", "press Player/Input/Primary 1");

            Assert.True(body.GetPaintPixels(Color("Red")) > 0);
        }

        [Fact]
        public void RegisterUpdate_CallbacksAreBatchedAtMostEveryQuarterSecond()
        {
            CarBodyModule body = SpawnCar();
            Damage(body);
            var hits = System.Linq.Enumerable.ToList(Sweep(body));
            var hose = Make("Hose");
            int calls = 0;
            // Counts the callbacks the body raises for DirtCleaned.
            body.RegisterUpdate(PaintableProperty.DirtCleaned, () => calls++);

            // First half of the hits. CalculatePixels then requests a count, and up to 16 frames
            // pass until the first callback arrives.
            hits.GetRange(0, hits.Count / 2).ForEach(hose.HandleHit);
            body.CalculatePixels(PaintableProperty.DirtCleaned);
            for (int i = 0; i < 16 && calls == 0; i++)
                TestGame.Frames(1);
            Assert.Equal(1, calls);
            // Seven more frames pass, then the second half of the hits and another count request
            // follow. Two frames later no second callback has come, since it falls inside the
            // batching interval; after another 0.15 s it has.
            TestGame.Frames(7);
            hits.GetRange(hits.Count / 2, hits.Count - hits.Count / 2).ForEach(hose.HandleHit);
            body.CalculatePixels(PaintableProperty.DirtCleaned);
            TestGame.Frames(2);
            Assert.Equal(1, calls);
            TestGame.Seconds(0.15f);

            Assert.Equal(2, calls);
        }
    }
}
