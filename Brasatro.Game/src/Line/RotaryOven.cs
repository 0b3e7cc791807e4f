using System;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>Cuptorul rotativ al liniei: jucatorii pun si scot tavi din rack, iar cuptorul
    /// coace in timp real la temperatura setata de pe panou. Rack-ul se roteste cat are tavi,
    /// usa se deschide scurt la fiecare punere sau scoatere.</summary>
    public sealed class RotaryOven : Station, IOvenPanel, IOvenState
    {
        /// <summary>Temperatura setata (°C)</summary>
        public readonly NetworkVariable<int> SetTemp = new(BeltBake.DefaultTemp);
        /// <summary>Temperatura reala, rotunjita; e ce arata panoul</summary>
        public readonly NetworkVariable<int> Actual = new(20);
        /// <summary>Cate tavi sunt in rack</summary>
        public readonly NetworkVariable<int> Count = new(0);
        /// <summary>Cea mai avansata stare din rack, pentru sunete si panou</summary>
        public readonly NetworkVariable<DoughState> Worst = new(DoughState.Kneaded);

        [SerializeField] private Transform rack, door;
        [SerializeField] private float doorOpenDegrees = -100f;

        private readonly RackBake _rack = new();
        private readonly OvenThermo _thermo = new();
        private MachineStatus _status;
        private Quaternion _rack0, _door0;
        private float _rackDeg, _doorDeg, _openLeft;
        private bool _init;

        /// <summary>
        /// Power is tied to the rack count, so the thermometer heats only while trays are inside.
        /// </summary>
        public bool PowerOn => Count.Value > 0;      // pornit cat are tavi in el
        public int SetTemperature => SetTemp.Value;
        public int ActualTemperature => Actual.Value;
        public string DisplayText => $"{Actual.Value}°C →{SetTemp.Value}\n{Count.Value}/{RackBake.Capacity}";
        public RackBake Rack => _rack;

        void Awake()
        {
            _init = true;
            if (rack != null) _rack0 = Quaternion.Inverse(transform.rotation) * rack.rotation;
            if (door != null) _door0 = Quaternion.Inverse(transform.rotation) * door.rotation;
        }

        public override void OnNetworkSpawn()
        {
            // Registering in OnNetworkSpawn means the status exists on server and clients alike;
            // unregistering runs at both despawn and destroy, and covers either order.
            _status = MachineBoard.Register("Rotary oven", 0);
            Worst.OnValueChanged += OnWorstChanged;
            // Every insert or removal opens the door for one second on all clients.
            Count.OnValueChanged += OnCountChanged;
        }

        private void OnWorstChanged(DoughState _, DoughState now)
        {
            if (BeltBake.IsDone(now)) Sfx.Play(SfxId.Ding, transform.position + Vector3.up, 1f, 0f);
            else if (BeltBake.IsBurnt(now)) Sfx.Play(SfxId.Burnt, transform.position + Vector3.up, 1f, 0f);
        }

        private void OnCountChanged(int _, int now) => _openLeft = 1f;

        public override void OnNetworkDespawn()
        {
            Worst.OnValueChanged -= OnWorstChanged;
            Count.OnValueChanged -= OnCountChanged;
            MachineBoard.Unregister(_status);
        }

        public override void OnDestroy()
        {
            MachineBoard.Unregister(_status);
            base.OnDestroy();
        }

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            if (held.HasValue && BeltBake.Bakeable(held.Value))
                return Count.Value < RackBake.Capacity ? LineTexts.RackIn : LineTexts.RackFull;
            if (held == null && hands.ActiveItem == null && Count.Value > 0) return LineTexts.RackOut;
            return null;
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held) return;
            NetworkItem item = hands.ServerActiveItem;
            if (item == null)
            {
                // If the hands refuse the taken tray, a Kneaded tray is put back instead of the
                // original state.
                if (_rack.TryTake(out var taken) && !hands.ServerGive(taken))
                    _rack.Insert(DoughState.Kneaded);
            }
            else if (item.IsDough && _rack.Insert(item.Dough.Value))
                hands.ServerDestroyActive();
            Sync();
        }

        /// <summary>Doar butonul de temperatura: creste cu 10 °C, iar de la capat revine la minim</summary>
        public string ControlHint(OvenControlKind kind, PlayerHands hands, DoughState? held) =>
            kind != OvenControlKind.TempUp ? null
            : Loc.F("Temperature: {0} °C  ·  +10 (E)", SetTemp.Value);
        public void ServerControl(OvenControlKind kind, PlayerHands hands)
        {
            if (kind != OvenControlKind.TempUp) return;
            // At 260 or above the next press wraps to 160; otherwise it adds 10 and is then
            // clamped by ServerSetTemp.
            ServerSetTemp(SetTemp.Value >= BeltBake.MaxTemp
                ? BeltBake.MinTemp : SetTemp.Value + BeltBake.Step);
        }

        /// <summary>Seteaza temperatura tinta, limitata la scala</summary>
        public void ServerSetTemp(int t)
        {
            SetTemp.Value = BeltBake.ClampTemp(t);
            // The thermostat gets the clamped value, so the synced and simulated targets always
            // agree.
            _thermo.SetTemp(SetTemp.Value);
        }

        /// <summary>Aduce termometrul direct la echilibru si sincronizeaza starea</summary>
        public void ServerSettle()
        {
            // The heating state is set from the rack before settling, so an empty oven settles to
            // its unpowered state.
            _thermo.On = _rack.Count > 0;
            _thermo.Settle();
            Sync();
        }

        /// <summary>Un pas de incalzire si coacere, pe server</summary>
        public void ServerTick(float dt)
        {
            // The level is copied each tick, so a level change affects baking on the very next
            // step.
            _rack.Level = LineState.Level;
            _thermo.On = _rack.Count > 0;
            _thermo.Tick(dt);
            // Baking uses the heat rate from this tick's thermostat step, so the order of these
            // two calls matters.
            _rack.Tick(dt, _thermo.Rate);
            Sync();
        }

        void Sync()
        {
            // Each NetworkVariable is written only when its value changes, which avoids dirtying
            // it and resending every frame.
            int a = Mathf.RoundToInt(_thermo.Actual);
            if (Actual.Value != a) Actual.Value = a;
            if (Count.Value != _rack.Count) Count.Value = _rack.Count;
            DoughState worst = _rack.Worst();
            if (Worst.Value != worst) Worst.Value = worst;
        }

        void Update()
        {
            if (!IsSpawned) return;
            if (IsServer) ServerTick(Time.deltaTime);
            if (_status != null)
            {
                // Burnt wins over done, so a single burnt tray marks the whole oven Broken.
                _status.State = Count.Value == 0 ? MachineState.Idle
                    : BeltBake.IsBurnt(Worst.Value) ? MachineState.Broken
                    : BeltBake.IsDone(Worst.Value) ? MachineState.Done
                    : MachineState.Working;
                _status.Detail = $"{Actual.Value} °C · {Count.Value}/{RackBake.Capacity}";
                _status.Progress = Count.Value / (float)RackBake.Capacity;
            }
            float dt = Time.deltaTime;
            // The rack turns 30 degrees per second while it holds trays, wrapped into 0 to 360.
            if (Count.Value > 0) _rackDeg = Mathf.Repeat(_rackDeg + 30f * dt, 360f);
            _openLeft = Mathf.Max(0, _openLeft - dt);
            _doorDeg = Mathf.MoveTowards(_doorDeg, _openLeft > 0f ? doorOpenDegrees : 0f,
                250f * dt);
            Pose(_rackDeg, _doorDeg);
        }

        /// <summary>Punct de test: rack-ul si usa la un unghi, din orice scena</summary>
        public void Pose(float rackDeg, float doorDeg)
        {
            if (!_init) Awake();
            // The rotation is built in oven space from the rest rotation captured in Awake, so the
            // pose follows the oven if it is moved.
            if (rack != null) rack.rotation = transform.rotation * Quaternion.AngleAxis(rackDeg, Vector3.up) * _rack0;
            if (door != null) door.rotation = transform.rotation * Quaternion.AngleAxis(doorDeg, Vector3.up) * _door0;
        }
    }
}
