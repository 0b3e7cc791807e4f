using System.Collections.Generic;

using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;

using Unity.Netcode;

using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Baza unui utilaj al liniei: lucreaza cat merge linia, se strica din cand in cand
    /// si se repara tinand apasat.
    /// </summary>
    public abstract class LineMachine : Station
    {
        /// <summary>Numele utilajului pe tabela.</summary>
        public string BoardName => boardName;
        /// <summary>
        /// The name is also used in the fault clock seed, so renaming a machine changes its fault
        /// timing.
        /// </summary>
        [SerializeField] string boardName = "Machine";   // „The mixer”, „The oven 2”, ... fiecare cum e scris

        /// <summary>Toate utilajele pornite; consola numara de aici defectele.</summary>
        public static readonly List<LineMachine> All = new();

        /// <summary>
        /// Defecte aleatoare; se pot opri pentru teste.
        /// </summary>
        public static bool RandomFaults = true;

        public readonly NetworkVariable<MachineState> Fault = new NetworkVariable<MachineState>(
            MachineState.Working, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        public readonly NetworkVariable<float> Repair01 = new NetworkVariable<float>(0f,
            NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);   // progresul reparatiei, 0..1
        [SerializeField] GameObject smoke;     // fum cand e stricat
        [SerializeField] Lamp faultLamp;         // clipeste cand e defect
        [Tooltip("Ce tremura cand e blocat (modelul)")]
        [SerializeField] Transform shakeRoot;
        FaultClock _clock;
        MachineStatus _status;
        float _holdUntil;
        Vector3 _shake0;

        public bool IsFaulty => Fault.Value == MachineState.Broken || Fault.Value == MachineState.Clogged;
        public bool Works => IsSpawned && LineController.IsRunning && !IsFaulty;

        // Cand e defect, reparatia se tine apasat.
        public override bool WantsHold => IsFaulty;

        protected abstract void ServerWork(float dt);
        protected abstract MachineState BoardState();

        protected virtual void Awake()
        {
            if (shakeRoot != null) _shake0 = shakeRoot.localPosition;
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);
            // The seed is built from the network id and name; 7919 spreads the ids apart. The hash
            // of a string can differ between runtimes.
            _clock = new FaultClock((int)NetworkObjectId * 7919 + boardName.GetHashCode(), FaultClock.MeanSeconds);
            _status = MachineBoard.Register(boardName, 0);
            // Every peer reacts to the replicated fault, so smoke and sound appear on clients as
            // well.
            Fault.OnValueChanged += (_, now) =>
            {
                RefreshFault();
                if (now == MachineState.Broken || now == MachineState.Clogged)
                    Sfx.Play(SfxId.ErrorBeep, transform.position + Vector3.up, 0.9f);
                else
                    Sfx.Play(SfxId.Ding, transform.position + Vector3.up, 0.7f);
            };
            RefreshFault();
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            MachineBoard.Unregister(_status);
            if (this is IProductPort port) ProductPorts.Unregister(port);
        }

        public override void OnDestroy()
        {
            All.Remove(this);
            MachineBoard.Unregister(_status);
            if (this is IProductPort port) ProductPorts.Unregister(port);
            base.OnDestroy();
        }

        void RefreshFault()
        {
            // Smoke shows only for Broken; Clogged is shown by shaking instead.
            if (smoke != null) smoke.SetActive(Fault.Value == MachineState.Broken);
        }

        /// <summary>Ce scrie pe tabela, cand e in regula.</summary>
        protected virtual string BoardDetail()   => "";
        /// <summary>0 gol, 1 plin: ce arata bara.</summary>
        protected virtual float  BoardProgress() => 0f;

        /// <summary>
        /// Indiciul cand utilajul nu e defect.
        /// </summary>
        protected virtual string MachineHint(PlayerHands hands, DoughState? held)   => null;

        /// <summary>Apasarea normala, cand utilajul nu e defect.</summary>
        protected virtual void MachineUse(PlayerHands hands) { }

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            if (IsFaulty) return LineTexts.FaultName(Fault.Value) + "! " + LineTexts.Repair;
            return MachineHint(hands, held);
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (IsFaulty)
            {
                // Reparatia merge cat timp se tine apasat.
                _holdUntil = Time.time + 0.25f;
                return;
            }

            // Normal: o apasare, o actiune.
            if (!held) MachineUse(hands);
        }

        /// <summary>Strica utilajul (server).</summary>
        public void ServerBreak(MachineState kind)
        {
            _clock.Break(kind);
            Fault.Value = _clock.Fault;
        }

        /// <summary>Avanseaza reparatia cu cateva secunde.</summary>
        public void ServerRepair(float seconds)
        {
            // When the clock reports the repair as finished, the machine returns to Working;
            // progress is republished in any case.
            if (_clock.Repair(seconds, FaultClock.RepairTime(LineState.UpgradeMask)))
                Fault.Value = MachineState.Working;
            Repair01.Value = _clock.Repair01(FaultClock.RepairTime(LineState.UpgradeMask));
        }

        protected virtual void Update()
        {
            if (!IsSpawned) return;

            float dt = Time.deltaTime;
            if (IsServer)
            {
                int upgrades = LineState.UpgradeMask;
                if (IsFaulty)
                {
                    // Repair advances by real frame time only while the hold window is open.
                    if (Time.time < _holdUntil) ServerRepair(dt);
                }
                else if (RandomFaults && _clock.Tick(dt, LineController.IsRunning, FaultClock.Mean(upgrades)))
                {
                    Fault.Value = _clock.Fault;
                }

                // Work runs on the server only and only when the machine is not faulty and the
                // line is running.
                if (Works) ServerWork(dt);
            }

            if (_status != null)
            {
                // Board priority: the fault first, then a stopped line, then the machine's own
                // state.
                _status.State = IsFaulty ? Fault.Value : !LineController.IsRunning ? MachineState.Idle : BoardState();
                _status.Detail = IsFaulty ? LineTexts.FaultName(Fault.Value) : !LineController.IsRunning ? LineTexts.Off : BoardDetail();
                _status.Progress = IsFaulty ? Repair01.Value : BoardProgress();
            }

            if (faultLamp != null)
                faultLamp.Set(IsFaulty && Mathf.Repeat(Time.time, 0.7f) < 0.45f);

            if (shakeRoot != null)
                shakeRoot.localPosition = _shake0 + (Fault.Value == MachineState.Clogged
                    ? new Vector3(Mathf.Sin(Time.time * 53f), 0f, Mathf.Sin(Time.time * 41f)) * 0.008f
                    : Vector3.zero);
        }
    }
}
