using System.Collections.Concurrent;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        [Fact]
        public void Host_StepsFramesAndEndsAtEndOfInput()
        {
            EngineLoop.Reset();
            Host.Program.Boot(Path.Combine(Path.GetTempPath(), "game-tests", nameof(HostTests)));
            int before = Time.frameCount;
            var lines = new BlockingCollection<string>();
            lines.Add("no_such_command");
            lines.CompleteAdding();

            Host.Program.Run(lines);

            Assert.True(Time.frameCount > before);
            Assert.True(lines.IsCompleted);
        }
    }
}
