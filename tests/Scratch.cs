using System;
using System.IO;
using UnityEngine;
using Xunit;
namespace Tests
{
    public class Scratch
    {
        [Fact]
        public void Run()
        {
            TestGame.Start();
            foreach (string line in File.ReadAllLines("/tmp/lines.txt"))
            {
                if (line.StartsWith("#")) { Console.WriteLine(">> " + line + " = " + Probe(line.Substring(1).Trim())); continue; }
                Console.WriteLine(">> " + line);
                Host.Program.RunLine(line);
            }
        }

        private static string Probe(string what)
        {
            var p = PolymindGames.Player.LocalPlayer;
            switch (what)
            {
                case "holding": return p.GetModule<Dalmelix.Player.HoldingModule>().Holding?.ToString() ?? "nothing";
                case "grabbing": return p.GetModule<GrabbingHandler>().HoldingGrabbable?.ToString() ?? "nothing";
                case "hover": return p.GetModule<PolymindGames.InteractionHandler>().Hoverable?.ToString() ?? "nothing";
                case "money": return Dalmelix.Managers.GameplayManager.GetManager<Dalmelix.Managers.ICurrencyManager>().Money.ToString();
                case "timescale": return Time.timeScale.ToString();
            }
            if (what.StartsWith("find ")) { var go = GameObject.Find(what.Substring(5)); return go ? go.transform.position + " parent=" + go.transform.parent?.name : "none"; }
            if (what.StartsWith("jack ")) { var j = GameObject.Find(what.Substring(5))?.GetComponent<Dalmelix.Interactables.CarJackTool>(); return j ? $"opened={j.IsOpened}" : "none"; }
            if (what.StartsWith("panel ")) { var go = GameObject.Find(what.Substring(6)); var panel = go ? go.GetComponent<PolymindGames.UISystem.PanelUI>() : null; return panel ? panel.IsVisible.ToString() : "none"; }
            return "?";
        }
    }
}
