/*
 * Feeds lines to the host program's console as a finished input stream and checks parsing, error
 * handling and command results. Results are read through game state and captured log text.
 * RunLines collects every log message while Host.Program.Run consumes the lines, then detaches the
 * collector and returns the messages.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dalmelix.Managers;
using IngameDebugConsole;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConsoleTests
    {
        private static List<string> RunLines(params string[] input)
        {
            var logs = new List<string>();
            Application.LogCallback capture = (text, stack, type) => logs.Add(text);
            Application.logMessageReceived += capture;
            var lines = new BlockingCollection<string>();
            foreach (string line in input)
                lines.Add(line);
            // Marks the input as finished, so a consumer of the collection finds its end after the
            // last line.
            lines.CompleteAdding();
            Host.Program.Run(lines);
            Application.logMessageReceived -= capture;
            return logs;
        }

        [Fact]
        public void TypedMoneyCommands_ConsumingMoreThanTheBalanceIsRefused()
        {
            TestGame.Start();
            // The balance starts at 0. Adding 50 and then consuming 80 must be refused, which
            // leaves 50.
            GameplayManager.GetManager<ICurrencyManager>().SetMoney(0);

            RunLines("add_money 50", "consume_money 80");

            Assert.Equal(50, GameplayManager.GetManager<ICurrencyManager>().Money);
        }

        [Fact]
        public void Console_UnknownCommandIsReportedAndTheNextLineStillRuns()
        {
            TestGame.Start();

            // The unknown command must be reported by name, and the following set_fps line must
            // still set 30.
            List<string> logs = RunLines("no_such_command", "set_fps 30");

            Assert.Contains(logs, l => l.Contains("no_such_command"));
            Assert.Equal(30, Application.targetFrameRate);
        }

        [Fact]
        public void Console_QuotedArgumentIsOneArgumentAndOverloadsGoByCount()
        {
            TestGame.Start();
            new GameObject("Engine Sound").AddComponent<AudioSource>();

            // Quoted, "Engine Sound" is one argument and finds the object made above. Unquoted, it
            // splits into two arguments and is reported with that count.
            List<string> quoted = RunLines("audio_mixer \"Engine Sound\"");
            List<string> split = RunLines("audio_mixer Engine Sound");
            List<string> overloads = RunLines("body_info", "body_info sedan", "colors_info", "colors_info sedan");

            Assert.DoesNotContain(quoted, l => l.Contains("Not Found"));
            Assert.Contains(split, l => l.Contains("audio_mixer") && l.Contains("2"));
            Assert.DoesNotContain(overloads, l => l.Contains("body_info") || l.Contains("colors_info"));
        }

        [Fact]
        public void Ls_LoadsASceneOfTheBuildThatIsNotLoadedYet()
        {
            TestGame.Start();

            RunLines("ls MainMenu");

            Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainMenu").IsValid());
            Assert.NotNull(Dalmelix.UI.MainMenuUI.Instance);
        }
    }
}
