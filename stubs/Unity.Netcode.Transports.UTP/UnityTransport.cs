// Stand-in for the package (Unity Transport): a real TCP socket on the given address and port. The
// host listens and answers each join request with a client id; a client tries to connect every
// ConnectTimeoutMS (simulated time) for MaxConnectAttempts tries. Sockets are read in the background;
// what arrives is queued for the NetworkManager to handle on the main thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    public sealed class UnityTransport : MonoBehaviour
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
            public string ServerListenAddress;
        }

        internal enum EventKind { Joined, Left, Accepted, Scene, Lost }
        internal readonly record struct Event(EventKind Kind, ulong ClientId, string Text);

        public ConnectionAddressData ConnectionData = new() { Address = "127.0.0.1", Port = 7777 };
        [SerializeField] int m_ConnectTimeoutMS = 1000;
        [SerializeField] int m_MaxConnectAttempts = 60;

        public int ConnectTimeoutMS { get => m_ConnectTimeoutMS; set => m_ConnectTimeoutMS = value; }
        public int MaxConnectAttempts { get => m_MaxConnectAttempts; set => m_MaxConnectAttempts = value; }

        /// <summary>The port the host's socket is bound to (the stand-in's own; port 0 picks a free one).</summary>
        public ushort BoundPort { get; private set; }

        ConcurrentQueue<Event> _events = new();
        readonly ConcurrentDictionary<ulong, TcpClient> _peers = new();
        CancellationTokenSource _cts = new();
        TcpListener _listener;
        long _lastClientId;
        internal volatile string HostScene;
        // A client's connecting: the start, the attempts made, the one in flight.
        bool _connecting;
        volatile bool _accepted;
        float _connectStart;
        int _attempts;
        Task _attempt;

        /// <summary>
        /// The first argument is ignored here. In the package it decides whether these values take
        /// precedence over an address or port given on the command line.
        /// </summary>
        public void SetConnectionData(bool forceOverrideCommandLineArgs, string ipv4Address, ushort port, string listenAddress = null)
        {
            ConnectionData = new ConnectionAddressData { Address = ipv4Address, Port = port, ServerListenAddress = listenAddress };
        }

        internal bool StartServer(string scene)
        {
            Reset();
            HostScene = scene;
            try
            {
                var listener = new TcpListener(IPAddress.Parse(ConnectionData.ServerListenAddress ?? ConnectionData.Address), ConnectionData.Port);
                listener.Start();
                _listener = listener;
            }
            catch (Exception e) when (e is SocketException or FormatException)
            {
                Debug.LogWarning("Server failed to bind: " + e.Message);
                return false;
            }
            BoundPort = (ushort)((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Accept(_listener, _events);
            return true;
        }

        async Task Accept(TcpListener listener, ConcurrentQueue<Event> events)
        {
            try { while (true) _ = Serve(await listener.AcceptTcpClientAsync(), events); }
            catch (Exception) { }   // the listener was stopped
        }

        async Task Serve(TcpClient c, ConcurrentQueue<Event> events)
        {
            ulong id = 0;
            try
            {
                Tune(c);
                var reader = new StreamReader(c.GetStream(), Encoding.UTF8);
                if (await reader.ReadLineAsync() != "join") { c.Close(); return; }
                id = (ulong)Interlocked.Increment(ref _lastClientId);
                Write(c, "accept " + id + " " + HostScene);
                _peers[id] = c;
                events.Enqueue(new Event(EventKind.Joined, id, null));
                while (await reader.ReadLineAsync() != null) { }
            }
            catch (Exception) { }
            // Gone by itself (not disconnected by the server).
            if (id != 0 && _peers.TryRemove(id, out _)) events.Enqueue(new Event(EventKind.Left, id, null));
            c.Close();
        }

        internal bool StartClient()
        {
            Reset();
            if (!IPAddress.TryParse(ConnectionData.Address, out _)) return false;
            _connecting = true;
            _connectStart = Time.unscaledTime;
            return true;
        }

        async Task Connect(ConcurrentQueue<Event> events, CancellationToken stop)
        {
            var c = new TcpClient();
            try
            {
                await c.ConnectAsync(IPAddress.Parse(ConnectionData.Address), ConnectionData.Port, stop);
                Tune(c);
                Write(c, "join");
                var reader = new StreamReader(c.GetStream(), Encoding.UTF8);
                var answer = (await reader.ReadLineAsync(stop))?.Split(' ');
                if (answer == null || answer[0] != "accept" || stop.IsCancellationRequested) { c.Close(); return; }
                _peers[NetworkManager.ServerClientId] = c;
                _accepted = true;
                events.Enqueue(new Event(EventKind.Accepted, ulong.Parse(answer[1]), answer.Length > 2 ? answer[2] : ""));
                string line;
                while ((line = await reader.ReadLineAsync(stop)) != null)
                    if (line.StartsWith("scene ")) events.Enqueue(new Event(EventKind.Scene, 0, line.Substring(6)));
                events.Enqueue(new Event(EventKind.Lost, 0, null));
            }
            catch (Exception)
            {
                if (_accepted && !stop.IsCancellationRequested) events.Enqueue(new Event(EventKind.Lost, 0, null));
            }
            c.Close();
        }

        /// <summary>Per frame: a connecting client tries again each ConnectTimeoutMS, and gives up after the last try.</summary>
        internal void Poll()
        {
            if (!_connecting) return;
            if (_accepted) { _connecting = false; return; }
            float ms = (Time.unscaledTime - _connectStart) * 1000f;
            if (ms >= (float)ConnectTimeoutMS * MaxConnectAttempts)
            {
                _connecting = false;
                _cts.Cancel();
                _events.Enqueue(new Event(EventKind.Lost, 0, null));
            }
            else if ((_attempt == null || _attempt.IsCompleted) && ms >= (float)_attempts * ConnectTimeoutMS)
            {
                _attempts++;
                _attempt = Connect(_events, _cts.Token);
            }
        }

        internal bool TryNext(out Event e) => _events.TryDequeue(out e);

        internal void SendToAll(string line)
        {
            foreach (var c in _peers.Values) Write(c, line);
        }

        internal void Disconnect(ulong clientId)
        {
            if (_peers.TryRemove(clientId, out var c)) c.Close();
        }

        internal void Shutdown() => Reset();

        // Closes whatever the last session left open and starts afresh.
        void Reset()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            _listener?.Stop();
            _listener = null;
            foreach (var c in _peers.Values) c.Close();
            _peers.Clear();
            _events = new ConcurrentQueue<Event>();
            _connecting = _accepted = false;
            _attempts = 0;
            _attempt = null;
            BoundPort = 0;
        }

        void OnDestroy() => Reset();

        static void Tune(TcpClient c)
        {
            c.NoDelay = true;
            // A peer that stops answering is noticed within seconds.
            c.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            c.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, 2);
            c.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, 1);
            c.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, 3);
        }

        static void Write(TcpClient c, string line)
        {
            var bytes = Encoding.UTF8.GetBytes(line + "\n");
            try { lock (c) c.GetStream().Write(bytes, 0, bytes.Length); }
            catch (Exception) { }   // a closed peer is noticed by its reader
        }
    }
}
