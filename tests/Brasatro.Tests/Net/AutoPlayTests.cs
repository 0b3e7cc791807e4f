/*
 * Runs the host program as separate dotnet processes with command-line flags and checks what each
 * prints and how it exits. Child starts every process with redirected input and output and points
 * BRASATRO_DATA at this instance's temp directory. It gathers output lines on a background
 * callback, and Lines and Autoplay take locked snapshots of them. Until polls against a deadline
 * and Exited waits for a process to end. Dispose kills any child still running, with its process
 * tree, and then deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Brasatro.Tests.Net
{
    /// <summary>The game's scripted run (-autoplay, -mute), through the host program in other processes.</summary>
    public sealed class AutoPlayTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own directory, shared by
        /// every child it starts.
        /// </summary>
        readonly string _data = Directory.CreateTempSubdirectory("brasatro-autoplay").FullName;
        readonly List<Process> _children = new();

        public void Dispose()
        {
            // Kill(true) ends the child's descendants too, and it runs before the recursive delete
            // below.
            foreach (var c in _children) if (!c.HasExited) c.Kill(true);
            Directory.Delete(_data, true);
        }

        [Fact]
        public void TheHostAndClientRolesMeetAsTwoProcessesAndEachEndsWithItsResultLineAndExitCode()
        {
            // The client starts only once the host has printed its ready line; that wait fails the
            // test after 30 seconds.
            var (host, hostOut) = Child("-autoplay", "host");
            Until(() => Lines(hostOut).Contains("AUTOPLAY host ready"), 30);
            var (client, clientOut) = Child("-autoplay", "client");
            // && short-circuits, so the client's 60-second wait runs only if the host ended within
            // 150 seconds.
            Assert.True(Exited(host, 150) && Exited(client, 60));

            // No game state crosses between the processes here: the host never sees the client's
            // delivery, and the client's baker is spawned only in the host's process.
            Assert.Equal(new[] { "AUTOPLAY host ready", "AUTOPLAY host sees client",
                                 "AUTOPLAY timeout: host sees the client's baguette delivered", "AUTOPLAY host FAIL" },
                         Autoplay(hostOut));
            Assert.Equal(1, host.ExitCode);
            Assert.Equal(new[] { "AUTOPLAY timeout: client spawned", "AUTOPLAY client FAIL" }, Autoplay(clientOut));
            Assert.Equal(1, client.ExitCode);
            // Both roles print the muted line, so an autoplay role also mutes audio.
            Assert.All(new[] { hostOut, clientOut }, o => Assert.Contains("AUDIO MUTED (test)", Lines(o)));
        }

        [Fact]
        public void MuteAloneOrAnAutoplayWithoutARoleLeavesTheGameOnTypedCommands()
        {
            // These commands are written before the program reports Ready; they wait in the input
            // pipe and are read in order.
            var (muted, mutedOut) = Child("-mute");
            muted.StandardInput.WriteLine("click soloButton");
            muted.StandardInput.WriteLine("wait 2");
            muted.StandardInput.WriteLine("screen");
            // Contains on the string array needs a line exactly equal to Ready, not one that
            // merely includes it.
            Until(() => Lines(mutedOut).Contains("Ready"), 30);
            Assert.False(muted.HasExited);
            muted.StandardInput.WriteLine("quit");
            Assert.True(Exited(muted, 30));
            Assert.Equal(0, muted.ExitCode);
            Assert.Contains("AUDIO MUTED (test)", Lines(mutedOut));
            Assert.Empty(Autoplay(mutedOut));

            // A trailing -autoplay names no role: nothing plays, nothing is muted, the commands run.
            var (bare, bareOut) = Child("-autoplay");
            bare.StandardInput.WriteLine("screen");
            // Closing standard input, with no quit command, is what ends this run; the exit code 0
            // below shows that end of input ends the program normally.
            bare.StandardInput.Close();
            Assert.True(Exited(bare, 30));
            Assert.Equal(0, bare.ExitCode);
            // The screen command's output lists the solo button in square brackets.
            Assert.Contains(Lines(bareOut), l => l.Contains("[soloButton]"));
            Assert.DoesNotContain("AUDIO MUTED (test)", Lines(bareOut));
        }

        /// <summary>The host program in another process, with these arguments; its output is collected.</summary>
        (Process, List<string>) Child(params string[] args)
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Brasatro.Host.dll"));
            foreach (var a in args) info.ArgumentList.Add(a);
            // Every child of this instance shares the same data directory.
            info.Environment["BRASATRO_DATA"] = _data;
            var p = Process.Start(info);
            _children.Add(p);
            var output = new List<string>();
            // The handler runs on another thread while the test reads the list, hence the lock; a
            // null Data marks end of stream and is not stored.
            p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            p.BeginOutputReadLine();
            return (p, output);
        }

        /// <summary>Waits for the process to end, and for the last of its output.</summary>
        static bool Exited(Process p, int seconds)
        {
            // The timed overload can return before the asynchronous reader delivers the last
            // lines; the parameterless call also waits for the output to finish.
            if (!p.WaitForExit(seconds * 1000)) return false;
            p.WaitForExit();
            return true;
        }

        static string[] Lines(List<string> output) { lock (output) return output.ToArray(); }

        static string[] Autoplay(List<string> output) => Lines(output).Where(l => l.StartsWith("AUTOPLAY ")).ToArray();

        static void Until(Func<bool> condition, double seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked before the deadline, so a condition that holds at the
                // last poll still passes.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
