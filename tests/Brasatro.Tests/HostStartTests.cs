/*
 * Runs the host loop from a script and checks that quit ends it: of the two one-second waits only
 * the first runs, so the frame count grows by 59 to 61.
 */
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
            // Quitting saves the settings: into a folder of the test's own.
            var data = Directory.CreateTempSubdirectory("brasatro-start").FullName;
            System.Environment.SetEnvironmentVariable("BRASATRO_DATA", data);
            Program.Start();
            int before = Time.frameCount;
            Program.Run(new StringReader("wait 1\nquit\nwait 1\n"));
            Assert.True(Engine.QuitRequested);
            Assert.InRange(Time.frameCount - before, 59, 61);
            // Reset again so the next engine test starts from a fresh engine rather than one that
            // has quit.
            Engine.Reset();
            Directory.Delete(data, true);
        }
    }
}
