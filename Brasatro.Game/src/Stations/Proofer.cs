/*
 * Wraps a ProofChamber as a networked station. The server inserts and removes doughs through
 * player use or the line port, ticks the chamber each frame and mirrors its counts, gauge and
 * per-dough gauges into network variables. Every peer drives the door, lamp, gauge bar and colour,
 * dough blobs, overflow marker and machine-board card from those synced values alone. Capacity is
 * reapplied to the chamber before each insert and tick, so a bought upgrade applies from the next
 * one. ProoferLinePort, on the same object, feeds line doughs into the same chamber and pushes
 * ready, then over-proofed, doughs back out.
 */
using System;
using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Line;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    // Proofing cabinet: "Put in to proof". It holds up to 4 doughs, or 8
    // with the Bigger proofer upgrade. The gauge shows how far the doughs
    // have proofed and turns red once one is over-proofed.
    public sealed class Proofer : Station
    {
        /// <summary>
        /// Server-written mirrors of the chamber; Sync writes each one only when its value changed.
        /// </summary>
        public readonly NetworkVariable<int> Count = new NetworkVariable<int>();
        public readonly NetworkVariable<int> ReadyCount = new NetworkVariable<int>();
        public readonly NetworkVariable<bool> Over = new NetworkVariable<bool>();
        // The gauge for the paint colour and one byte per dough for the
        // shelf visuals.
        public readonly NetworkVariable<float> Gauge = new NetworkVariable<float>();
        /// <summary>
        /// Each byte is the dough's gauge times 100, clamped to 0–200, in chamber slot order; a
        /// gauge of 1.234 becomes 123.
        /// </summary>
        public readonly NetworkList<byte> SlotGauges = new NetworkList<byte>();

        // The chamber state lives in Core.
        private readonly ProofChamber _chamber = new ProofChamber();

        [SerializeField] private Transform gaugeFill;
        [SerializeField] private Renderer gaugeRenderer;
        // One small blob per dough, sized by how proofed it is.
        [SerializeField] private GameObject[] doughSlots;
        /// <summary>
        /// Shown while any dough is over-proofed.
        /// </summary>
        [SerializeField] private GameObject overflow;

        /// <summary>
        /// Machine-board card, registered on spawn and removed on despawn.
        /// </summary>
        private MachineStatus _status;
        public static string Put => Loc.T("Put in to proof (E)");
        public static string Full => Loc.T("The proofer is full");
        public static string Take => Loc.T("Take out of the proofer (E)");

        public static readonly List<Proofer> All = new List<Proofer>();
        /// <summary>
        /// Cached shader property id for the gauge colour.
        /// </summary>
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        // The shelf gauges are resynced every 0.25 s.
        private float _sync;
        private Transform _door, _knob;
        private Quaternion _door0;
        /// <summary>
        /// _openLeft is the seconds the door stays open after a use; _doorAngle eases toward the
        /// open or closed target.
        /// </summary>
        private float _openLeft, _doorAngle;
        private GameObject _lamp;
        private MaterialPropertyBlock _mpb;

        /// <summary>
        /// Reads the chamber directly, which only the server's insert and tick calls fill, not the
        /// synced ReadyCount.
        /// </summary>
        public bool HasReady => _chamber.ReadyCount > 0;
        /// <summary>From the synced upgrades, so every peer reads the same.</summary>
        public int Capacity
        {
            get
            {
                var sm = ShiftManager.Instance;
                // 8 slots when the SecondProofer bit is set in the upgrade mask, otherwise 4.
                return sm != null && Upgrades.Has(sm.OwnedUpgrades.Value, UpgradeId.SecondProofer) ? 8 : 4;
            }
        }

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "anim_door") _door = t;
                else if (t.name == "anim_knob") _knob = t;
                else if (t.name == "fx_lamp") _lamp = t.gameObject;
            }
            // Rest rotation the door swing is applied on top of.
            if (_door != null) _door0 = _door.localRotation;
        }
        public override void OnNetworkSpawn()
        {
            All.Add(this);
            // The card index is the list size after adding, so the first proofer to spawn gets 1.
            _status = MachineBoard.Register("Proofer", All.Count);
        }
        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            if (_status != null) MachineBoard.Unregister(_status);
        }

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            // Uses the synced Count, so clients show the same put, full or take hint as the
            // server.
            if (held.HasValue && ProofRules.CanProof(held.Value))
                return Count.Value >= Capacity ? Full : Put;
            if (hands.ActiveItem == null && Count.Value > 0) return Take;
            return null;
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Only a fresh press acts; held repeats are ignored.
            if (held) return;
            var item = hands.ServerActiveItem;
            // If the insert fails while holding an item, the take branch below is skipped too,
            // because it needs empty hands, so nothing happens.
            if (item != null && item.IsDough && ServerTryInsert(item.Dough.Value))
            {
                hands.ServerDestroyActive();
                UsedRpc();
                return;
            }
            // Empty-handed: take out the oldest dough.
            if (item == null && _chamber.Count > 0 && hands.HasFreeSlot
                && _chamber.TryTakeFirst(out DoughState back))
            {
                hands.ServerGive(back, false);
                UsedRpc();
                // Forces a slot resync so the removed dough's blob vanishes without waiting for
                // the 0.25 s interval.
                Sync(true);
            }
        }

        public bool ServerTryInsert(DoughState s)
        {
            // Refreshes capacity first so a just-bought upgrade counts for this insert.
            UpdateCapacity();
            if (!_chamber.TryInsert(s)) return false;
            Sync(true);
            return true;
        }

        public bool ServerTryTakeReady(out DoughState s)
        {
            bool ok = _chamber.TryTakeReady(out s);
            if (ok) Sync(true);
            return ok;
        }

        // Takes the oldest dough only if it is over-proofed.
        public bool ServerTryTakeOver(out DoughState s)
        {
            s = default;
            // Only the oldest slot is checked; if it is not over-proofed this returns false even
            // when a later dough is.
            if (_chamber.Count == 0 || _chamber.Slots[0].State != DoughState.OverProofed) return false;
            bool ok = _chamber.TryTakeFirst(out s);
            if (ok) Sync(true);
            return ok;
        }

        private void UpdateCapacity()
        {
            _chamber.Capacity = Capacity;
        }

        /// <summary>
        /// Scalar values sync every tick; the slot list resyncs only when the 0.25 s timer has run
        /// out.
        /// </summary>
        public void ServerTick(float dt)
        {
            UpdateCapacity();
            _chamber.Tick(dt);
            _sync -= dt;
            Sync(_sync <= 0f);
        }

        private void Sync(bool slots)
        {
            if (Count.Value != _chamber.Count) Count.Value = _chamber.Count;
            if (ReadyCount.Value != _chamber.ReadyCount) ReadyCount.Value = _chamber.ReadyCount;
            if (Over.Value != _chamber.AnyOver) Over.Value = _chamber.AnyOver;
            // Gauge is written only when it moves by more than 0.02, so 0.50 to 0.515 is skipped
            // but 0.50 to 0.53 is sent. It is forced to the chamber value once empty so it cannot
            // stay at a stale non-zero value.
            if (Mathf.Abs(Gauge.Value - _chamber.Gauge) > 0.02f
                || (_chamber.Count == 0 && Gauge.Value != 0f)) Gauge.Value = _chamber.Gauge;
            if (!slots) return;
            // Restarts the slot resync interval, including for forced syncs.
            _sync = 0.25f;
            // Trims surplus entries from the end, then overwrites changed entries and appends new
            // ones, so the list matches the slots in order.
            var slotsList = _chamber.Slots;
            while (SlotGauges.Count > slotsList.Count) SlotGauges.RemoveAt(SlotGauges.Count - 1);
            for (int i = 0; i < slotsList.Count; i++)
            {
                // For example, a gauge of 2.5 gives 250, clamped to 200; a negative gauge clamps
                // to 0.
                byte g = (byte)Mathf.Clamp(Mathf.RoundToInt(ProofRules.Gauge(slotsList[i].Seconds) * 100f), 0, 200);
                if (i >= SlotGauges.Count) SlotGauges.Add(g);
                else if (SlotGauges[i] != g) SlotGauges[i] = g;
            }
        }

        // Server tells clients to play the open/close beats.
        public event Action Used;

        [Rpc(SendTo.Everyone)]
        private void UsedRpc()
        {
            // Opens the door for 0.6 s. At 300°/s it reaches −95° in about 0.32 s, then swings
            // back.
            _openLeft = 0.6f;
            Sfx.Play(SfxId.Thud, transform.position + Vector3.up, 0.3f, 0.1f);
            // Raised on every peer, since this runs through the RPC.
            Used?.Invoke();
        }

        private void Update()
        {
            if (!IsSpawned) return;
            // The server ticks the chamber from its own Update.
            if (IsServer) ServerTick(Time.deltaTime);
            _openLeft = Mathf.Max(0f, _openLeft - Time.deltaTime);
            _doorAngle = Mathf.MoveTowards(_doorAngle, _openLeft > 0f ? -95f : 0f, 300f * Time.deltaTime);
            // The angle is negated again, so the −95 target turns the door +95° about its local y
            // axis.
            if (_door != null) _door.localRotation = _door0 * Quaternion.Euler(0f, -_doorAngle, 0f);
            if (_lamp != null && _lamp.activeSelf != Count.Value > 0) _lamp.SetActive(Count.Value > 0);
            Visuals();
            if (_status != null)
            {
                // Precedence is Broken, then Done, then Working, then Idle. Any over-proofed
                // dough outranks ready ones.
                _status.State = Over.Value ? MachineState.Broken
                    : ReadyCount.Value > 0 ? MachineState.Done
                    : Count.Value > 0 ? MachineState.Working : MachineState.Idle;
                // Progress is clamped to 0–1, although the gauge can run past 1.
                _status.Progress = Mathf.Clamp01(Gauge.Value);
                _status.Detail = Loc.F("{0}/{1} · ready {2}", Count.Value, Capacity, ReadyCount.Value);
            }
        }

        // Red when over-proofed, yellow below 1, green up to 1.6, orange past it.
        public static Color GaugeColor(float gauge, bool over)
        {
            if (over) return new Color(0.9f, 0.15f, 0.1f);
            if (gauge < 1f) return new Color(0.95f, 0.75f, 0.2f);
            if (gauge < 1.6f) return new Color(0.3f, 0.9f, 0.35f);
            return new Color(1f, 0.5f, 0.1f);
        }

        private void Visuals()
        {
            float g = Gauge.Value;
            if (gaugeFill != null)
            {
                var s = gaugeFill.localScale;
                // Width is half the gauge clamped to 0.02–2, so a gauge of 1 gives a scale of 0.5.
                s.x = Mathf.Clamp(g, 0.02f, 2f) * 0.5f;
                gaugeFill.localScale = s;
                gaugeFill.gameObject.SetActive(Count.Value > 0);
            }
            if (gaugeRenderer != null)
            {
                // A property block sets this renderer's colour without making a new material.
                _mpb ??= new MaterialPropertyBlock();
                _mpb.SetColor(BaseColor, GaugeColor(g, Over.Value));
                gaugeRenderer.SetPropertyBlock(_mpb);
            }
            if (doughSlots != null)
                for (int i = 0; i < doughSlots.Length; i++)
                {
                    if (doughSlots[i] == null) continue;
                    // Blobs past the synced count are hidden; synced entries beyond the array have
                    // no blob.
                    bool on = i < SlotGauges.Count;
                    doughSlots[i].SetActive(on);
                    if (on)
                    {
                        // Bigger loaf blob the more proofed this tray is.
                        float v = Mathf.Min(SlotGauges[i] / 100f, 1.6f);
                        doughSlots[i].transform.localScale = new Vector3(
                            0.16f + 0.04f * v, 0.07f + 0.06f * v, 0.13f + 0.03f * v);
                    }
                }
            // Toggled only when it differs from the synced Over flag.
            if (overflow != null && overflow.activeSelf != Over.Value) overflow.SetActive(Over.Value);
        }
    }

    // Line connection of the proofing cabinet. Once fed from the line, it
    // puts ready doughs on the line, and then over-proofed ones, whenever
    // the output spot is free.
    [RequireComponent(typeof(Proofer))]
    public sealed class ProoferLinePort : NetworkBehaviour, IProductPort
    {
        // Input at the door, output beside it.
        public static readonly Vector3 LocalInput = new Vector3(-0.55f, 0.9f, 0f);
        public static readonly Vector3 LocalOutput = new Vector3(0.8f, 0.9f, 0f);

        public Vector3 InputPoint => transform.TransformPoint(LocalInput);
        public Vector3 OutputPoint => transform.TransformPoint(LocalOutput);

        private Proofer _proofer;
        /// <summary>
        /// Set by the first accepted line dough and not cleared here, so output stays on
        /// afterwards.
        /// </summary>
        private bool _onLine;

        private void Awake() => _proofer = GetComponent<Proofer>();
        /// <summary>
        /// Registers with ProductPorts for the line.
        /// </summary>
        public override void OnNetworkSpawn() => ProductPorts.Register(this);
        public override void OnNetworkDespawn() => ProductPorts.Unregister(this);

        public bool ServerTryAccept(NetworkItem item)
        {
            // Rejects null, non-dough items, or doughs the proofer refuses. The accepted item is
            // despawned because the chamber keeps only its DoughState.
            if (item == null || !item.IsDough || !_proofer.ServerTryInsert(item.Dough.Value)) return false;
            item.NetworkObject.Despawn();
            _onLine = true;
            return true;
        }

        private void Update()
        {
            // Runs only on the server, and only after the proofer has been fed from the line.
            if (!IsSpawned || !IsServer || !_onLine) return;
            var at = OutputPoint;
            // Waits while the output spot is taken, so at most one dough leaves per frame.
            if (!LineOutput.SpotFree(at)) return;
            // Output faces the port's local right, toward the output side.
            var rot = Quaternion.LookRotation(transform.TransformDirection(Vector3.right), Vector3.up);
            // Ready doughs go first; over-proofed ones leave only once none are ready.
            if (_proofer.ServerTryTakeReady(out var s) || _proofer.ServerTryTakeOver(out s))
                LineOutput.ServerSpawnAt(s, at, rot);
        }
    }
}
