using System.IO;
using Brasatro.Host;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests
{
    [Collection("Engine")]
    public sealed class HostStartTests
    {
        [Fact]
        public void StartRunsFramesAndQuitEndsTheLoop()
        {
            Engine.Reset();
            Program.Start();
            int before = Time.frameCount;
            Program.Run(new StringReader("wait 1\nquit\nwait 1\n"));
            Assert.True(Engine.QuitRequested);
            Assert.InRange(Time.frameCount - before, 59, 61);
        }
    }
}
