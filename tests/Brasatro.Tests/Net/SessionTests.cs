using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Brasatro.Core;
using Brasatro.Game.Net;
using Brasatro.Game.Shift;
using Brasatro.Host;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Brasatro.Tests.Net
{
    /// <summary>The menu's ways into a game, through GameSession; the other side is the host program in a child process.</summary>
    [Collection("Engine")]
    public sealed class SessionTests : IDisposable
    {
        readonly string _data = Directory.CreateTempSubdirectory("brasatro-net").FullName;
        readonly List<string> _childOut = new();
        Process _child;

        public SessionTests()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Program.Start();
        }

        public void Dispose()
        {
            GameSession.Leave();
            Engine.Reset();
            if (_child != null && !_child.HasExited) _child.Kill();
        }

        static NetworkManager Nm => NetworkManager.Singleton;
        static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void SoloLoadsTheBakeryWithTheHostsBakerAndTurnsAwayAnotherProcess()
        {
            var seen = new List<string>();
            Nm.OnClientConnectedCallback += id => seen.Add("+" + id);
            Nm.OnClientDisconnectCallback += id => seen.Add("-" + id);
            GameSession.HostSolo();
            Program.Wait(0.1f);
            Assert.Equal("Bakery", Scene);
            Assert.True(Nm.LocalClient.PlayerObject != null);

            Child("session join 127.0.0.1:" + Nm.GetComponent<UnityTransport>().BoundPort);
            Until(() => seen.Contains("-1"));
            Assert.Equal(new[] { "+0", "+1", "-1" }, seen);
            Assert.Single(Nm.ConnectedClients);
        }

        [Fact]
        public void LanHostShowsItsAddressAndASecondHostOnThePortFails()
        {
            var port = FreePort();
            GameSession.HostLocal(port);
            Program.Wait(0.1f);
            Assert.Equal("Bakery", Scene);
            Assert.Matches(@"^IP: \d+\.\d+\.\d+\.\d+:" + port + "$", GameSession.LocalHostLabel);

            Child("session lan " + port);
            Assert.Equal("session failed: Port " + port + " is already in use", ChildLine("session"));
        }

        [Fact]
        public void AProcessJoiningByIpGetsItsBakerOnTheHost()
        {
            var port = FreePort();
            GameSession.HostLocal(port);
            Program.Wait(0.1f);
            Child("session join 127.0.0.1:" + port);
            Until(() => Nm.ConnectedClients.Count == 2);
            Program.Wait(0.1f);
            Assert.True(Nm.ConnectedClients.Values.All(c => c.PlayerObject != null));
        }

        [Fact]
        public void JoiningAnAddressNobodyListensOnReturnsToTheMenuAfterTenSeconds()
        {
            GameSession.JoinLocal("127.0.0.1", FreePort());
            Program.Wait(9f);
            Assert.Null(GameSession.LastEndMessage);
            Program.Wait(1.5f);
            Assert.Equal(GameSession.ConnectFailedMessage, GameSession.LastEndMessage);
            Assert.False(Nm.IsListening);
            Assert.Equal("Menu", Scene);
        }

        [Fact]
        public async Task OnlineHostShowsACodeThatAnotherProcessJoinsAndAnUnknownCodeFails()
        {
            var unknown = await Assert.ThrowsAnyAsync<Exception>(() => GameSession.JoinAsync("NOSUCH"));
            Assert.Equal("Couldn't join: Session not found", Loc.F("Couldn't join: {0}", unknown.Message));
            Assert.False(Nm.IsListening);

            var code = await GameSession.HostAsync();
            Program.Wait(0.1f);
            Assert.Equal("Bakery", Scene);
            Assert.Matches("^[A-Z0-9]{6}$", code);
            Child("session code " + code.ToLowerInvariant());
            Until(() => Nm.ConnectedClients.Count == 2);
        }

        [Fact]
        public void TheClientGoesBackToTheMenuWhenTheHostQuitsAndLeavingShowsNoMessage()
        {
            var port = FreePort();
            Child("session lan " + port);
            ChildLine("session");
            GameSession.JoinLocal("127.0.0.1", port);
            Until(() => Nm.IsConnectedClient && Scene == "Bakery");

            _child.StandardInput.WriteLine("quit");
            Until(() => GameSession.LastEndMessage != null);
            Program.Wait(0.1f);
            Assert.Equal(GameSession.HostLeftMessage, GameSession.LastEndMessage);
            Assert.Equal("Menu", Scene);

            GameSession.HostSolo();
            Program.Wait(0.1f);
            GameSession.Leave();
            Program.Wait(0.1f);
            Assert.Null(GameSession.LastEndMessage);
            Assert.Equal("Menu", Scene);
            Assert.False(Nm.IsListening);
        }

        [Fact]
        public void NewGameWipesTheSaveAndTheNextGameStartsAtLevelOne()
        {
            Assert.False(ProgressStore.DeleteSave());
            ProgressStore.Save(new BakeryProgress { level = 2 });
            Assert.Equal(2, ProgressStore.Load().Level);
            Assert.Equal("Bakery", GameSession.StartScene());   // BakeryBig isn't in the build
            Assert.True(ProgressStore.DeleteSave());
            Assert.Equal(1, ProgressStore.Load().Level);
        }

        [Fact]
        public void ADisabledStoreSavesNothing()
        {
            ProgressStore.Enabled = false;
            try { ProgressStore.Save(new BakeryProgress { level = 3 }); }
            finally { ProgressStore.Enabled = true; }
            Assert.False(ProgressStore.DeleteSave());
        }

        static ushort FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts the host program in another process with a first command.</summary>
        void Child(string command)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Brasatro.Host.dll"))
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.Environment["BRASATRO_DATA"] = _data;
            _child = Process.Start(info);
            _child.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_childOut) _childOut.Add(e.Data); };
            _child.BeginOutputReadLine();
            _child.StandardInput.WriteLine(command);
        }

        string ChildLine(string prefix)
        {
            string line = null;
            Until(() => { lock (_childOut) return (line = _childOut.FirstOrDefault(l => l.StartsWith(prefix))) != null; });
            return line;
        }

        /// <summary>Runs frames here and in the child, paced in real time, until the condition holds.</summary>
        void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
                try { if (_child != null && !_child.HasExited) _child.StandardInput.WriteLine("wait 0.05"); }
                catch (IOException) { }   // the child just quit
                Engine.Frame(Program.Step);
                Thread.Sleep(10);
            }
        }
    }
}
