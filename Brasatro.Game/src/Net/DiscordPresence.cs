using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Arata in Discord ca jocul e pornit si daca esti in meniu sau in brutarie.
    ///
    /// Discord asculta pe un Named Pipe local (discord-ipc-N), nu pe un socket
    /// TCP obisnuit.
    ///
    /// Fara Discord pornit, jocul merge la fel: conexiunea se reincearca
    /// periodic, pe un fir separat. In modul batch sau fara id de aplicatie in
    /// Resources nu se porneste deloc.
    /// </summary>
    public sealed class DiscordPresence : MonoBehaviour
    {
        /// <summary>
        /// Opcodes of the Discord IPC frame header: 0 opens the connection with the client id, 1
        /// carries a command.
        /// </summary>
        const int OpHandshake = 0;
        const int OpFrame = 1;
        /// <summary>
        /// Pause between connection attempts; Run sleeps in 100 ms steps, so 15 s is 150 steps and
        /// a stop request is seen within a tenth of a second.
        /// </summary>
        const int RetrySeconds = 15;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Batch mode has no player to show, so no thread or object is created.
            if (Application.isBatchMode) return;
            var asset = UnityEngine.Resources.Load<TextAsset>("DiscordAppId");
            var appId = asset != null ? asset.text.Trim() : "";
            // An empty or missing id means the feature is off; nothing is created.
            if (appId.Length == 0) return;                // nu e configurat
            var go = new GameObject("DiscordPresence");
            // Kept across scene loads so the worker thread and the start time survive every scene
            // change.
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<DiscordPresence>()._appId = appId;
        }

        string _appId;
        Thread _worker;
        volatile bool _stop;
        /// <summary>
        /// Written by Update on the main thread and read by the worker thread; volatile makes the
        /// new text visible without a lock.
        /// </summary>
        volatile string _details = "In meniu";
        /// <summary>
        /// Fixed once, so the elapsed time shown in Discord counts from game start and does not
        /// reset on every update.
        /// </summary>
        readonly long _start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        void Start()
        {
            _worker = new Thread(Run) { IsBackground = true, Name = "DiscordPresence" };
            _worker.Start();
        }

        void Update()
        {
            // scena "Menu" inseamna in meniu; tot restul e in brutarie
            _details = SceneManager.GetActiveScene().name.Contains("Menu")
                ? "In meniu"
                : "In brutarie";
        }

        /// <summary>
        /// Only signals the worker; it exits on its next check, at most about 100 ms later, or ends
        /// with the process because it is a background thread.
        /// </summary>
        void OnDestroy() => _stop = true;

        // --- Pe firul de executie lateral: nu blocheaza jocul ---

        void Run()
        {
            while (!_stop)
            {
                // Any failure, such as Discord closing or a bad frame, ends this session only; the
                // loop waits and reconnects.
                try { Session(); }
                catch (Exception) { /* Discord a cazut sau nu e pornit */ }
                for (var i = 0; i < RetrySeconds * 10 && !_stop; i++) Thread.Sleep(100);
            }
        }

        void Session()
        {
            using var pipe = Connect();
            if (pipe == null) return;                 // Discord nu rula

            // The handshake must go first; Discord answers with a frame that must be read before
            // any command.
            Send(pipe, OpHandshake, "{\"v\":1,\"client_id\":\"" + Escape(_appId) + "\"}");
            ReadFrame(pipe);

            while (!_stop && pipe.IsConnected)
            {
                Send(pipe, OpFrame, ActivityJson(_details));
                // Each reply is read so the pipe buffer never fills up, even though its content is
                // ignored.
                ReadFrame(pipe);                      // raspunsul de la Discord
                // The activity is resent every 15 s (150 x 100 ms), so a scene change shows up
                // with at most that delay.
                for (var i = 0; i < 150 && !_stop; i++) Thread.Sleep(100);
            }
        }

        static NamedPipeClientStream Connect()
        {
            // Discord may listen on any of discord-ipc-0 through discord-ipc-9; the first that
            // accepts within 200 ms is used.
            for (var i = 0; i < 10; i++)
            {
                var p = new NamedPipeClientStream(".", "discord-ipc-" + i,
                    PipeDirection.InOut);
                // A pipe that fails to connect is disposed here; only the connected one is
                // returned to the caller.
                try { p.Connect(200); return p; }
                catch (Exception) { p.Dispose(); }
            }
            return null;
        }

        // Imaginea "logo" se pune in Discord Developer Portal la
        // Rich Presence > Art Assets; pana atunci apare doar textul.
        string ActivityJson(string details)
        {
            // The pid ties the activity to this process, so Discord clears it when the game exits.
            var pid = Process.GetCurrentProcess().Id;
            return
                "{\"cmd\":\"SET_ACTIVITY\",\"nonce\":\"" + Guid.NewGuid().ToString("N") + "\"," +
                "\"args\":{\"pid\":" + pid + ",\"activity\":{" +
                    "\"details\":\"" + Escape(details) + "\"," +
                    "\"state\":\"Brutarie in co-op\"," +
                    "\"timestamps\":{\"start\":" + _start + "}," +
                    "\"assets\":{\"large_image\":\"logo\",\"large_text\":\"Bread Panic\"}" +
                "}}}";
        }

        /// Cadru cu antet de 8 octeti: opcodul apoi lungimea, amandoua Int32,
        /// urmat de JSON-ul in UTF-8.
        static void Send(Stream s, int op, string json)
        {
            var payload = Encoding.UTF8.GetBytes(json);
            var frame = new byte[8 + payload.Length];
            // BitConverter uses machine byte order, which is little-endian on the platforms Unity
            // targets, as the Discord frame requires.
            BitConverter.GetBytes(op).CopyTo(frame, 0);
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 4);
            payload.CopyTo(frame, 8);
            s.Write(frame, 0, frame.Length);
            s.Flush();
        }

        static void ReadFrame(Stream s)
        {
            var header = new byte[8];
            ReadExact(s, header, 8);
            var len = BitConverter.ToInt32(header, 4);
            // Caps a reply at 1 MiB (1 << 20 = 1048576 bytes), so a corrupt length cannot allocate
            // an unbounded buffer.
            if (len < 0 || len > 1 << 20) throw new IOException("cadru Discord invalid");
            var body = new byte[len];
            ReadExact(s, body, len);
        }

        static void ReadExact(Stream s, byte[] buf, int count)
        {
            var total = 0;
            // Read may return fewer bytes than asked; looping until count is reached keeps frame
            // boundaries aligned.
            while (total < count)
            {
                var n = s.Read(buf, total, count - total);
                if (n <= 0) throw new EndOfStreamException();
                total += n;
            }
        }

        /// <summary>
        /// Only backslash and quote are escaped; that covers the fixed texts and the app id used
        /// here.
        /// </summary>
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
