// Stand-in for the package (Unity Gaming Services multiplayer sessions), local to this machine: a new
// session gets a short join code, its host starts on a free loopback port, and code and port are
// recorded in a file in the temporary folder, where another process finds them to join.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using UnityEngine;

namespace Unity.Services.Multiplayer
{
    public class SessionOptions
    {
        /// <summary>
        /// This stub stores MaxPlayers, but nothing here reads it, so any number of clients can
        /// join; the service itself caps the session at this count.
        /// </summary>
        public int MaxPlayers { get; set; }
        internal bool Network;
    }

    public sealed class JoinSessionOptions { }

    public static class SessionOptionsExtensions
    {
        /// <summary>The session carries a network game (here: straight over loopback, no relay).</summary>
        public static SessionOptions WithRelayNetwork(this SessionOptions options, string region = null)
        {
            // The region argument is ignored in this stub; the package uses it to choose where the
            // relay allocation is made.
            options.Network = true;
            return options;
        }
    }

    public interface ISession
    {
        string Id { get; }
        string Code { get; }
        Task LeaveAsync();
        event Action Deleted;
        event Action RemovedFromSession;
    }

    public interface IHostSession : ISession { }

    public interface IMultiplayerService
    {
        Task<IHostSession> CreateSessionAsync(SessionOptions options);
        Task<ISession> JoinSessionByCodeAsync(string sessionCode, JoinSessionOptions options = null);
    }

    public static class MultiplayerService
    {
        public static IMultiplayerService Instance { get; } = new LocalSessions();

        static string Root => Path.Combine(Application.temporaryCachePath, "sessions");

        sealed class LocalSessions : IMultiplayerService
        {
            public Task<IHostSession> CreateSessionAsync(SessionOptions options) => Run<IHostSession>(() =>
            {
                SignedIn();
                var session = new LocalSession(NewCode(), Guid.NewGuid().ToString("N"), true);
                ushort port = 0;
                if (options.Network)
                {
                    var nm = NetworkManager.Singleton;
                    var transport = nm.GetComponent<UnityTransport>();
                    transport.SetConnectionData(true, "127.0.0.1", 0, "127.0.0.1");
                    if (!nm.StartHost()) throw new InvalidOperationException("The session's host couldn't start");
                    port = transport.BoundPort;
                }
                Directory.CreateDirectory(Root);
                File.WriteAllText(session.File, port + " " + session.Id);
                // The session ends when its host's program does.
                Application.quitting += () => File.Delete(session.File);
                return session;
            });

            public Task<ISession> JoinSessionByCodeAsync(string sessionCode, JoinSessionOptions options = null) => Run<ISession>(() =>
            {
                SignedIn();
                var file = Path.Combine(Root, sessionCode ?? "");
                if (string.IsNullOrEmpty(sessionCode) || !sessionCode.All(char.IsLetterOrDigit) || !File.Exists(file))
                    throw new InvalidOperationException("Session not found");
                var record = File.ReadAllText(file).Split(' ');
                var nm = NetworkManager.Singleton;
                nm.GetComponent<UnityTransport>().SetConnectionData(true, "127.0.0.1", ushort.Parse(record[0]));
                if (!nm.StartClient()) throw new InvalidOperationException("Couldn't connect to the session");
                return new LocalSession(sessionCode, record[1], false);
            });

            static void SignedIn()
            {
                if (!AuthenticationService.Instance.IsSignedIn) throw new InvalidOperationException("The player is not signed in");
            }

            static string NewCode()
            {
                const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                var random = new System.Random();
                return new string(Enumerable.Range(0, 6).Select(_ => letters[random.Next(letters.Length)]).ToArray());
            }

            // Completes at once, on the caller's thread, as the game's awaits expect of the main thread.
            static Task<T> Run<T>(Func<T> work)
            {
                try { return Task.FromResult(work()); }
                catch (Exception e) { return Task.FromException<T>(e); }
            }
        }

        sealed class LocalSession : IHostSession
        {
            readonly bool _host;

            public LocalSession(string code, string id, bool host) { Code = code; Id = id; _host = host; }

            public string Id { get; }
            public string Code { get; }
            internal string File => Path.Combine(Root, Code);

#pragma warning disable CS0067 // Nothing here removes a player or deletes a session from outside.
            public event Action Deleted;
            public event Action RemovedFromSession;
#pragma warning restore CS0067

            /// <summary>Leaves the network game; the host's leaving ends the session.</summary>
            public Task LeaveAsync()
            {
                if (_host) System.IO.File.Delete(File);
                var nm = NetworkManager.Singleton;
                if (nm != null && nm.IsListening) nm.Shutdown();
                return Task.CompletedTask;
            }
        }
    }
}
