/*
 * Drives the game's menu inside this test process and checks hosting, joining and leaving against
 * a second copy of the host program in a child process. The constructor resets the engine, points
 * BRASATRO_DATA at a fresh temp directory and starts the program. Dispose leaves any session,
 * resets again, stops the child and removes the directory. Child launches the other process with
 * the same data directory and types commands into it, and ChildLine searches the child's collected
 * output. Until advances both sides together: each pass asks the child for a short wait and runs
 * one local frame, so a connection can progress while the test waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brasatro.Core;
using Brasatro.Game.Net;
using Brasatro.Game.Shift;
using Brasatro.Host;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Brasatro.Tests.Net
{
    /// <summary>The menu's ways into a game; the other side is the host program in a child process.</summary>
    [Collection("Engine")]
    public sealed class SessionTests : IDisposable
    {
        readonly string _data = Directory.CreateTempSubdirectory("brasatro-net").FullName;
        readonly List<string> _childOut = new();
        /// <summary>
        /// Only the latest child is kept; each call to Child replaces it.
        /// </summary>
        Process _child;

        public SessionTests()
        {
            // Resetting first keeps engine state from an earlier test out of this one.
            Engine.Reset();
            // Set on this process before Program.Start; Child hands the same directory to the
            // child through its start info.
            Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Program.Start();
        }

        public void Dispose()
        {
            GameSession.Leave();
            Engine.Reset();
            if (_child != null && !_child.HasExited) _child.Kill();
            // Waiting here makes sure the child has ended before its data directory is deleted.
            _child?.WaitForExit();
            Directory.Delete(_data, true);
        }

        static NetworkManager Nm => NetworkManager.Singleton;
        static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void SoloLoadsTheBakeryWithTheHostsBakerAndTurnsAwayAnotherProcess()
        {
            var seen = new List<string>();
            // Ids are recorded as +id on connect and -id on disconnect, in the order the callbacks
            // fire.
            Nm.OnClientConnectedCallback += id => seen.Add("+" + id);
            Nm.OnClientDisconnectCallback += id => seen.Add("-" + id);
            Program.Execute("click soloButton");
            // Program.Wait advances the in-process game for a tenth of a second, long enough for
            // the scene change checked next.
            Program.Wait(0.1f);
            Assert.Equal("Bakery", Scene);
            Assert.True(Nm.LocalClient.PlayerObject != null);

            // The child joins on the port the transport actually bound, read back from
            // UnityTransport.
            Child("click lanButton", "type ipInput 127.0.0.1:" + Nm.GetComponent<UnityTransport>().BoundPort, "click joinLocalButton");
            Until(() => seen.Contains("-1"));
            // +0 is the host's own client; the child connects as 1 and is then disconnected, so a
            // solo game accepts the connection and drops it, leaving one client.
            Assert.Equal(new[] { "+0", "+1", "-1" }, seen);
            Assert.Single(Nm.ConnectedClients);
        }

        [Fact]
        public void LanHostShowsItsAddressOnTheHudAndABusyPortFails()
        {
            var busy = new TcpListener(IPAddress.Any, 0);
            busy.Start();
            // Port 0 lets the operating system choose a free port, and the running listener keeps
            // it taken while HostLocal tries it.
            var taken = (ushort)((IPEndPoint)busy.LocalEndpoint).Port;
            // The exception message names the port; the finally block releases the listener
            // whether or not the assertion passes.
            try { Assert.Equal("Port " + taken + " is already in use", Assert.ThrowsAny<Exception>(() => GameSession.HostLocal(taken)).Message); }
            finally { busy.Stop(); }
            // A failed start leaves the network manager not listening.
            Assert.False(Nm.IsListening);

            var port = FreePort();
            GameSession.HostLocal(port);
            Program.Wait(0.1f);
            Assert.Equal("Bakery", Scene);
            // The session label must be exactly IP:, a dotted four-part address, a colon and the
            // chosen port.
            Assert.Matches(@"^IP: \d+\.\d+\.\d+\.\d+:" + port + "$", Text("SessionCode"));
        }

        [Fact]
        public void AProcessJoiningByIpGetsItsBakerOnTheHost()
        {
            var port = FreePort();
            GameSession.HostLocal(port);
            Program.Wait(0.1f);
            Child("click lanButton", "type ipInput 127.0.0.1:" + port, "click joinLocalButton");
            // Two clients are the host's own and the child.
            Until(() => Nm.ConnectedClients.Count == 2);
            // After a further 0.1 s, every connected client, host included, is checked for a
            // player object.
            Program.Wait(0.1f);
            Assert.True(Nm.ConnectedClients.Values.All(c => c.PlayerObject != null));
        }

        [Fact]
        public void ABadIpConnectsNowhereAndAnAbsentHostSendsTheMenuBackAfterTenSeconds()
        {
            Program.Execute("click lanButton");
            // Three parts and no port: the address is turned away before any connection starts,
            // since nothing is listening afterwards.
            Program.Execute("type ipInput 127.0.0");
            Program.Execute("click joinLocalButton");
            Assert.Equal("Bad IP. Example: 192.168.1.5", Text("status"));
            Assert.False(Nm.IsListening);

            // A well-formed address on a port just found free, so nothing answers.
            Program.Execute("type ipInput 127.0.0.1:" + FreePort());
            Program.Execute("click joinLocalButton");
            // At 9 s the status still shows the attempt and at 10.5 s it shows the failure, so the
            // give-up time falls between the two.
            Program.Wait(9f);
            Assert.Equal("Connecting to 127.0.0.1...", Text("status"));
            Program.Wait(1.5f);
            Assert.Equal(GameSession.ConnectFailedMessage, Text("status"));
            Assert.False(Nm.IsListening);
        }

        [Fact]
        public void OnlineHostShowsACodeThatAnotherProcessJoinsAndAnUnknownCodeFails()
        {
            Program.Execute("click internetButton");
            Program.Execute("type codeInput NOSUCH");
            Program.Execute("click joinButton");
            Assert.Equal("Couldn't join: Session not found", Text("status"));
            Assert.False(Nm.IsListening);

            Program.Execute("click hostButton");
            Program.Wait(0.1f);
            Assert.Equal("Bakery", Scene);
            var code = Text("SessionCode");
            // Six upper-case letters or digits after the Code: prefix.
            Assert.Matches("^Code: [A-Z0-9]{6}$", code);
            // Substring(6) drops the six characters of Code: and its space; the code is sent
            // lower-cased, so joining does not depend on letter case.
            Child("click internetButton", "type codeInput " + code.Substring(6).ToLowerInvariant(), "click joinButton");
            Until(() => Nm.ConnectedClients.Count == 2);
        }

        [Fact]
        public void TheClientGoesBackToTheMenuWhenTheHostQuitsAndLeavingShowsNoMessage()
        {
            // Here the child hosts online and prints its screen, where ChildLine finds the code.
            Child("click internetButton", "click hostButton", "wait 0.1", "screen");
            var code = ChildLine("Code: ").Substring(6);
            Program.Execute("click internetButton");
            Program.Execute("type codeInput " + code);
            Program.Execute("click joinButton");
            // Until keeps frames running in both processes until this one is connected and in the
            // Bakery scene.
            Until(() => Nm.IsConnectedClient && Scene == "Bakery");

            // Quitting the host should send this client back to Menu with HostLeftMessage as its
            // status.
            _child.StandardInput.WriteLine("quit");
            Until(() => Scene == "Menu");
            Program.Wait(0.1f);
            Assert.Equal(GameSession.HostLeftMessage, Text("status"));

            Program.Execute("click soloButton");
            Program.Wait(0.1f);
            // Leaving by choice, after a solo start, returns to Menu with an empty status and
            // nothing listening.
            GameSession.Leave();
            Program.Wait(0.1f);
            Assert.Equal("Menu", Scene);
            Assert.Equal("", Text("status"));
            Assert.False(Nm.IsListening);
        }

        [Fact]
        public void NewGameWipesTheSaveOrSaysThereWasNone()
        {
            Program.Execute("click newGameButton");
            Program.Execute("click newGameConfirmButton");
            // With nothing saved, confirming reports that instead of wiping.
            Assert.Equal("There was no saved progress.", Text("status"));

            // A saved level 2 gives the wipe something to remove.
            ProgressStore.Save(new BakeryProgress { level = 2 });
            Assert.Equal("Bakery", GameSession.StartScene());   // BakeryBig isn't in the build
            Program.Execute("click newGameButton");
            Program.Execute("click newGameConfirmButton");
            Assert.Equal("Progress wiped. The next game starts from shift 1.", Text("status"));
            // After the wipe, Load reports level 1, the first shift.
            Assert.Equal(1, ProgressStore.Load().Level);
        }

        [Fact]
        public void ADisabledStoreSavesNothing()
        {
            // The finally block restores Enabled so later tests still save.
            ProgressStore.Enabled = false;
            try { ProgressStore.Save(new BakeryProgress { level = 3 }); }
            finally { ProgressStore.Enabled = true; }
            // DeleteSave returning false shows the save made while disabled wrote nothing.
            Assert.False(ProgressStore.DeleteSave());
        }

        static ushort FreePort()
        {
            // Binding port 0 on loopback makes the operating system pick a free port; stopping the
            // listener releases it before the caller uses it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>Starts the host program in another process with its first commands.</summary>
        void Child(params string[] commands)
        {
            // The DLL path goes in as the argument string here rather than through ArgumentList.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Brasatro.Host.dll"))
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.Environment["BRASATRO_DATA"] = _data;
            _child = Process.Start(info);
            _child.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_childOut) _childOut.Add(e.Data); };
            _child.BeginOutputReadLine();
            // Commands are written right after start, and the child reads them in order from its
            // input.
            foreach (var c in commands) _child.StandardInput.WriteLine(c);
        }

        string ChildLine(string prefix)
        {
            string line = null;
            // The assignment inside the lambda keeps the matching line for the return, and Until
            // runs frames on both sides between checks.
            Until(() => { lock (_childOut) return (line = _childOut.FirstOrDefault(l => l.StartsWith(prefix))) != null; });
            return line;
        }

        /// <summary>Runs frames here and in the child, paced in real time, until the condition holds.</summary>
        void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // Every wait through this helper has the same 15-second limit.
                Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
                // Each pass asks the child for 0.05 s of its own frames, so it keeps pace with the
                // local frame below.
                try { if (_child != null && !_child.HasExited) _child.StandardInput.WriteLine("wait 0.05"); }
                catch (IOException) { }   // the child just quit
                // One local frame through Engine.Frame with Program.Step, then a 10 ms sleep so
                // real time passes for the sockets.
                Engine.Frame(Program.Step);
                Thread.Sleep(10);
            }
        }
    }
}
