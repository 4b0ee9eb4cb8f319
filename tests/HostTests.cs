using System.Collections.Concurrent;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        [Fact]
        public void Host_RunsQueuedLinesBetweenFramesAndEndsAtEndOfInput()
        {
            TestGame.Start();
            int before = Time.frameCount;
            var lines = new BlockingCollection<string>();
            lines.Add("no_such_command");
            lines.CompleteAdding();

            Host.Program.Run(lines);

            Assert.True(Time.frameCount > before);
        }
    }
}
