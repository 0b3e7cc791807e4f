/*
 * Runs at most one networked game at a time through shared static state. It can start a relay
 * session with a join code (HostAsync, JoinAsync), a LAN host or client on UDP (HostLocal,
 * JoinLocal), or a solo host that only listens on loopback (HostSolo). Every path ends in Begin,
 * which marks the game active and hooks the NetworkManager connect and disconnect callbacks. The
 * hosting paths then load the saved level's scene through the netcode scene manager, so joining
 * clients follow it. EndWith tears the game down once, whether the player left, the local client
 * dropped or the session was lost, then returns to the Menu scene and raises Ended.
 */
using System;
using System.Threading.Tasks;
using Brasatro.Core;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Brasatro.Game.Net
{
    public static class GameSession
    {
        public const string MenuScene = "Menu";
        public const string GameScene = "Bakery";
        public const int MaxPlayers = 8;
        /// <summary>
        /// These English texts are also lookup keys: SessionMenu passes LastEndMessage through
        /// Loc.T when the menu reloads.
        /// </summary>
        public const string HostLeftMessage = "Game over: the host left or the connection dropped";
        public const string ConnectFailedMessage = "Couldn't reach the host. Check the IP.";

        /// <summary>
        /// Loopback serves as the connect address for every local host, and as the listen address
        /// too for a solo game.
        /// </summary>
        public const string SoloAddress = "127.0.0.1";

        /// <summary>
        /// Set by Begin and cleared by EndWith, so the teardown runs once per game even if several
        /// end triggers fire.
        /// </summary>
        static bool _active;
        /// <summary>
        /// Tells whether the local client ever connected; on disconnect it picks HostLeftMessage
        /// (true) or ConnectFailedMessage (false).
        /// </summary>
        static bool _connected;

        /// <summary>
        /// Non-null only for relay games, between Attach and EndWith.
        /// </summary>
        public static ISession Current { get; private set; }

        /// <summary>Pentru partidele LAN: adresa la care poate fi gasit hostul.</summary>
        public static string LocalHostLabel { get; private set; }

        /// <summary>Jocul singur: nimeni altcineva nu se poate conecta.</summary>
        public static bool IsSolo { get; private set; }

        /// <summary>
        /// Outlives the scene reload so the new menu can show it; null when the player left on
        /// purpose.
        /// </summary>
        public static string LastEndMessage { get; private set; }

        /// <summary>Argument: mesajul de final (sau null).</summary>
        public static event Action<string> Ended;

        public static async Task<string> HostAsync()
        {
            await UgsBootstrap.InitAsync();
            var options = new SessionOptions { MaxPlayers = MaxPlayers }.WithRelayNetwork();
            var session = await MultiplayerService.Instance.CreateSessionAsync(options);
            Attach(session);
            // The scene is loaded through NetworkManager's scene manager right after Attach, so
            // the network must already be running as host by then.
            NetworkManager.Singleton.SceneManager.LoadScene(StartScene(), LoadSceneMode.Single);
            return session.Code;
        }

        public static async Task JoinAsync(string code)
        {
            await UgsBootstrap.InitAsync();
            // Codes are normalised before lookup: " abc12 " becomes "ABC12".
            var session = await MultiplayerService.Instance.JoinSessionByCodeAsync(code.Trim().ToUpperInvariant());
            // A joining client loads no scene itself; it takes the host's scene through netcode.
            Attach(session);
        }

        /// <summary>Joc in LAN, fara niciun cont, pe UDP (implicit portul 7777).</summary>
        public static void HostLocal(ushort port = LocalAddress.DefaultPort)
        {
            var nm = NetworkManager.Singleton;
            // Bind la toate interfetele; clientii intra prin adresa din retea.
            nm.GetComponent<UnityTransport>()
              .SetConnectionData(true, SoloAddress, port, "0.0.0.0");
            // A false return becomes an exception that SessionMenu catches and shows as the status
            // text.
            if (!nm.StartHost()) throw new Exception(Loc.F("Port {0} is already in use", port));
            LocalHostLabel = LocalAddress.Describe(
                LocalAddress.PickLanIp(MachineIps()), port);
            Begin();
            nm.SceneManager.LoadScene(StartScene(), LoadSceneMode.Single);
        }

        public static void HostSolo()
        {
            var nm = NetworkManager.Singleton;
            // Doar pe acest calculator: asculta numai pe adresa locala.
            nm.GetComponent<UnityTransport>()
              .SetConnectionData(true, SoloAddress, 0, SoloAddress);
            if (!nm.StartHost()) throw new Exception(Loc.T("The game didn't start"));
            LocalHostLabel = null;
            Begin();
            // Must come after Begin, because Begin resets IsSolo to false.
            IsSolo = true;
            nm.SceneManager.LoadScene(StartScene(), LoadSceneMode.Single);
        }

        /// <summary>Scena de unde intram in joc — ziua salvata, nu din nou Bakery.</summary>
        public static string StartScene() => SceneFor(Shift.ProgressStore.Load().Level);

        /// <summary>Scena unui nivel; daca nu e in build, ramane Bakery.</summary>
        public static string SceneFor(int level)
        {
            var scene = LevelScenes.For(level);
            if (Application.CanStreamedLevelBeLoaded(scene)) return scene;
            Debug.LogWarning($"Scena {scene} lipseste din build; pornesc Bakery");
            return GameScene;
        }

        /// <summary>Doar gazda, in timpul jocului: trece la scena altui nivel.</summary>
        public static void ServerLoadLevel(int level)
        {
            var nm = NetworkManager.Singleton;
            // A no-op on clients or with no network running, so only the host changes levels.
            if (nm == null || !nm.IsServer) return;
            nm.SceneManager.LoadScene(SceneFor(level), LoadSceneMode.Single);
        }

        public static void JoinLocal(string ip, ushort port = LocalAddress.DefaultPort)
        {
            var nm = NetworkManager.Singleton;
            var transport = nm.GetComponent<UnityTransport>();
            transport.SetConnectionData(true, ip, port);
            // Conexiunea esuata se vede in scurt timp.
            transport.ConnectTimeoutMS = 1000;
            // With 1000 ms per attempt and 10 attempts, an unreachable host gives up after about
            // ten seconds. That shows up later in OnClientDisconnect as ConnectFailedMessage, not
            // as an exception here.
            transport.MaxConnectAttempts = 10;
            if (!nm.StartClient()) throw new Exception(Loc.T("Couldn't start the connection"));
            LocalHostLabel = null;
            Begin();
        }

        /// <summary>
        /// Returns this machine's IPv4 addresses as text, or an empty array if the DNS lookup
        /// throws.
        /// </summary>
        static string[] MachineIps()
        {
            try
            {
                var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                return Array.ConvertAll(Array.FindAll(host.AddressList,
                    a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork),
                    a => a.ToString());
            }
            catch { return new string[0]; }
        }

        static void Attach(ISession session)
        {
            Current = session;
            LocalHostLabel = null;
            // Both events end the game with HostLeftMessage; EndWith unhooks them again.
            session.RemovedFromSession += OnSessionLost;
            session.Deleted += OnSessionLost;
            Begin();
        }

        static void Begin()
        {
            _active = true;
            IsSolo = false;
            // Starts from the current state, then OnClientConnected sets it once the local client
            // joins.
            _connected = NetworkManager.Singleton.IsConnectedClient;
            LastEndMessage = null;
            var nm = NetworkManager.Singleton;
            // Removing before adding keeps one subscription even when Begin runs for several games
            // in a row.
            nm.OnClientDisconnectCallback -= OnClientDisconnect;
            nm.OnClientDisconnectCallback += OnClientDisconnect;
            nm.OnClientConnectedCallback -= OnClientConnected;
            nm.OnClientConnectedCallback += OnClientConnected;
        }

        static void OnClientConnected(ulong clientId)
        {
            var nm = NetworkManager.Singleton;
            // Once the local client is in, a later drop counts as "host left" rather than
            // "couldn't connect".
            if (clientId == nm.LocalClientId) { _connected = true; return; }
            // Nimeni afara nu are voie la jocul singur.
            if (IsSolo && nm.IsServer)
                nm.DisconnectClient(clientId);
        }

        static void OnClientDisconnect(ulong clientId)
        {
            var nm = NetworkManager.Singleton;
            // Only the local client's own disconnect on a non-host ends the game; on the host,
            // other players leaving changes nothing.
            if (nm == null || nm.IsServer || clientId != nm.LocalClientId) return;
            EndWith(_connected ? HostLeftMessage : ConnectFailedMessage);
        }

        static void OnSessionLost() => EndWith(HostLeftMessage);

        /// <summary>
        /// Runs fire-and-forget from EndWith; a failed leave is only logged so the return to the
        /// menu isn't blocked.
        /// </summary>
        static async Task LeaveQuietly(ISession session)
        {
            try { await session.LeaveAsync(); }
            catch (Exception e) { Debug.LogWarning($"Iesirea din sesiune: {e.Message}"); }
        }

        /// <summary>Iesirea ceruta de jucator — fara mesaj.</summary>
        public static void Leave() => EndWith(null);

        static void EndWith(string message)
        {
            // A second trigger, such as RemovedFromSession and Deleted both firing, returns here.
            if (!_active) return;
            _active = false;
            IsSolo = false;
            var session = Current;
            Current = null;
            LocalHostLabel = null;
            if (session != null)
            {
                session.RemovedFromSession -= OnSessionLost;
                session.Deleted -= OnSessionLost;
                // The discard starts the leave without waiting for it.
                _ = LeaveQuietly(session);
            }
            var nm = NetworkManager.Singleton;
            if (nm != null)
            {
                nm.OnClientDisconnectCallback -= OnClientDisconnect;
                nm.OnClientConnectedCallback -= OnClientConnected;
                // Shutdown runs only if the network was listening; a failed start leaves nothing
                // to stop.
                if (nm.IsListening) nm.Shutdown();
            }
            Voice.VoiceChat.StopAsync();
            // Set before the Menu scene loads so SessionMenu.Start can read it.
            LastEndMessage = message;
            SceneManager.LoadScene(MenuScene);
            // Fires last, after the state is reset and the menu load has been requested.
            Ended?.Invoke(message);
        }
    }
}
