/*
 * Plays a scripted two-process multiplayer run, chosen by the word after -autoplay, and quits with
 * exit code 0 on a pass or 1 on a failure. Boot creates a persistent AutoPlay object after the
 * first scene loads, and Start picks a host or client coroutine by that role word. Each scenario
 * is a chain of Wait steps: each step polls a condition, logs its step name, and on timeout sets
 * the shared _failed flag so the scenario returns early. The host and client processes meet only
 * through networked state, so each side waits for what the other has done rather than for a fixed
 * schedule. Audio stays cut for the whole run, and Watchdog fails any run still going after 300
 * seconds.
 */
using System;
using System.Collections;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Combat;
using Brasatro.Game.Customers;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Brasatro.Game.Voice;
using Brasatro.Game.World;
using Unity.Netcode;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Test-only: plays a scripted run on both sides, no keyboard, then quits
    /// with the result. Started when the build is run with -autoplay &lt;role&gt;.
    /// </summary>
    public sealed class AutoPlay : MonoBehaviour
    {
        /// <summary>
        /// The port both local roles share: the host listens on it and the client joins it at
        /// LocalAddress.ThisPc, so both processes run on one machine.
        /// </summary>
        public const ushort Port = 7781;

        /// <summary>
        /// The word after -autoplay. It is null when only -mute was given; Start then runs no
        /// scenario, but LateUpdate still keeps the audio cut.
        /// </summary>
        private string _role;
        /// <summary>
        /// Set by any failed step and never cleared, so one failure makes the whole run fail. Every
        /// scenario checks it after each Wait and stops, and Start turns it into FAIL and exit code
        /// 1.
        /// </summary>
        private bool _failed;
        /// <summary>
        /// Set only by HostWatchesCart, once it has seen the client carry the cart at least 1.5 m.
        /// Host reads it after the client has left, and if it is still false the run fails.
        /// </summary>
        private bool _cartSeen;

        /// <summary>
        /// The name the host asks for; the client's SeesName step must find exactly this text, both
        /// in the synced name and on the name tag.
        /// </summary>
        private const string HostName = "Gazda Ion";
        /// <summary>
        /// A raw name with spaces around it and markup inside. The host expects PlayerNames.Clean
        /// of it, so the step passes only if the name reaches the host already cleaned.
        /// </summary>
        private const string ClientRawName = "  <b>Clientul</b> Rău  ";

        // The spot the client waits at for the host's punch.
        private static readonly Vector3 BrawlSpot = new Vector3(4.2f, 0.05f, 1.2f);

        // Where the host stands to set the oven down again.
        private static readonly Vector3 OvenDropFrom = new Vector3(5.6f, 0.05f, 2.6f);

        /// <summary>
        /// Runs once after the first scene has loaded, so the scene needs no object for AutoPlay to
        /// start.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Boot()
        {
            string[] args = Environment.GetCommandLineArgs();
            // For the arguments "game -autoplay host", i is 1 and the role is args[2], "host". If
            // -autoplay is the last argument, play is false and its role is ignored.
            int i = Array.IndexOf(args, "-autoplay");
            bool play = i >= 0 && i + 1 < args.Length;
            bool mute = Array.IndexOf(args, "-mute") >= 0;
            // With neither flag this is a normal run and no AutoPlay object is made.
            if (!play && !mute) return;

            var go = new GameObject("AutoPlay");
            // Kept across scene loads, so the running coroutines survive the move to BakeryBig.
            DontDestroyOnLoad(go);
            go.AddComponent<AutoPlay>()._role = play ? args[i + 1] : null;

            // A bad run shouts through this bakery; speech cannot be checked by
            // a script, so it is cut off before anything reaches the net.
            VoiceChat.TestMute = true;
            // Both the listener volume and its pause are set here; LateUpdate then repeats them
            // every frame.
            AudioListener.volume = 0;
            AudioListener.pause = true;
            Debug.Log("AUDIO MUTED (test)");
        }

        /// <summary>
        /// With two bakers, the one spawned PlayerName the local side does not own belongs to the
        /// other baker. It searches the scene on each call, and SeesName calls it several times per
        /// poll.
        /// </summary>
        private static PlayerName OtherName() => FindObjectsByType<PlayerName>(FindObjectsSortMode.None)
            .FirstOrDefault(p => p.IsSpawned && !p.IsOwner);

        /// <summary>
        /// Unlike OtherName, this does not check IsSpawned; the first PlayerVoice not owned locally
        /// is taken.
        /// </summary>
        private static PlayerVoice OtherVoice() => FindObjectsByType<PlayerVoice>(FindObjectsSortMode.None)
            .FirstOrDefault(v => !v.IsOwner);

        // Muting is part of the test: a bad run would otherwise scream through
        // this bakery. Some player scripts put the volume back every frame, so
        // it is re-cut in LateUpdate, after everything that could raise it.
        private void LateUpdate()
        {
            // This also runs in a mute-only session, because the component exists whenever either
            // flag was given.
            AudioListener.volume = 0;
            AudioListener.pause = true;
        }

        private IEnumerator Start()
        {
            // A mute-only session runs no scenario and never quits on its own.
            if (_role == null) yield break;

            // This run must not save over the real positions.
            ProgressStore.Enabled = false;
            // The volume is cut once more, and one frame passes before any session is started.
            AudioListener.volume = 0;
            yield return null;

            // Runs alongside the scenario and is never stopped. A scenario that ends normally
            // quits the process first, so the watchdog only fires on a hung run.
            StartCoroutine(Watchdog());

            // Roles come in host/client pairs that must be started together. The relay voice roles
            // reuse the voice coroutines with relay set to true, and any word not listed, "client"
            // included, runs Client().
            yield return _role == "host" ? Host() : _role == "movehost" ? MoveHost()
                : _role == "moveclient" ? MoveClient()
                : _role == "voicehost" ? VoiceHost(false)
                : _role == "voiceclient" ? VoiceClient(false)
                : _role == "voicerelayhost" ? VoiceHost(true)
                : _role == "voicerelayclient" ? VoiceClient(true)
                : _role == "hosehost" ? HoseHost()
                : _role == "hoseclient" ? HoseClient()
                : _role == "namehost" ? NameHost()
                : _role == "nameclient" ? NameClient()
                : Client();

            // The single PASS or FAIL line for this process. The exit code below carries the same
            // result, for whatever started the build.
            Log(_failed ? _role + " FAIL" : _role + " PASS");
            yield return new WaitForSecondsRealtime(1f);
            Application.Quit(_failed ? 1 : 0);
        }

        private IEnumerator Watchdog()
        {
            // Uses real time, so a changed time scale cannot stretch or shrink the limit.
            yield return new WaitForSecondsRealtime(300f);
            Log(_role + " FAIL (watchdog: no result after 300 s)");
            Application.Quit(1);
        }

        private static void Log(string message) => Debug.Log("AUTOPLAY " + message);

        /// <summary>
        /// Checks done() before it counts any time, so a step that is already true logs and returns
        /// in the same frame without yielding. Between checks it waits a frame and adds unscaled
        /// frame time, and it gives up only once the total passes seconds. For a 10 s limit at 60
        /// fps, that is about 600 polls. On a timeout it sets _failed and returns without throwing,
        /// so the caller must test _failed itself.
        /// </summary>
        private IEnumerator Wait(Func<bool> done, float seconds, string step)
        {
            var t = 0f;
            while (!done())
            {
                if (t > seconds)
                {
                    _failed = true;
                    Log("timeout: " + step);
                    yield break;
                }
                yield return null;
                t += Time.unscaledDeltaTime;
            }
            Log(step);
        }

        // ------------------------------------------------------------------

        private IEnumerator Host()
        {
            ProgressStore.Enabled = false;
            GameSession.HostLocal(Port);
            NetworkManager nm = NetworkManager.Singleton;

            // The host's own baker exists once the local PlayerObject is set.
            yield return Wait(() => nm.LocalClient.PlayerObject != null, 30f, "host ready");
            if (_failed) yield break;

            // ConnectedClientsIds includes the host itself, so a count of 2 means exactly one
            // client has joined.
            yield return Wait(() => nm.ConnectedClientsIds.Count == 2, 60f,
                "host sees client");
            if (_failed) yield break;

            // The one id that is not the server's is the client's id, used for every later check
            // on what he holds.
            ulong client = nm.ConnectedClientsIds.First(id => id != NetworkManager.ServerClientId);
            // Runs in parallel because the client's cart walk comes much later in his script,
            // while this coroutine is still busy with the delivery, the customer and the oven.
            StartCoroutine(HostWatchesCart(client));

            // ShiftManager.Instance can still be null right after hosting, so it is tested before
            // Delivered is read.
            yield return Wait(() => ShiftManager.Instance != null
                && ShiftManager.Instance.Delivered.Value >= 1, 90f,
                "host sees the client's baguette delivered");
            if (_failed) yield break;

            // A baguette on the shelf and a customer sent in to buy it.
            ShopShelf shelf = FindFirstObjectByType<ShopShelf>();
            CustomerSpawner spawner = CustomerSpawner.Instance;
            if (shelf == null || spawner == null
                || !shelf.Slots.ServerPut(DoughState.Baked, false) || !spawner.ServerSend())
            {
                _failed = true;
                Log("host could not send a customer");
                yield break;
            }
            Log("host sent a customer");

            // Any customer in Customer.All that has bought ends this wait.
            yield return Wait(() => Customer.All.Any(c => c.Bought), 60f, "host customer bought");
            if (_failed) yield break;

            // This waits for the client's second flour bag, which he takes after the customer has
            // bought. The ?. chain reads a missing hand or item as null, which never equals Flour,
            // so the wait simply goes on.
            yield return Wait(() => PlayerHands.ForClient(client)?.ActiveItem?.Dough.Value
                == DoughState.Flour, 30f, "host sees client holding flour");
            if (_failed) yield break;

            // The client stands at BrawlSpot by this time; this coroutine waits for him there
            // before moving the oven and punching him.
            yield return HostMovesOvenAndPunches(nm, client);
            if (_failed) yield break;

            // A count of 1 means only the host is left.
            yield return Wait(() => nm.ConnectedClientsIds.Count == 1, 60f,
                "host saw client leave");
            if (_failed) yield break;
            // One more frame passes before the host checks what the departed client was holding.
            yield return null;

            // If HostWatchesCart timed out or is still waiting, _cartSeen is false here, so the
            // run fails either way.
            if (!_cartSeen)
            {
                _failed = true;
                Log("host never saw the client move the cart");
            }

            // Whatever the client held has to be let go once he is gone.
            int held = FindObjectsByType<NetworkItem>(FindObjectsSortMode.None)
                .Count(i => i.HolderId.Value == client);
            if (held > 0)
            {
                _failed = true;
                Log("items still held by the client: " + held);
            }
            else
            {
                Log("host items released");
            }
        }

        private IEnumerator MoveHost()
        {
            ProgressStore.Enabled = false;
            GameSession.HostLocal(Port);
            NetworkManager nm = NetworkManager.Singleton;

            // This role also needs ShiftManager, because the move-on below is made through it.
            yield return Wait(() => nm.LocalClient.PlayerObject != null
                                 && ShiftManager.Instance != null, 30f, "host ready in Bakery");
            if (_failed) yield break;

            yield return Wait(() => nm.ConnectedClientsIds.Count == 2, 60f,
                "host sees client");
            if (_failed) yield break;

            ulong client = nm.ConnectedClientsIds.First(id => id != NetworkManager.ServerClientId);
            // The indexer is used only because the id was just read from ConnectedClientsIds.
            yield return Wait(() => nm.ConnectedClients[client].PlayerObject != null, 30f,
                "client baker spawned in the small bakery");
            if (_failed) yield break;

            // The host is given what the first level asks for and moves on,
            // taking the client's baker with him.
            yield return new WaitForSecondsRealtime(1f);

            // The progress is set to exactly the money and shifts that LevelTarget.For(1) asks
            // for. If ServerTryMoveOn still returns false, the run fails.
            var next = LevelTarget.For(1);
            ShiftManager.Instance.ServerUseProgress(new BakeryProgress
            {
                money = next.Money,
                shiftsWon = next.Shifts,
            });
            if (!ShiftManager.Instance.ServerTryMoveOn())
            {
                _failed = true;
                Log("move on refused");
                yield break;
            }
            Log("host pressed move on");

            // The new building is built while this one is being torn down, so
            // either scene can be the active one while the move is in flight.
            yield return Wait(() => SceneManager.GetActiveScene().name == "BakeryBig"
                && nm.LocalClient.PlayerObject != null
                && nm.LocalClient.PlayerObject.gameObject.scene.name == "BakeryBig", 40f,
                "host in BakeryBig");
            if (_failed) yield break;

            // The client's baker has to arrive in the new building too, not be
            // left behind in the old scene.
            yield return Wait(() => nm.ConnectedClients.TryGetValue(client, out NetworkClient c)
                && c.PlayerObject != null
                && c.PlayerObject.gameObject.scene.name == "BakeryBig", 40f,
                "host sees the client's baker in BakeryBig");
            if (_failed) yield break;

            // A single move from level 1 must end at level 2.
            if (ShiftManager.Instance.Level.Value != 2)
            {
                _failed = true;
                Log("level not 2 after the move");
                yield break;
            }

            // The client leaves when it is done.
            yield return Wait(() => nm.ConnectedClientsIds.Count == 1, 60f,
                "host saw client leave");
        }

        private IEnumerator MoveClient()
        {
            GameSession.JoinLocal(LocalAddress.ThisPc, Port);
            NetworkManager nm = NetworkManager.Singleton;

            // A FlourSack being found marks the bakery scene as loaded on this side as well as his
            // baker being spawned.
            yield return Wait(() => nm.LocalClient?.PlayerObject != null
                && FindFirstObjectByType<FlourSack>() != null, 30f,
                "client spawned in Bakery");
            if (_failed) yield break;

            // The screen saying the shift is won and the move is being made – it
            // is the whole point of showing it, so the test looks for it.
            yield return Wait(() => LevelTransition.IsShowing, 60f,
                "client sees the moving screen");
            if (_failed) yield break;
            // The title is only logged, not checked.
            Log("title: " + LevelTransition.Title);

            // Besides matching the host's checks, this waits until the synced level reaches 2 on
            // the client.
            yield return Wait(() => SceneManager.GetActiveScene().name == "BakeryBig"
                && nm.LocalClient.PlayerObject != null
                && nm.LocalClient.PlayerObject.gameObject.scene.name == "BakeryBig"
                && ShiftManager.Instance != null
                && ShiftManager.Instance.Level.Value == 2, 40f,
                "client moved to BakeryBig");
            if (_failed) yield break;

            // Settled: the new map is built after his baker, layout and all.
            yield return new WaitForSecondsRealtime(1f);

            // He must stand on one of the new building's start points.
            Vector3 baker = nm.LocalClient.PlayerObject.transform.position;
            var spots = FindFirstObjectByType<Brasatro.Game.Player.SpawnPoints>().transform;
            float dist = float.MaxValue;
            foreach (Transform t in spots) dist = Mathf.Min(dist, Vector3.Distance(baker, t.position));
            if (dist > 2f)
            {
                _failed = true;
                Log($"client baker not at a start point: {baker} ({dist:F1} m)");
                yield break;
            }
            // Two PlayerHands mean both bakers exist in the new building on this side.
            if (FindObjectsByType<PlayerHands>(FindObjectsSortMode.None).Length != 2)
            {
                _failed = true;
                Log("expected 2 bakers in the new building");
                yield break;
            }
            // The size of the new order is only logged.
            Log($"client at start ({dist:F2} m), 2 bakers, order {ShiftManager.Instance.Required.Value} items");

            // Let the host tear the old scene down while this client is up.
            yield return new WaitForSecondsRealtime(2f);
        }

        // ------------------------------------------------------------------
        // Names.

        private IEnumerator NameHost()
        {
            // The name is set before the session is started, so the host's baker carries it from
            // its first spawn.
            PlayerName.Override = HostName;
            GameSession.HostLocal(Port);
            NetworkManager nm = NetworkManager.Singleton;

            yield return Wait(() => nm.LocalClient.PlayerObject != null, 30f, "host ready");
            if (_failed) yield break;

            // The client's name arrives cleaned of markup and spaces.
            yield return SeesName(PlayerNames.Clean(ClientRawName), "host");
            if (_failed) yield break;

            yield return Wait(() => nm.ConnectedClientsIds.Count == 1, 60f,
                "host saw client leave");
        }

        private IEnumerator NameClient()
        {
            // The client asks for the raw name, and the host checks what arrives.
            PlayerName.Override = ClientRawName;
            GameSession.JoinLocal(LocalAddress.ThisPc, Port);
            NetworkManager nm = NetworkManager.Singleton;

            yield return Wait(() => nm.LocalClient?.PlayerObject != null, 30f, "client ready");
            if (_failed) yield break;

            // _failed is not checked here: the client still leaves, so the host's wait for him to
            // go can end, and Start reports the failure.
            yield return SeesName(HostName, "client");
            yield return new WaitForSecondsRealtime(1f);
            // The host's final wait depends on this leave bringing its client count back to 1.
            GameSession.Leave();
        }

        /// <summary>
        /// Passes only when the other baker's synced name and the text on its tag both equal
        /// expected; a null Tag counts as a hidden tag and keeps the wait going.
        /// </summary>
        private IEnumerator SeesName(string expected, string who)
        {
            yield return Wait(() => OtherName() != null
                && OtherName().Name.Value.ToString() == expected
                && OtherName().Tag != null
                && OtherName().Tag.text == expected, 30f, who + " sees the other name");
            if (_failed)
            {
                // On a timeout it logs what, if anything, was seen, so the difference shows up in
                // the log.
                PlayerName other = OtherName();
                Log(who + " saw: " + (other == null ? "no player" : "'" + other.Name.Value.ToString() + "'"));
                yield break;
            }

            // A baker's own name tag stays hidden from himself.
            PlayerName own = NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<PlayerName>();
            Log(who + " name tag: '" + OtherName().Tag.text + "' (own tag "
                + (own.Tag == null ? "hidden" : "SHOWN") + ", my name '" + own.Name.Value.ToString() + "')");
            // A shown own tag fails the run, but only after the log line above has been written.
            if (own.Tag != null) _failed = true;
        }

        // ------------------------------------------------------------------
        // Voice.

        private static string CodeFile =>
            System.IO.Path.Combine(Application.temporaryCachePath, "autoplay-voice-code.txt");

        /// <summary>
        /// With relay set, the host starts a relay session through HostAsync, whose result is the
        /// join code. Otherwise it hosts on the local port. Both paths then run the shared
        /// VoiceBothWays checks.
        /// </summary>
        private IEnumerator VoiceHost(bool relay)
        {
            NetworkManager nm = NetworkManager.Singleton;

            // A code file left from the last run must not send the client to
            // that room.
            if (relay)
            {
                // A failed delete, for example because there is no file, is ignored.
                try { System.IO.File.Delete(CodeFile); } catch { }
                var host = GameSession.HostAsync();
                // The task is polled through Wait rather than awaited, so its timeout and _failed
                // apply to it too.
                yield return Wait(() => host.IsCompleted, 60f, "voice host relay session");
                if (_failed) yield break;
                // A faulted task fails the run with the innermost exception's message.
                if (host.IsFaulted)
                {
                    _failed = true;
                    Log("relay host failed: " + host.Exception?.GetBaseException().Message);
                    yield break;
                }
                // The code is written only after the session is up; the client waits for this
                // file.
                System.IO.File.WriteAllText(CodeFile, host.Result);
                Log("voice host code " + host.Result);
            }
            else
            {
                GameSession.HostLocal(Port);
            }

            yield return Wait(() => nm.LocalClient.PlayerObject != null, 30f, "voice host ready");
            if (_failed) yield break;

            yield return Wait(() => nm.ConnectedClientsIds.Count == 2, 90f, "voice host sees client");
            if (_failed) yield break;

            // _failed is not checked after this; the host still waits for the client to leave, and
            // Start reports any failure.
            yield return VoiceBothWays(nm);

            // The client asks to leave when he is done.
            yield return Wait(() => nm.ConnectedClientsIds.Count == 1, 60f, "voice host saw client leave");
        }

        private IEnumerator VoiceClient(bool relay)
        {
            NetworkManager nm = NetworkManager.Singleton;

            if (relay)
            {
                // Only a non-empty file written no earlier than 30 s before the client began
                // waiting is accepted. A file written 20 s before counts, one written 40 s before
                // does not.
                var since = System.DateTime.Now;
                yield return Wait(() => System.IO.File.Exists(CodeFile)
                    && System.IO.File.GetLastWriteTime(CodeFile) >= since.AddSeconds(-30)
                    && System.IO.File.ReadAllText(CodeFile).Trim().Length > 0, 90f,
                    "voice client got the code");
                if (_failed) yield break;
                // The file is read again here, after the check has passed.
                var join = GameSession.JoinAsync(System.IO.File.ReadAllText(CodeFile));
                yield return Wait(() => join.IsCompleted, 60f, "voice client joined relay session");
                if (_failed) yield break;
                // A faulted join fails the run with the innermost exception's message.
                if (join.IsFaulted)
                {
                    _failed = true;
                    Log("relay join failed: " + join.Exception?.GetBaseException().Message);
                    yield break;
                }
            }
            else
            {
                GameSession.JoinLocal(LocalAddress.ThisPc, Port);
            }
            yield return Wait(() => nm.LocalClient?.PlayerObject != null, 40f, "voice client spawned");
            if (_failed) yield break;

            // Two PlayerVoice objects mean both bakers are present on this side.
            yield return Wait(() => FindObjectsByType<PlayerVoice>(FindObjectsSortMode.None).Length == 2, 30f,
                "voice client sees 2 bakers");
            if (_failed) yield break;

            yield return VoiceBothWays(nm);
        }

        /// <summary>
        /// Both ends run the same checks. Each end must join a Vivox channel and must have a UGS id
        /// different from the other baker's. It must then see the other end as a participant in
        /// that channel, have that voice attached under the other baker, and have mic and output
        /// both muted.
        /// </summary>
        private IEnumerator VoiceBothWays(NetworkManager nm)
        {
            yield return Wait(() => VoiceChat.InChannel, 60f, "voice in a Vivox channel");
            if (_failed) yield break;

            // The channel this end is in; the other end has to show up in it.
            var vivox = VivoxService.Instance;
            // The first key of the active channels; the log and the participant lookup below both
            // use this one channel.
            string channel = vivox.ActiveChannels.Keys.FirstOrDefault();
            var local = nm.LocalClient.PlayerObject.GetComponent<PlayerVoice>();
            // relay is true whenever GameSession.Current is set. hostRoom comes from the
            // PlayerVoice owned by the server id, for comparison with this end's room.
            Log($"voice channel {channel} relay={GameSession.Current != null} "
                + $"room={local.VoiceRoom.Value} hostRoom={FindObjectsByType<PlayerVoice>(FindObjectsSortMode.None).First(v => v.OwnerClientId == NetworkManager.ServerClientId).VoiceRoom.Value}");

            // Both ends are told apart by their UGS player id.
            Log($"voice me ugs={Unity.Services.Authentication.AuthenticationService.Instance.PlayerId} profile={Unity.Services.Authentication.AuthenticationService.Instance.Profile}");
            // Waits until the other baker's synced UGS id is non-empty.
            yield return Wait(() => OtherVoice() != null && OtherVoice().UgsPlayerId.Value.Length > 0, 60f,
                "voice other baker announced its UGS id");
            if (_failed) yield break;
            // FixedString gets boxed by Equals before `==` is looked at, so it is
            // compared through string rather than against one.
            string otherId = OtherVoice().UgsPlayerId.Value.ToString();
            Log($"voice other ugs={otherId}");
            // Two processes signed in as one UGS player could not be told apart as participants,
            // so that fails the run.
            if (otherId == Unity.Services.Authentication.AuthenticationService.Instance.PlayerId)
            {
                _failed = true;
                Log("voice: same UGS player on both sides");
                yield break;
            }

            VivoxParticipant remote = null;
            // The lambda looks up the channel and then searches it for a participant that is not
            // this end and whose PlayerId matches otherId, storing that participant in remote as
            // it goes.
            yield return Wait(() =>
                vivox.ActiveChannels.TryGetValue(channel, out var participants)
                && (remote = participants.FirstOrDefault(p => !p.IsSelf && p.PlayerId == otherId)) != null,
                60f, "voice sees the other player as a Vivox participant");
            if (_failed) yield break;
            // Lists every participant with its audio and mute flags.
            foreach (var p in vivox.ActiveChannels[channel])
                Log($"voice participant {p.PlayerId} self={p.IsSelf} inAudio={p.IsInAudio} muted={p.IsMuted}");

            // The other's voice is played from their baker's head.
            yield return Wait(() => OtherVoice().GetComponentInChildren<VoiceSpeaker>() != null, 30f,
                "voice of the other attached to their baker's head");
            if (_failed) yield break;

            // Muted for the test, like the audio.
            Log($"voice mic muted={vivox.IsInputDeviceMuted} output muted={vivox.IsOutputDeviceMuted}");
            // Either device unmuted fails the run, but the three-second wait below still runs.
            if (!vivox.IsInputDeviceMuted || !vivox.IsOutputDeviceMuted)
            {
                _failed = true;
                Log("voice: test audio not muted");
            }

            yield return new WaitForSecondsRealtime(3f);
        }

        // ------------------------------------------------------------------
        // Helpers.

        /// <summary>Holds the use button on a station for a little over three seconds.</summary>
        private static IEnumerator Hold(PlayerHands hands, Station station)
        {
            // Repeats the hold request every frame until 3.6 s of unscaled time have passed, as a
            // held button would; at 60 fps that is about 216 requests.
            var t = 0f;
            while (t < 3.6f)
            {
                hands.RequestHold(station);
                yield return null;
                t += Time.unscaledDeltaTime;
            }
        }

        /// <summary>
        /// Puts the baker just in front of a station, on the side facing the
        /// middle of the room, looking at it.
        /// </summary>
        private static IEnumerator GoTo(PlayerMotor motor, Component station)
        {
            // The baker stands on the station's side that faces the point (0, 0, 3.5). For a
            // station at the origin, away is (0, 0, 3.5), the stand point is (0, 0.05, 1.1) and
            // the baker faces -z, toward the station.
            var at = station.transform.position;
            var away = new Vector3(0f, 0f, 3.5f) - at;
            // Flattening away keeps the stand point on the station's level plane and the look
            // direction level.
            away.y = 0f;
            // A station within 0.1 m of that point has no usable direction, so Vector3.back is
            // used instead.
            if (away.sqrMagnitude < 0.01f) away = Vector3.back;
            var stand = at + away.normalized * 1.1f;
            stand.y = 0.05f;
            motor.TeleportTo(stand, Quaternion.LookRotation(-away));
            // The 0.4 s wait lets the teleport take effect before the caller's next request.
            yield return new WaitForSecondsRealtime(0.4f);
        }

        // ------------------------------------------------------------------

        private IEnumerator Client()
        {
            GameSession.JoinLocal(LocalAddress.ThisPc, Port);
            NetworkManager nm = NetworkManager.Singleton;

            yield return Wait(() => nm.LocalClient?.PlayerObject != null
                                 && FindFirstObjectByType<FlourSack>() != null, 30f,
                "client spawned");
            if (_failed) yield break;

            // Each station is looked up once and taken as the first one found. First throws if the
            // scene has no jug.
            PlayerMotor motor = nm.LocalClient.PlayerObject.GetComponent<PlayerMotor>();
            PlayerHands hands = nm.LocalClient.PlayerObject.GetComponent<PlayerHands>();
            FlourSack sack = FindFirstObjectByType<FlourSack>();
            Sink sink = FindFirstObjectByType<Sink>();
            Sifter sifter = FindFirstObjectByType<Sifter>();
            NetworkItem jug = FindObjectsByType<NetworkItem>(FindObjectsSortMode.None)
                .First(i => i.IsJug);
            KneadTable mixer = FindFirstObjectByType<KneadTable>();
            Oven oven = FindFirstObjectByType<Oven>();
            Counter counter = FindFirstObjectByType<Counter>();

            // Each station step below sends a request and then waits for the resulting networked
            // state, so a step only counts once the change is visible on this client.
            yield return GoTo(motor, sack);
            hands.RequestUse(sack);
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem.Dough.Value == DoughState.Flour, 10f, "client pickup ok");
            if (_failed) yield break;

            yield return GoTo(motor, sifter);
            hands.RequestUse(sifter);
            yield return Wait(() => sifter.Current == SifterState.Loaded, 10f,
                "client flour in sifter");
            if (_failed) yield break;

            yield return Hold(hands, sifter);
            yield return Wait(() => sifter.Current == SifterState.Done, 10f,
                "client sifted");
            if (_failed) yield break;

            // Take the sifted flour back out.
            hands.RequestUse(sifter);
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem.Dough.Value == DoughState.SiftedFlour, 10f,
                "client took sifted flour");
            if (_failed) yield break;

            yield return GoTo(motor, mixer);
            hands.RequestUse(mixer);
            // The sifted flour must show up as the Flour state of the mixer's bowl.
            yield return Wait(() => mixer.Bowl == BowlState.Flour, 10f,
                "client flour in bowl");
            if (_failed) yield break;

            yield return GoTo(motor, jug);
            // The jug is picked up directly rather than used.
            hands.RequestPickUp(jug);
            yield return Wait(() => hands.ActiveItem == jug, 10f, "client took the jug");
            if (_failed) yield break;

            yield return GoTo(motor, sink);
            hands.RequestUse(sink);
            // The jug's synced Water flag marks it as filled.
            yield return Wait(() => jug.Water.Value, 10f, "client filled the jug");
            if (_failed) yield break;

            yield return GoTo(motor, mixer);
            hands.RequestUse(mixer);
            // Both halves must hold: the bowl has moved to Mix and the jug is empty again, so the
            // water really went into the bowl.
            yield return Wait(() => mixer.Bowl == BowlState.Mix && !jug.Water.Value, 10f,
                "client water in bowl");
            if (_failed) yield break;

            yield return Hold(hands, mixer);
            yield return Wait(() => mixer.Bowl == BowlState.Kneaded, 10f, "client kneaded");
            if (_failed) yield break;

            // The dough only comes out into whatever the hands hold for it, and
            // the hands still hold the jug.
            hands.ActiveSlot.Value = 1;
            yield return new WaitForSecondsRealtime(0.2f);
            hands.RequestUse(mixer);
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem.Dough.Value == DoughState.Kneaded, 10f,
                "client took kneaded dough");
            if (_failed) yield break;

            yield return GoTo(motor, oven);
            hands.RequestUse(oven); // in
            // The oven's Hot flag is the sign that the dough went in.
            yield return Wait(() => oven.Hot.Value, 10f, "client oven in");
            if (_failed) yield break;

            // Baking gets up to 15 s, longer than the other station steps.
            yield return Wait(() => oven.Inside.Value == DoughState.Baked, 15f,
                "client baked");
            if (_failed) yield break;
            hands.RequestUse(oven); // out
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem.Dough.Value == DoughState.Baked, 10f,
                "client took baguette");
            if (_failed) yield break;

            yield return GoTo(motor, counter);
            hands.RequestUse(counter); // deliver
            // The host waits for Delivered to reach at least 1 at the same moment.
            yield return Wait(() => ShiftManager.Instance.Delivered.Value == 1, 10f,
                "client delivered");
            if (_failed) yield break;

            // The street door opens for a customer once there is bread; how far
            // it opened is noted while waiting for one to buy.
            var doorOpen = 0f;
            yield return Wait(() =>
            {
                var door = FindFirstObjectByType<ProximityDoor>();
                if (door != null) doorOpen = Mathf.Max(doorOpen, door.Open01);
                // Any customer whose HasBread flag is set ends the wait.
                return FindObjectsByType<Customer>(FindObjectsSortMode.None).Any(c => c.HasBread.Value);
            }, 70f, "client sees a customer buy a baguette");
            if (_failed) yield break;
            if (doorOpen < 0.8f)
            {
                _failed = true;
                Log($"street door did not open on the client ({doorOpen:F2})");
                yield break;
            }
            Log($"client saw the street door open ({doorOpen:F2})");

            // A second bag of flour, left on the work table to show it staying
            // there and being picked up again.
            yield return GoTo(motor, sack);
            hands.RequestUse(sack);
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem.Dough.Value == DoughState.Flour, 10f, "client second flour");
            if (_failed) yield break;

            // The table is found by its object name, and a ray cast straight down from 2 m above
            // its pivot, up to 3 m long, finds the top surface to place on.
            var work = GameObject.Find("Masa de lucru (decor)");
            if (work == null || !Physics.Raycast(work.transform.position + Vector3.up * 2f,
                Vector3.down, out var wHit, 3f))
            {
                _failed = true;
                Log("no work table");
                yield break;
            }
            yield return GoTo(motor, work.transform);
            // The bag is kept here, because ActiveItem becomes null once it is placed.
            var bag = hands.ActiveItem;
            hands.RequestPlace(wHit.point, motor.transform.eulerAngles.y);
            // The bag must be gone from the hands and no longer held by anyone.
            yield return Wait(() => hands.ActiveItem == null && !bag.IsHeld, 10f,
                "client placed flour on the table");
            if (_failed) yield break;

            // It must have landed on the table, not fallen through to the floor.
            yield return new WaitForSecondsRealtime(0.5f);
            // The bag must rest within 0.3 m of the hit point's height. A table top at 0.9 m and a
            // bag at 0.05 m are 0.85 m apart, which fails.
            if (Mathf.Abs(bag.transform.position.y - wHit.point.y) > 0.3f)
            {
                _failed = true;
                Log("bag not on the table: " + bag.transform.position);
                yield break;
            }
            hands.RequestPickUp(bag);
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem.Dough.Value == DoughState.Flour, 10f,
                "client picked the flour up from the table");
            if (_failed) yield break;

            // Pushed from where he stands, the cart has to move.
            var cart = FindFirstObjectByType<Cart>();
            yield return GoTo(motor, cart);
            var startCart = cart.transform.position;
            var toCart = cart.transform.position - motor.transform.position;
            toCart.y = 0f;
            for (var k = 0; k < 12; k++)
            {
                hands.RequestPushCart(cart, toCart.normalized);
                yield return new WaitForSecondsRealtime(0.1f);
            }
            // Any movement over 0.3 m from where the cart stood counts.
            yield return Wait(() =>
                Vector3.Distance(startCart, cart.transform.position) > 0.3f, 10f,
                "client sees the cart move");
            if (_failed) yield break;
            yield return new WaitForSecondsRealtime(1.5f);

            // Once it settles the cart must stay upright and still: no bouncing
            // and no drifting over a second of watching.
            var topY = float.MinValue;
            var botY = float.MaxValue;
            var atRest = cart.transform.position;
            for (float t = 0f; t < 1f; t += Time.unscaledDeltaTime)
            {
                botY = Mathf.Min(botY, cart.transform.position.y);
                topY = Mathf.Max(topY, cart.transform.position.y);
                yield return null;
            }
            var drift = Vector3.Distance(atRest, cart.transform.position);
            if (cart.Tipped.Value || cart.transform.up.y < 0.95f
                || topY - botY > 0.01f || drift > 0.05f)
            {
                _failed = true;
                Log($"cart unstable: tipped={cart.Tipped.Value} up={cart.transform.up.y:F2} " +
                    $"jitterY={topY - botY:F3} drift={drift:F3}");
                yield break;
            }
            Log($"client cart stable (jitterY {topY - botY:F4} m)");

            // _failed is checked after this, as after any other step.
            yield return ClientHoldsCart(hands, motor, cart);
            if (_failed) yield break;

            // Where the oven stood before the host moves it.
            var ovenStart = oven.transform.position;

            // Waits where the host will find him.
            motor.TeleportTo(BrawlSpot, Quaternion.LookRotation(Vector3.forward));
            Log("client at the brawl spot");

            var movable = oven.GetComponent<MovableStation>();
            // The oven counts as moved once it has been set down, not carried, more than 1 m from
            // where it started.
            yield return Wait(() => movable != null && !movable.IsCarried
                                    && Vector3.Distance(oven.transform.position, ovenStart) > 1f,
                60f, "client sees the oven moved");
            if (_failed) yield break;
            Log($"client oven at {oven.transform.position} (was {ovenStart})");

            // Then the host punches him.
            var rd = nm.LocalClient.PlayerObject.GetComponent<PlayerRagdoll>();
            // Waits for the host's punch to put this baker into ragdoll.
            yield return Wait(() => rd.IsDown, 60f, "client was punched and flies (ragdoll)");
            if (_failed) yield break;

            // How far from the brawl spot and how high the hips go while he is
            // down, for at most five seconds; failing to stand up fails the
            // Wait below.
            float flown = 0f, rise = 0f;
            // While down, for at most 5 s of unscaled time, it tracks the farthest flat distance
            // of the hips from BrawlSpot and their highest point.
            for (float s = 0f; rd.IsDown && s < 5f; s += Time.unscaledDeltaTime)
            {
                flown = Mathf.Max(flown, Vector3.Distance(
                    new Vector3(rd.Ragdoll.Hips.position.x, 0f, rd.Ragdoll.Hips.position.z),
                    new Vector3(BrawlSpot.x, 0f, BrawlSpot.z)));
                rise = Mathf.Max(rise, rd.Ragdoll.Hips.position.y);
                yield return null;
            }
            // He must both be up and back in the Animated phase within 10 s.
            yield return Wait(() => !rd.IsDown && rd.Phase == RagdollPhase.Animated, 10f,
                "client got back up");
            if (_failed) yield break;
            Log($"client flew {flown:F2} m, hips up to {rise:F2} m");
            // Under 1 m of flight fails the run, even though he got back up.
            if (flown < 1f)
            {
                _failed = true;
                Log("client did not fly far enough");
                yield break;
            }

            // He stays a moment before quitting.
            yield return new WaitForSecondsRealtime(2f);
        }

        // ------------------------------------------------------------------
        // Cart, client side.

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        /// <summary>
        /// The first of sixteen horizontal directions along which the cart can
        /// be walked `walk` metres away, keeping clear of the brawl spot and the
        /// oven drop spot. Walking forwards needs the lane ahead and the board
        /// behind free; failing that, the lane is taken backwards and has to be
        /// free for the walk plus the board.
        /// </summary>
        private static (Vector3 dir, bool backwards) CartLane(Cart cart, float walk)
        {
            // The casts start 0.9 m above the cart's pivot. boardRadius plus 0.2 gives 1.31 m,
            // which is the free length needed on the board's side.
            var origin = cart.transform.position + Vector3.up * 0.9f;
            const float boardRadius = 1.11f;
            // Pass 0 tries all directions for a forward walk before pass 1 tries any of them
            // backwards.
            for (var pass = 0; pass < 2; pass++)
            for (var k = 0; k < 16; k++)
            {
                // Each step turns the yaw by 22.5 degrees, so sixteen steps cover the full 360.
                var d = Quaternion.Euler(0f, k * 22.5f, 0f) * Vector3.forward;
                var end = cart.transform.position + d * walk;
                // The end point of the walk must be at least 1.2 m from BrawlSpot and 1.5 m from
                // OvenDropFrom, both measured flat.
                if (Vector3.Distance(Flat(end), Flat(BrawlSpot)) < 1.2f) continue;
                if (Vector3.Distance(Flat(end), Flat(OvenDropFrom)) < 1.5f) continue;
                if (pass == 0)
                {
                    // Forward, for a 2 m walk, needs 2.6 m clear ahead and 1.31 m clear behind.
                    if (LaneClear(origin, d, walk + 0.6f, cart)
                        && LaneClear(origin, -d, boardRadius + 0.2f, cart))
                        return (d, false);
                }
                else if (LaneClear(origin, d, walk + boardRadius + 0.2f, cart))
                    return (d, true);
            }
            // A zero direction tells the caller that no lane was free.
            return (Vector3.zero, false);
        }

        private static bool LaneClear(Vector3 from, Vector3 d, float distance, Cart cart)
        {
            // Casts a box with half extents (0.5, 0.6, 0.5), turned to face d, on every layer,
            // ignoring triggers.
            foreach (var hit in Physics.BoxCastAll(from, new Vector3(0.5f, 0.6f, 0.5f),
                         d, Quaternion.LookRotation(d), distance, ~0,
                         QueryTriggerInteraction.Ignore))
            {
                // Hits on the cart's own colliders do not block the lane.
                if (hit.collider.transform.IsChildOf(cart.transform)) continue;
                // Anything without a PlayerMotor among its parents blocks the lane; bakers do not.
                if (hit.collider.GetComponentInParent<PlayerMotor>() == null) return false;
            }
            return true;
        }

        /// <summary>
        /// The client pushes the cart, grabs it from a free lane, walks it two
        /// metres and lets go; the cart has to follow the pose the grip asks for.
        /// </summary>
        private IEnumerator ClientHoldsCart(PlayerHands hands, PlayerMotor motor, Cart cart)
        {
            // The active slot is saved and put back at the end. Slot 2 is used while the cart is
            // handled.
            var slot = hands.ActiveSlot.Value;
            hands.ActiveSlot.Value = 2;
            // Eight pushes toward (4, 0, 0.5) on the floor plane, then 1.5 s to settle, before a
            // lane is searched for.
            var outDir = Flat(new Vector3(4f, 0f, 0.5f) - cart.transform.position).normalized;
            for (var i = 0; i < 8; i++)
            {
                hands.RequestPushCart(cart, outDir);
                yield return new WaitForSecondsRealtime(0.1f);
            }
            yield return new WaitForSecondsRealtime(1.5f);

            var (d, back) = CartLane(cart, 2f);
            if (d == Vector3.zero)
            {
                _failed = true;
                Log($"no free lane for the cart at {cart.transform.position}");
                yield break;
            }
            // Backwards, the client faces against d and walks along d. He stands 0.76 m behind the
            // cart along the way he faces.
            var face = back ? -d : d;
            var at = cart.transform.position - face * 0.76f;
            motor.TeleportTo(new Vector3(at.x, 0.05f, at.z), Quaternion.LookRotation(face));
            Log($"client takes the cart {(back ? "backwards" : "forwards")} along {d}");
            yield return new WaitForSecondsRealtime(0.4f);

            var carrier = motor.GetComponent<StationCarrier>();
            carrier.RequestGrabCart(cart);
            // The grab counts once the cart's synced Holder is this client's id.
            yield return Wait(() => cart.Holder.Value == NetworkManager.Singleton.LocalClientId,
                5f, "client grabbed the cart");
            if (_failed) yield break;
            yield return new WaitForSecondsRealtime(1f);

            // Walked two metres at a steady pace, noting how far the model and
            // the root lag behind the grip's pose.
            var start = cart.transform.position;
            var view = cart.transform.Find("Vizual");
            var viewOff = 0f;
            var rootLag = 0f;
            for (float done = 0f; done < 2f; )
            {
                var step = Mathf.Min(2.625f * Time.deltaTime, 2f - done);
                var next = motor.transform.position + d * step;
                motor.TeleportTo(new Vector3(next.x, 0.05f, next.z), Quaternion.LookRotation(face));
                done += step;
                yield return null;
                var (holdPos, _) = Cart.HoldPose(motor.transform, 0.31f);
                // The model offset is only measured after the first 0.5 m, and only when the
                // Vizual child exists.
                if (done > 0.5f && view != null)
                    viewOff = Mathf.Max(viewOff, Vector3.Distance(Flat(view.position), Flat(holdPos)));
                // Root lag is measured from the first step on, and it is only logged.
                rootLag = Mathf.Max(rootLag, Vector3.Distance(
                    Flat(cart.transform.position), Flat(holdPos)));
            }
            yield return new WaitForSecondsRealtime(1f);

            // Judged against the pose for where the client stands now.
            var (want, _) = Cart.HoldPose(motor.transform, 0.31f);
            var err = Vector3.Distance(Flat(cart.transform.position), Flat(want));
            Log($"client cart walk: moved {Vector3.Distance(Flat(start), Flat(cart.transform.position)):F2} m, " +
                $"server pose off {err:F2} m, model off while walking {viewOff:F3} m " +
                $"(network lag without it {rootLag:F2} m), " +
                $"slots {cart.Slots.Count}, cart {cart.transform.position} yaw {cart.transform.eulerAngles.y:F0}, wanted {want}");
            // The run fails if the cart sits more than 0.3 m from its target, if the model strayed
            // more than 0.12 m while walking, or if the cart tipped.
            if (err > 0.3f || viewOff > 0.12f || cart.Tipped.Value)
            {
                _failed = true;
                Log("cart did not follow the client");
                yield break;
            }

            carrier.RequestReleaseCart();
            yield return Wait(() => !cart.IsHeld, 5f, "client let go of the cart");
            // The saved slot is put back even when the release times out.
            hands.ActiveSlot.Value = slot;
            yield return new WaitForSecondsRealtime(0.5f);
        }

        /// <summary>
        /// Runs on the host alongside Host. The start point is taken only once the client holds the
        /// cart, and the client must have moved it at least 1.5 m, flat, without tipping it, by the
        /// time he lets go. The client walks it 2 m.
        /// </summary>
        private IEnumerator HostWatchesCart(ulong client)
        {
            var cart = FindFirstObjectByType<Cart>();
            if (cart == null) { _failed = true; Log("host has no cart"); yield break; }
            // The 300 s limit matches the watchdog's, because the grab comes late in the client's
            // script.
            yield return Wait(() => cart.Holder.Value == client, 300f,
                "host sees the client holding the cart");
            if (_failed) yield break;
            var start = cart.transform.position;
            yield return Wait(() => !cart.IsHeld, 30f, "host sees the client let go of the cart");
            if (_failed) yield break;
            var moved = Vector3.Distance(Flat(start), Flat(cart.transform.position));
            Log($"host sees the cart moved {moved:F2} m by the client, upright {cart.transform.up.y:F2}");
            if (moved < 1.5f || cart.Tipped.Value)
            {
                _failed = true;
                Log("host: cart not moved by the client");
                yield break;
            }
            _cartSeen = true;
        }

        private IEnumerator HostMovesOvenAndPunches(NetworkManager nm, ulong client)
        {
            var me = nm.LocalClient.PlayerObject;
            var motor = me.GetComponent<PlayerMotor>();
            var clientPlayer = nm.ConnectedClients[client].PlayerObject;

            // The 0.6 m is measured in full 3D, not flattened.
            yield return Wait(() => Vector3.Distance(
                clientPlayer.transform.position, BrawlSpot) < 0.6f, 60f,
                "host sees the client at the brawl spot");
            if (_failed) yield break;

            // The oven is lifted from in front of it and set down again from
            // OvenDropFrom.
            var oven = FindFirstObjectByType<Oven>();
            var movable = oven.GetComponent<MovableStation>();
            var carrier = me.GetComponent<StationCarrier>();
            var ovenStart = oven.transform.position;
            // The host stands 1.25 m toward -z from the oven, facing +z, before asking to grab it.
            motor.TeleportTo(ovenStart + new Vector3(0f, 0.05f, -1.25f),
                Quaternion.LookRotation(Vector3.forward));
            yield return new WaitForSecondsRealtime(0.4f);
            carrier.RequestGrab(movable);
            yield return Wait(() => movable.IsCarried, 5f, "host lifted the oven");
            if (_failed) yield break;

            motor.TeleportTo(OvenDropFrom, Quaternion.LookRotation(Vector3.forward));
            yield return new WaitForSecondsRealtime(0.5f);
            // Target supplies the carrier's drop position, yaw and whether the oven fits there. A
            // drop spot that does not fit fails the run.
            var (dropAt, dropYaw, dropFits) = carrier.Target;
            if (!dropFits)
            {
                _failed = true;
                Log($"oven does not fit at {dropAt}");
                yield break;
            }
            carrier.RequestPlace(movable, dropAt, dropYaw);
            yield return Wait(() => !movable.IsCarried, 5f, "host placed the oven");
            if (_failed) yield break;
            Log($"host oven at {oven.transform.position} (was {ovenStart})");

            // The host stands 1 m on the -z side of BrawlSpot, facing +z toward the client.
            motor.TeleportTo(BrawlSpot - Vector3.forward * 1f, Quaternion.LookRotation(Vector3.forward));
            yield return new WaitForSecondsRealtime(0.5f);

            // Swung from the camera at the client's chest.
            var eye = motor.PlayerCamera.transform.position;
            var ragdoll = clientPlayer.GetComponent<PlayerRagdoll>();
            // The swing starts at the host's camera and aims at a point 1 m above the client's
            // pivot, with 0.9f passed as given.
            me.GetComponent<PlayerBrawl>().RequestSwing(eye, clientPlayer.transform.position + Vector3.up
                - eye, 0.9f);
            yield return Wait(() => ragdoll.IsDown, 5f, "host sees the client flying");
            if (_failed) yield break;

            // There is no _failed check after this; the caller checks it.
            yield return Wait(() => !ragdoll.IsDown, 10f, "host sees the client back up");
        }

        // ------------------------------------------------------------------
        // Water hose.

        private IEnumerator HoseHost()
        {
            GameSession.HostLocal(Port);
            NetworkManager nm = NetworkManager.Singleton;

            yield return Wait(() => nm.LocalClient.PlayerObject != null
                                 && ShiftManager.Instance != null, 30f, "host ready");
            if (_failed) yield break;

            // The hose is an upgrade, so the host's progress has to hold it.
            var banked = new BakeryProgress { level = 1, money = 500 };
            banked.upgrades.Add(UpgradeId.WaterHose.ToString());
            ShiftManager.Instance.ServerUseProgress(banked);

            yield return Wait(() => nm.ConnectedClientsIds.Count == 2, 60f,
                "host sees client");
            if (_failed) yield break;

            var client = nm.ConnectedClientsIds.First(id => id != NetworkManager.ServerClientId);

            // The hose fills the bowl from beside it, so this run does not stop
            // by the sink.
            var hose = FindFirstObjectByType<WaterHose>();
            // The hose counts as taken once its nozzle item's synced holder is the client's id.
            yield return Wait(() => hose.NozzleItem != null
                && hose.NozzleItem.HolderId.Value == client, 60f,
                "host sees client holding the hose");
            if (_failed) yield break;

            yield return Wait(() => hose.Spraying.Value, 30f, "host sees the client spraying");
            if (_failed) yield break;

            // Any mixer on this side whose bowl reached Water counts.
            yield return Wait(() => FindObjectsByType<KneadTable>(FindObjectsSortMode.None)
                .Any(k => k.Bowl == BowlState.Water), 30f,
                "host sees the mixer filled by the client's hose");
            if (_failed) yield break;

            yield return Wait(() => nm.ConnectedClientsIds.Count == 1, 60f,
                "host saw client leave");
            if (_failed) yield break;
            // One more frame passes before the nozzle is checked.
            yield return null;
            // The nozzle must no longer be held once the client has gone.
            if (hose.NozzleItem.IsHeld)
            {
                _failed = true;
                Log("hose still held by the client");
            }
            else
            {
                Log("host hose released");
            }
        }

        private IEnumerator HoseClient()
        {
            GameSession.JoinLocal(LocalAddress.ThisPc, Port);
            NetworkManager nm = NetworkManager.Singleton;

            WaterHose hose = null;
            // hose is assigned inside the predicate, so it is set when the wait passes.
            yield return Wait(() => nm.LocalClient?.PlayerObject != null
                && (hose = FindFirstObjectByType<WaterHose>()) != null
                && hose.NozzleItem != null, 40f, "client spawned, hose installed");
            if (_failed) yield break;

            // Walks to the hose, takes the nozzle, then sprays the bowl.
            var motor = nm.LocalClient.PlayerObject.GetComponent<PlayerMotor>();
            var hands = nm.LocalClient.PlayerObject.GetComponent<PlayerHands>();
            var mixer = FindFirstObjectByType<KneadTable>();

            yield return GoTo(motor, hose);
            hands.RequestUse(hose);
            // The use must leave the hose's own nozzle item as the active item.
            yield return Wait(() => hands.ActiveItem != null
                && hands.ActiveItem == hose.NozzleItem, 10f, "client took the hose");
            if (_failed) yield break;

            yield return GoTo(motor, mixer);
            var sawJet = false;
            var seen = 0f;
            // Sprays from the camera at a point 0.95 m above the mixer's pivot every 0.1 s, for up
            // to 60 tries, stopping early once the bowl holds water. seen counts tries, not real
            // time.
            while (seen < 6f && mixer.Bowl != BowlState.Water)
            {
                var eye = motor.PlayerCamera.transform.position;
                hands.RequestSpray(eye,
                    (mixer.transform.position + Vector3.up * 0.95f - eye).normalized);
                // The jet is checked while it sprays, not after the bowl fills.
                sawJet |= hose.Spraying.Value && !hose.Dry.Value;
                seen += 0.1f;
                yield return new WaitForSecondsRealtime(0.1f);
            }
            // A further 5 s lets the bowl still reach Water after the loop.
            yield return Wait(() => mixer.Bowl == BowlState.Water, 5f,
                "client sees the mixer full of water");
            if (_failed) yield break;
            // Filling the bowl is not enough; a jet that was spraying and not dry must have been
            // seen on at least one try.
            if (!sawJet)
            {
                _failed = true;
                Log("client never saw the water jet");
                yield break;
            }
            Log("client saw the water jet");
        }
    }
}
