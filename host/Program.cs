// The start: a console program that plays the Unity player's part (see ../shared/DESIGN.md, "The start").
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using IngameDebugConsole;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };

            Boot();
            reader.Start();
            Run(lines);
            return 0;
        }

        /// <summary>Sets the engine stand-in going.</summary>
        public static void Boot(string persistentDataPath = null)
        {
            EngineLoop.Start(persistentDataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"));
            EngineLoop.Step();
        }

        /// <summary>Each frame runs the queued console lines, then steps the engine; ends with the input or the game.</summary>
        public static void Run(BlockingCollection<string> lines)
        {
            while (!EngineLoop.IsQuitting)
            {
                while (lines.TryTake(out string line))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        DebugLogConsole.ExecuteCommand(line);
                }
                EngineLoop.Step();
                if (lines.IsCompleted)
                    break;
                if (lines.Count == 0)
                    Thread.Sleep(1);
            }
            EngineLoop.Run(2);
        }
    }
}
