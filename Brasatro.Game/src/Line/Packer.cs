/*
 * Packs loaves on the server, acting as a registered product port that takes dough items into
 * PackerRules, which count loaves and full boxes. Each time an item is accepted, the box size is
 * refreshed from the line's upgrades and the item is despawned. ServerWork spawns one box for each
 * box the rules report waiting, drops it on a conveyor lane if one is there or at the output point
 * otherwise, and waits while that spot is taken. The InBox and Boxes network counters feed the
 * machine board and, through the InBox change callback, the jaw animation on every client.
 */
using System;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>Impachetorul: primeste painile in cutie; cand cutia e plina, o scoate pe banda
    /// sau la iesire. Vizual: falcile bat la fiecare paine primita, rola se roteste cat
    /// lucreaza, becul verde arata ca lucreaza, iar cel galben ca linia e oprita.</summary>
    public sealed class Packer : LineMachine, IProductPort
    {
        /// <summary>
        /// Points in local space: loaves arrive at the back, and boxes leave at the front when no
        /// conveyor is at the drop point.
        /// </summary>
        public static readonly Vector3 LocalInput = new(0f, 0.9f, -0.65f);
        public static readonly Vector3 LocalOutput = new(0f, 0.9f, 0.42f);
        public Vector3 InputPoint => transform.TransformPoint(LocalInput);

        [SerializeField] private NetworkObject boxPrefab;
        [SerializeField] private Transform jawL, jawR, roll;
        [SerializeField] private Lamp lightGreen, lightYellow;

        /// <summary>
        /// Client-visible copy of the rules' InBox count, set only in ServerTryAccept.
        /// </summary>
        public readonly NetworkVariable<int> InBox = new();
        /// <summary>
        /// Number of boxes this packer has spawned.
        /// </summary>
        public readonly NetworkVariable<int> Boxes = new();
        private readonly PackerRules _rules = new();
        public PackerRules Rules => _rules;

        private Vector3 _jawL0, _jawR0;
        private Quaternion _roll0;
        private float _jawT;     // >0: falcile bat, dupa fiecare paine primita
        private float _rollDeg;

        /// <summary>Cand o cutie plina iese din impachetator (pe server)</summary>
        public static event Action<Packer, NetworkItem> BoxPacked;

        protected override void Awake()
        {
            base.Awake();
            if (jawL != null) _jawL0 = jawL.localPosition;
            if (jawR != null) _jawR0 = jawR.localPosition;
            if (roll != null) _roll0 = roll.localRotation;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            ProductPorts.Register(this);
            // Any InBox change, on the server or a client, restarts the 0.4 s jaw beat.
            InBox.OnValueChanged += (_, _) => _jawT = 0.4f;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            ProductPorts.Unregister(this);
        }

        public bool ServerTryAccept(NetworkItem item)
        {
            // Items are refused while the machine isn't working, or when the item is null or isn't
            // dough; the caller keeps them.
            if (!Works || item == null || !item.IsDough) return false;
            // The size is read again before each loaf, so an upgrade takes effect from the next
            // item.
            _rules.Size = PackerRules.SizeFor(LineState.UpgradeMask);
            PackResult res = _rules.Add(item.Dough.Value, item.Reject.Value);
            // A refused item stays with the caller; a rejected one is swallowed without being
            // packed, and counted as a shift reject.
            if (res == PackResult.Refused) return false;
            item.NetworkObject.Despawn();
            if (res == PackResult.Rejected) ShiftManager.Instance?.ServerAddReject();
            InBox.Value = _rules.InBox;
            return true;
        }

        protected override void ServerWork(float dt)
        {
            // Full boxes stay queued in the rules until one can be spawned.
            if (_rules.BoxesWaiting == 0 || boxPrefab == null) return;
            Vector3 drop = transform.TransformPoint(new Vector3(0, 0.9f, 0.9f));
            bool lane = false;
            // The lane drop point is used when any conveyor contains it.
            foreach (Conveyor c in Conveyor.All) if (c.ContainsWorld(drop)) { lane = true; break; }
            Vector3 at = lane ? drop : transform.TransformPoint(LocalOutput);
            // When the spot is taken, nothing is consumed, and the next ServerWork call tries
            // again.
            if (!LineOutput.SpotFree(at)) return;
            NetworkObject box = Instantiate(boxPrefab, at + Vector3.up * 0.3f, transform.rotation);
            // The box gets the size in force at the last accepted item, set before Spawn so the
            // box spawns with that value.
            box.GetComponent<PackedBox>().Loaves.Value = _rules.Size;
            box.Spawn();
            NetworkItem item = box.GetComponent<NetworkItem>();
            LineOutput.ServerPutAt(item, at, transform.rotation);
            // The box is taken from the rules only after it spawns, so a blocked output never
            // loses one.
            _rules.TakeBox();
            Boxes.Value++;
            BoxPacked?.Invoke(this, item);
        }

        protected override MachineState BoardState() => _rules.State;
        protected override string BoardDetail() =>
            Loc.F("Box {0}/{1} · {2} ready", InBox.Value, PackerRules.SizeFor(LineState.UpgradeMask), Boxes.Value);
        /// <summary>
        /// For example, with a box size of 6 and 3 loaves inside, progress is 0.5.
        /// </summary>
        protected override float BoardProgress() => (float)InBox.Value / PackerRules.SizeFor(LineState.UpgradeMask);

        protected override void Update()
        {
            base.Update();
            if (!IsSpawned) return;
            float dt = Time.deltaTime;
            // falcile: bat dupa fiecare paine primita
            _jawT = Mathf.Max(0, _jawT - dt);
            // Over the 0.4 s beat, sway rises from 0 to 0.08 at the midpoint and falls back to 0,
            // so each loaf gives one close-and-open.
            float sway = Mathf.Sin(_jawT / 0.4f * Mathf.PI) * 0.08f;
            // Each jaw moves along the line toward the other jaw's rest position.
            if (jawL != null) jawL.localPosition = _jawL0 + Vector3.Normalize(_jawR0 - _jawL0) * sway;
            if (jawR != null) jawR.localPosition = _jawR0 + Vector3.Normalize(_jawL0 - _jawR0) * sway;
            // rola paletei: se roteste cat lucreaza
            if (Works) _rollDeg = Mathf.Repeat(_rollDeg + 60f * dt, 360f);
            if (roll != null) roll.localRotation = _roll0 * Quaternion.AngleAxis(_rollDeg, Vector3.right);
            if (lightGreen != null) lightGreen.Set(Works);
            // The yellow lamp follows the line state alone, whatever Works is.
            if (lightYellow != null) lightYellow.Set(!LineController.IsRunning);
        }
    }
}
