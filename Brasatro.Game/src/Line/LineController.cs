using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;

using TMPro;

using Unity.Netcode;

using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Consola liniei. O apasare porneste sau opreste linia; lampile si ecranul arata
    /// starea ei si cate utilaje sunt defecte.
    /// </summary>
    public sealed class LineController : Station
    {
        /// <summary>Consola activa.</summary>
        public static LineController Instance { get; private set; }

        /// <summary>Linia pe care o comanda aceasta consola.</summary>
        public int DeskLine => deskLine;
        [SerializeField] TMP_Text screen;
        [SerializeField] Transform startButton;        // butonul verde de pornire
        [SerializeField] Transform stopButton;         // si cel rosu de oprire
        [SerializeField] Lamp lightGreen;              // aprinsa: linia merge fara defecte
        [SerializeField] Lamp lightYellow;             // aprinsa: linia e oprita
        [SerializeField] Lamp lightRed;                // clipeste: utilaje defecte
        [SerializeField] int deskLine = 0;             // 0 — linia 1

        public readonly NetworkVariable<bool> Running = new NetworkVariable<bool>(false,
            NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        [SerializeField] Vector3 pressAxis = Vector3.down;

        MachineStatus _status;
        float _pressStart, _pressStop;
        Vector3 _start0, _stop0;
        string _shown;                                // textul afisat; se rescrie doar cand se schimba
        /// <summary>
        /// Code that reads this must handle a missing console, in which case machines always run.
        /// </summary>
        public static bool IsRunning => Instance == null || Instance.Running.Value;   // fara consola, linia merge

        void Awake()
        {
            if (startButton != null) _start0 = startButton.localPosition;
            if (stopButton != null) _stop0 = stopButton.localPosition;
        }

        public override void OnNetworkSpawn()
        {
            // The last console to spawn becomes the instance; despawn clears it only if it is
            // still this one.
            Instance = this;
            _status = MachineBoard.Register("The line", 0);
            if (IsServer)
            {
                // Desk requests and emergency stops are subscribed on the server only, because
                // only the server may write Running.
                ControlBus.LineRunRequested += OnDeskRequest;
                ControlBus.EmergencyStop += OnEmergency;
            }
            // La fiecare schimbare butonul coboara si se aude.
            Running.OnValueChanged += (_, on) =>
            {
                if (on) _pressStart = 0.25f; else _pressStop = 0.25f;
                Sfx.Play(SfxId.Click, transform.position + Vector3.up, 0.8f);
            };
        }

        void OnDeskRequest(int line, bool run)
        {
            // Requests for other lines are ignored; only the line set by deskLine is driven.
            if (line == deskLine && IsSpawned) Running.Value = run;
        }

        void OnEmergency()
        {
            // Oprirea de urgenta opreste linia.
            if (IsSpawned) Running.Value = false;
        }

        public override void OnNetworkDespawn()
        {
            // Unsubscribing is repeated in OnDestroy for objects destroyed without a despawn;
            // removing a handler twice has no effect.
            ControlBus.LineRunRequested -= OnDeskRequest;
            ControlBus.EmergencyStop -= OnEmergency;
            if (Instance == this) Instance = null;
            MachineBoard.Unregister(_status);
        }

        public override void OnDestroy()
        {
            ControlBus.LineRunRequested -= OnDeskRequest;
            ControlBus.EmergencyStop -= OnEmergency;
            if (Instance == this) Instance = null;
            MachineBoard.Unregister(_status);
            base.OnDestroy();
        }

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            return Running.Value ? LineTexts.LineStop : LineTexts.LineStart;
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Only the first press frame toggles; holding would otherwise flip the line every
            // frame.
            if (held) return;                          // o data apasat; a ta e sa reapasi sa opresti
            Running.Value = !Running.Value;
        }

        /// <summary>Porneste sau opreste linia de pe server.</summary>
        public void ServerSetRunning(bool on) => Running.Value = on;

        void Update()
        {
            if (!IsSpawned) return;

            // Numara utilajele defecte.
            int broken = 0;
            // Counts every spawned machine, regardless of which desk line it belongs to.
            foreach (var m in LineMachine.All) if (m.IsFaulty) broken++;

            if (_status != null)
            {
                _status.State = !Running.Value ? MachineState.Idle
                              : broken > 0 ? MachineState.Broken : MachineState.Working;
                _status.Detail = Running.Value
                    ? broken > 0 ? Loc.F("{0} broken", broken) : Loc.T("Running")
                    : LineTexts.Off;
            }

            // Verde: merge fara defecte; galben: oprita; rosu clipeste la defecte.
            SetLight(lightGreen, Running.Value && broken == 0);
            SetLight(lightYellow, !Running.Value);
            // Blinks with a 0.8 s period: lit for 0.5 s, dark for 0.3 s.
            SetLight(lightRed, broken > 0 && Mathf.Repeat(Time.time, 0.8f) < 0.5f);

            if (screen != null)
            {
                string text = !Running.Value ? Loc.T("THE LINE IS STOPPED\nPress E to start")
                            : broken > 0 ? Loc.F("FAULTS: {0}\nRun and repair!", broken)
                                         : Loc.T("THE LINE IS RUNNING\nAll machines OK");
                // TextMeshPro rebuilds the mesh on every assignment, so the text is set only when
                // it changes.
                if (text != _shown) { _shown = text; screen.text = text; }
            }

            // Each press keeps its button 0.012 down along pressAxis for 0.25 s after the change.
            _pressStart = Mathf.Max(0f, _pressStart - Time.deltaTime);
            _pressStop = Mathf.Max(0f, _pressStop - Time.deltaTime);
            if (startButton != null)
                startButton.localPosition = _start0 + pressAxis * (_pressStart > 0 ? 0.012f : 0f);
            if (stopButton != null)
                stopButton.localPosition = _stop0 + pressAxis * (_pressStop > 0 ? 0.012f : 0f);
        }

        /// <summary>Aprinde sau stinge o lampa, daca exista.</summary>
        static void SetLight(Lamp l, bool on) { if (l) l.Set(on); }
    }
}
