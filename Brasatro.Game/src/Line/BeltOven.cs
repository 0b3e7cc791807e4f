using System;
using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// A conveyor-through oven. It has no tray to open: its chamber is driven by
    /// the same belt as the production line, so the pieces are carried through it
    /// in order and come out the far end.
    ///
    /// The speed is only set in steps: the belt rides the line, or one of the
    /// fixed courses from <see cref="BeltBake"/>. Heat is switched with
    /// <see cref="Power"/>.
    /// </summary>
    [RequireComponent(typeof(Conveyor))]
    public sealed class BeltOven : NetworkBehaviour, IBeltSpeedSource, IOvenPanel, IOvenState
    {
        /// <summary>
        /// Every conveyor‑through oven in the scene.
        /// </summary>
        public static readonly List<BeltOven> All = new List<BeltOven>();

        [SerializeField] private string boardName = "Conveyor oven";

        /// <summary>
        /// The heated part of the belt, in this oven's local Z, between the mouths.
        /// </summary>
        [Tooltip("Camera fierbinte, pe Z local (intre gurile cuptorului)")]
        [SerializeField] private float chamberStart = -0.9f;

        [Tooltip("Camera fierbinte, pe Z local (intre gurile cuptorului)")]
        [SerializeField] private float chamberEnd = 0.9f;

        /// <summary>
        /// Only read on spawn by the server, and passed through the clamp before it becomes the
        /// setting.
        /// </summary>
        [SerializeField] private int startTemp = BeltBake.DefaultTemp;

        /// <summary>The setting; everyone sees it.</summary>
        public readonly NetworkVariable<int> SetTemp =
            new NetworkVariable<int>(BeltBake.DefaultTemp, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>Heat on.</summary>
        public readonly NetworkVariable<bool> Power =
            new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>
        /// Only the steps defined by <see cref="BeltBake"/>.
        /// </summary>
        public readonly NetworkVariable<BeltSpeed> Speed =
            new NetworkVariable<BeltSpeed>(BeltSpeed.Fast, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>What the chamber has actually heated to — the gauge.</summary>
        public readonly NetworkVariable<int> Actual =
            new NetworkVariable<int>(20, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>
        /// Server-side only; clients see its result through Actual.
        /// </summary>
        private readonly OvenThermo _thermo = new OvenThermo();

        /// <summary>
        /// A line oven runs at the line's speed, powers on at spawn and ignores the power and speed
        /// controls.
        /// </summary>
        [Tooltip("Cuptorul tunel: banda merge cu viteza liniei, porneste cu linia")]
        [SerializeField] private bool lineSpeed;

        private Conveyor _belt;
        private LineMachine _machine;
        private MachineStatus _status;

        private void Awake()
        {
            _belt = GetComponent<Conveyor>();
            _machine = GetComponent<LineMachine>();
        }

        public override void OnNetworkSpawn()
        {
            // Added on every peer, not only the server, so lookups through All work on clients
            // too.
            All.Add(this);

            if (IsServer)
            {
                // The thermostat is given the clamped value, so the setting and the thermostat
                // never disagree.
                SetTemp.Value = BeltBake.ClampTemp(startTemp);
                _thermo.SetTemp(SetTemp.Value);
                // A line oven starts powered because its power control does nothing.
                if (lineSpeed) Power.Value = true;
            }

            // With a LineMachine on the same object the board entry is left to that machine;
            // otherwise this oven registers its own.
            if (_machine == null)
                _status = MachineBoard.Register(boardName, 0);

            // Runs on every peer, so each one plays the switch sound locally.
            Power.OnValueChanged += OnPowerChanged;
        }

        private void OnPowerChanged(bool _, bool on)
        {
            Sfx.Play(SfxId.Click, transform.position + Vector3.up, 0.8f);
        }

        public override void OnNetworkDespawn()
        {
            Power.OnValueChanged -= OnPowerChanged;
            // Repeated in OnDestroy, because an object destroyed without a despawn would stay in
            // All and on the board; List.Remove of an absent entry is harmless.
            All.Remove(this);
            if (_status != null) MachineBoard.Unregister(_status);
        }

        public override void OnDestroy()
        {
            All.Remove(this);
            if (_status != null) MachineBoard.Unregister(_status);
            base.OnDestroy();
        }

        public bool IsLineOven => lineSpeed;

        public string ControlHint(OvenControlKind kind, PlayerHands hands, DoughState? held)
        {
            switch (kind)
            {
                case OvenControlKind.Power: return LineTexts.OvenPower;
                case OvenControlKind.TempUp: return LineTexts.TempUp + "  ·  " + SetTemp.Value + " °C";
                case OvenControlKind.TempDown: return LineTexts.TempDown + "  ·  " + SetTemp.Value + " °C";
                case OvenControlKind.Speed: return LineTexts.SpeedCycle + "  ·  " + BeltBake.SpeedName(Speed.Value);
                case OvenControlKind.Intake:
                    // A null hint means this control offers nothing for what is held.
                    return held.HasValue && BeltBake.Bakeable(held.Value) ? LineTexts.OnBelt : null;
            }
            return null;
        }

        public void ServerControl(OvenControlKind kind, PlayerHands hands)
        {
            switch (kind)
            {
                case OvenControlKind.Power:
                    // Power and speed stay fixed on a line oven; temperature can still be changed.
                    if (!lineSpeed)
                    {
                        Power.Value = !Power.Value;
                    }

                    break;

                case OvenControlKind.TempUp:
                    // Steps of 10 degrees; the clamp decides the limits, so a press at a limit
                    // leaves the value where it is.
                    ServerSetTemp(SetTemp.Value + BeltBake.Step);
                    break;

                case OvenControlKind.TempDown:
                    ServerSetTemp(SetTemp.Value - BeltBake.Step);
                    break;

                case OvenControlKind.Speed:
                    if (!lineSpeed)
                    {
                        // Cycles through the steps in the order BeltBake.Next gives.
                        Speed.Value = BeltBake.Next(Speed.Value);
                    }

                    break;

                case OvenControlKind.Intake:
                    ServerPutOnBelt(hands);
                    break;
            }
        }

        // ---- The owner at the cabinet --------------------------------------------

        public void ServerSetTemp(int t)
        {
            // The same clamp-then-thermostat order as at spawn; skipping the second call would
            // leave the chamber heading for the old setting.
            SetTemp.Value = BeltBake.ClampTemp(t);
            _thermo.SetTemp(SetTemp.Value);
        }

        public void ServerSetPower(bool on)
        {
            Power.Value = on;
        }

        public void ServerSetSpeed(BeltSpeed s)
        {
            Speed.Value = s;
        }

        /// <summary>Brings the chamber straight to where its thermostat is heading.</summary>
        public void ServerSettle()
        {
            // Takes the current heating state first, so settling while off or while the machine is
            // stopped heads for the off target, not the setting.
            _thermo.On = Heating;
            _thermo.Settle();
            Actual.Value = Mathf.RoundToInt(_thermo.Actual);
        }

        /// <summary>The speed the belt carries at right now; zero while not heating.</summary>
        public float CurrentBeltSpeed => Heating ? lineSpeed ? ConveyorRules.SpeedFor(LineState.UpgradeMask) : BeltBake.Speed(Speed.Value) : 0f;

        /// <summary>
        /// What the belt runs at when heating.
        /// </summary>
        public float NominalSpeed => lineSpeed ? ConveyorRules.SpeedFor(LineState.UpgradeMask) : BeltBake.Speed(Speed.Value);

        /// <summary>
        /// Whether this course bakes, under‑bakes or burns the recipe in it —
        /// read from <see cref="BeltBake"/>.
        /// </summary>
        public MachineState Verdict => BeltBake.Verdict(SetTemp.Value, NominalSpeed, ChamberLength, Profile);

        /// <summary>
        /// The recipe this oven's verdict is judged against.
        /// </summary>
        public BakeProfile Profile => BakeProfiles.Baguette;

        /// <summary>
        /// The part that actually heats — <see cref="chamberStart"/> to
        /// <see cref="chamberEnd"/> of its belt.
        /// </summary>
        public float ChamberLength => chamberEnd - chamberStart;

        /// <summary>
        /// <c>False</c> while the line machine on this object does not work: the
        /// belt stops too, and the chamber cools.
        /// </summary>
        public bool Heating => Power.Value && (_machine == null || _machine.Works);

        public bool PowerOn => Power.Value;
        public int SetTemperature => SetTemp.Value;
        public int ActualTemperature => Actual.Value;

        public string DisplayText
        {
            get
            {
                if (!Power.Value)
                {
                    return Actual.Value + "°C\n" + LineTexts.Off;
                }

                var speed = lineSpeed ? Loc.T("Line") : BeltBake.SpeedName(Speed.Value);
                var line = Actual.Value + "°C  →" + SetTemp.Value + "\n" + speed;
                // The verdict text only appears once the Thermostat upgrade is owned.
                if (Upgrades.Has(LineState.UpgradeMask, UpgradeId.Thermostat))
                {
                    line += "  " + BeltBake.VerdictText(Verdict);
                }

                return line;
            }
        }

        public void ServerPutOnBelt(PlayerHands hands)
        {
            NetworkItem item = hands.ServerActiveItem;
            // Anything other than dough stays in the hands.
            if (item == null || !item.IsDough)
            {
                return;
            }

            // Laid just past the belt's entry; the belt moves it to the mouth.
            Vector3 at = _belt.WorldEntry + transform.forward * 0.25f;
            hands.ServerPlace(at, transform.eulerAngles.y);
        }

        private void Update()
        {
            if (!IsSpawned)
            {
                return;
            }

            if (IsServer)
            {
                // Only the server advances the thermostat and doses; every peer updates its own
                // board entry from the synced values below.
                ServerTick(Time.deltaTime);
            }

            if (_status != null)
            {
                // Derived from synced variables so that every peer shows the same thing; the gauge
                // maps 20 to 260 °C onto 0 to 1, so 140 °C shows as 0.5.
                _status.State = !Power.Value ? MachineState.Idle : Verdict;
                _status.Detail = SetTemp.Value + " °C · " + BeltBake.SpeedName(Speed.Value);
                _status.Progress = Mathf.InverseLerp(BeltBake.RoomTemp, BeltBake.MaxTemp, Actual.Value);
            }
        }

        /// <summary>
        /// One step of the thermostat, and then the dose each piece in the chamber takes.
        /// </summary>
        public void ServerTick(float dt)
        {
            _thermo.On = Heating;
            _thermo.Tick(dt);

            int shown = Mathf.RoundToInt(_thermo.Actual);
            // Written only on change, to avoid marking the variable dirty every frame.
            if (Actual.Value != shown)
            {
                Actual.Value = shown;
            }

            float rate = _thermo.Rate;
            // Zero rate means no dose is added and nothing changes colour.
            if (rate > 0f)
            {
                // Only the items that are actually in the chamber.
                foreach (NetworkItem it in _belt.Items)
                {
                    if (it == null || !it.IsSpawned)
                    {
                        continue;
                    }

                    // Measured in this oven's local Z, the same axis as chamberStart and
                    // chamberEnd; the bounds are inclusive.
                    float z = transform.InverseTransformPoint(it.transform.position).z;
                    if (z < chamberStart || z > chamberEnd)
                    {
                        continue;
                    }

                    // The dose scales with frame time, so a piece's total depends on how long it
                    // spends inside, that is on chamber length over belt speed.
                    ServerHeat(it, rate * dt);
                }
            }

            _cleanup += dt;
            // The pruning runs roughly every 10 seconds of simulated time, not every tick.
            if (_cleanup > 10f)
            {
                _cleanup = 0f;
                Cleanup();
            }
        }

        private float _cleanup;

        // --- Dose, per piece, shared by every oven ------------------------------

        private static readonly Dictionary<ulong, float> Doses = new Dictionary<ulong, float>();
        /// <summary>
        /// Reused by Cleanup because Doses cannot have keys removed while it is being enumerated.
        /// </summary>
        private static readonly List<ulong> Gone = new List<ulong>();

        /// <summary>
        /// Adds heat to a piece, in the state it is in now. The accumulated dose is
        /// kept per piece and shared by every oven.
        /// </summary>
        public static void ServerHeat(NetworkItem item, float dose)
        {
            ulong id = item.NetworkObjectId;
            int level = LineState.Level;

            if (item.IsTray)
            {
                // A whole tray on the belt: every piece in it takes the same dose.
                var trayProfile = BakeProfiles.Baguette;
                Doses.TryGetValue(id, out float had);
                // A tray refilled with dough after it baked takes its dose from nothing again.
                if (had >= trayProfile.BakedAt && item.Contents != null && item.Contents.Has((s, reject) => BeltBake.Bakeable(s) && !reject))
                    had = 0f;
                float now = had + dose;
                Doses[id] = now;

                // Each threshold fires only on the tick that crosses it, so a tray converts at
                // most once at each mark no matter how long it stays inside.
                if (had < trayProfile.BakedAt && now >= trayProfile.BakedAt)
                {
                    // The level is captured here so the baked result depends on the shift level at
                    // the moment of crossing.
                    Convert(item.Contents, BeltBake.Bakeable, s => BeltBake.BakedOf(s, level));
                }

                if (had < trayProfile.BurntAt && now >= trayProfile.BurntAt)
                {
                    // Only pieces already done are burnt, so at this step raw dough in the tray
                    // stays raw.
                    Convert(item.Contents, BeltBake.IsDone, BeltBake.BurntOf);
                }

                return;
            }

            if (!item.IsDough)
            {
                return;
            }

            DoughState state = item.Dough.Value;
            if (!BeltBake.Bakeable(state) && !BeltBake.IsDone(state))
            {
                // Anything neither bakeable nor done is left untouched and gets no dose entry.
                return; // a burnt piece on the belt stays burnt
            }

            BakeProfile profile = BeltBake.ProfileFor(state);
            if (!Doses.TryGetValue(id, out float acc))
            {
                // A piece already done when it arrives is not baked from nothing:
                // it starts at the dose that marks that colour.
                acc = BeltBake.StartDose(state, profile);
            }

            acc += dose;
            Doses[id] = acc;

            // The profile is chosen from the state on entry to this call, and the whole
            // accumulated dose is judged against it.
            DoughState next = BeltBake.Result(state, acc, profile, level);
            if (next != state)
            {
                item.Dough.Value = next;
                if (BeltBake.IsDone(next))
                {
                    // Keep the dose at least at the baked mark.
                    Doses[id] = Mathf.Max(acc, profile.BakedAt);
                }
            }
        }

        /// <summary>Takes out every piece that matches and puts back its converted state.</summary>
        private static void Convert(ProductSlots slots, Func<DoughState, bool> from, Func<DoughState, DoughState> to)
        {
            if (slots == null)
            {
                return;
            }

            var taken = new List<DoughState>();
            // Everything is taken out before anything is put back, so converted pieces are never
            // matched again in the same pass; reject pieces are left where they are.
            while (slots.ServerTakeWhere((s, reject) => from(s) && !reject, out var piece, out _))
            {
                taken.Add(piece);
            }

            foreach (DoughState s in taken)
            {
                // Every piece goes back in as not a reject.
                slots.ServerPut(to(s), false);
            }
        }

        private static void Cleanup()
        {
            Gone.Clear();
            foreach (ulong id in Doses.Keys)
            {
                // Entries of items no longer found are dropped, so the table does not keep growing
                // with despawned pieces.
                if (NetworkItem.Find(id) == null)
                {
                    Gone.Add(id);
                }
            }

            foreach (ulong id in Gone)
            {
                Doses.Remove(id);
            }
        }
    }
}
