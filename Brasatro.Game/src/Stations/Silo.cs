/*
 * Holds a fractional flour level in a SiloTank and mirrors it to every peer through the Level
 * network variable. Portions, fill fraction and fullness are all derived from Level. A player with
 * an empty active hand and a free slot draws whole portions, while a player holding a hose end
 * docks it at the inlet nearest to them. Fills call FillingRpc and hand-outs call GateRpc. Both
 * only start short timers that Update turns into visuals and machine board status. Spawned silos
 * sit in the static All list, which Nearest searches.
 */
using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    public sealed class Silo : Station, IFlourSource
    {
        /// <summary>
        /// Filled on spawn and emptied on despawn, so it holds only spawned silos.
        /// </summary>
        public static readonly List<Silo> All = new List<Silo>();

        [SerializeField] private int capacity = 60;
        [SerializeField] private float startLevel = 20f;
        [SerializeField] private string boardName = "Silo";

        [Tooltip("Racordurile de furtun (local): pozitia fetei racordului")]
        [SerializeField] private Vector3[] inlets = { new Vector3(0.93f, 1f, 0f) };
        [Tooltip("Directia spre exterior a fiecarui racord (local)")]
        [SerializeField] private Vector3[] inletDirs = { Vector3.right };
        [SerializeField] private Vector3 outlet = new Vector3(0f, 0.65f, 0f);

        public readonly NetworkVariable<float> Level = new NetworkVariable<float>(0f);

        public int Capacity => capacity;
        public float Fill01 => capacity > 0 ? Level.Value / capacity : 0f;
        public Vector3 Outlet => transform.TransformPoint(outlet);
        /// <summary>
        /// The small tolerance absorbs float error from fractional fills, so a level of 2.99995
        /// counts as 3 portions, not 2.
        /// </summary>
        public int Portions => Mathf.FloorToInt(Level.Value + 0.0001f);
        public bool IsFull => Level.Value >= capacity - 0.0001f;

        private SiloTank _tank;
        private MachineStatus _status;
        private Transform _level, _gauge, _gate;
        private Quaternion _gauge0;
        private Vector3 _level0, _gate0;
        private float _filling, _gateT;

        void Awake()
        {
            // Built on every peer. The displayed values come from Level, which the server methods
            // copy from the tank after each change.
            _tank = new SiloTank(capacity, startLevel);
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "fx_level") _level = t;
                else if (t.name == "anim_gauge") _gauge = t;
                else if (t.name == "anim_gate") _gate = t;
            }
            if (_level) _level0 = _level.localScale;
            if (_gauge) _gauge0 = _gauge.localRotation;
            if (_gate) _gate0 = _gate.localPosition;
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);
            FlourSources.Add(this);
            // Counts spawned silos with this board name, itself included. A lone silo registers
            // with 0, a second one with the same name registers with 2, and a third with 3.
            int same = 0;
            foreach (var s in All) { if (s.boardName == boardName) same++; }
            _status = MachineBoard.Register(boardName, same > 1 ? same : 0);
            if (IsServer) Level.Value = _tank.Level;
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            FlourSources.Remove(this);
            if (_status != null) MachineBoard.Unregister(_status);
        }

        // ---- racorduri si furtun ----------------------------------------

        public Vector3 InletWorld(int i) => transform.TransformPoint(inlets[i]);
        /// <summary>
        /// The index is clamped to the last direction, so inlets beyond the direction array reuse
        /// its last entry.
        /// </summary>
        public Vector3 InletDirWorld(int i) =>
            transform.TransformDirection(inletDirs[Mathf.Min(i, inletDirs.Length - 1)]);
        public int InletCount => inlets.Length;

        /// <summary>Furtunul e conectat si inca statut la un racord.</summary>
        public int ConnectedInlet(NetworkItem hose)
        {
            // Returns the first inlet within 0.35 units of a hose end lying in the world; a null
            // or held hose gives -1.
            if (hose == null || hose.IsHeld) return -1;
            for (int i = 0; i < inlets.Length; i++)
                if (Vector3.Distance(hose.transform.position, InletWorld(i)) < 0.35f) return i;
            return -1;
        }

        public override bool AcceptsItem(NetworkItem held) =>
            held != null && held.GetComponent<HoseEndItem>() != null;

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            if (AcceptsItem(hands.ActiveItem)) return PumpRules.Connect;
            if (hands.ActiveItem != null) return null;
            if (Portions > 0) return StationHints.TakeFlour + " · " + Loc.F("{0} portions", Portions);
            return Loc.T("The silo is empty");
        }

        // ---- server: furtun apasat --------------------------------------

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held) return;
            NetworkItem active = hands.ServerActiveItem;
            if (AcceptsItem(active))
            {
                ServerConnect(hands, active);
                return;
            }

            // Drawing needs an empty active hand as well as a free slot.
            if (active != null || !hands.HasFreeSlot) return;
            if (!ServerTryDraw(1)) return;
            if (hands.ServerGive(DoughState.Flour, false))
            {
                GateRpc();
                return;
            }
            // A portion that could not be handed over is poured back, which also plays the filling
            // effect.
            ServerFill(1f);     // n-ai spatiu in mana: tot inapoi
        }

        /// <summary>Server: agata ia furtunul si il leaga de cel mai apropiat racord.</summary>
        public bool ServerConnect(PlayerHands hands, NetworkItem hose)
        {
            // racordul cel mai apropiat de jucator
            int best = 0;
            // The inlet is chosen by distance to the player, not to the hose; on ties the lower
            // index is kept.
            float bd = float.MaxValue;
            for (int i = 0; i < inlets.Length; i++)
            {
                float d = Vector3.Distance(hands.transform.position, InletWorld(i));
                if (d < bd) { bd = d; best = i; }
            }

            if (!hands.ServerTakeItem(hose)) return false;
            Vector3 dir = InletDirWorld(best);
            // The hose sits 0.06 outward from the inlet face and looks back into it; if
            // ServerTakeItem failed, nothing was moved.
            hose.ServerPlace(InletWorld(best) + dir * 0.06f,
                Quaternion.LookRotation(-dir, Vector3.up));
            return true;
        }

        // ---- server: rezervor --------------------------------------------

        public bool ServerTryDraw(int portions)
        {
            if (!_tank.TryDraw(portions)) return false;
            Level.Value = _tank.Level;
            return true;
        }

        public float ServerFill(float amount)
        {
            // Fill returns how much the tank actually accepted; Level and the effect change only
            // when something went in.
            float got = _tank.Fill(amount);
            if (got > 0f)
            {
                Level.Value = _tank.Level;
                FillingRpc();
            }
            return got;
        }

        /// <summary>
        /// Sent to every peer, the host too, so each shows the fill and gate effects.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        void FillingRpc() { _filling = 0.5f; }

        [Rpc(SendTo.Everyone)]
        void GateRpc()
        {
            _gateT = 0.6f;
            Audio.Sfx.Play(SfxId.Pickup, Outlet, 0.6f, 0.1f);
        }

        // ---- vizual -------------------------------------------------------

        void Update()
        {
            if (!IsSpawned) return;
            float f = Fill01;
            _filling = Mathf.Max(0f, _filling - Time.deltaTime);
            _gateT = Mathf.Max(0f, _gateT - Time.deltaTime);
            // The Y scale follows the fill fraction with a 0.001 floor, so an empty silo keeps a
            // sliver instead of collapsing to zero.
            if (_level)
                _level.localScale = new Vector3(_level0.x,
                    _level0.y * Mathf.Max(0.001f, f), _level0.z);
            if (_gauge)
                _gauge.localRotation = _gauge0 * Quaternion.Euler(0f, 0f, -270f * f);
            if (_gate)
                _gate.localPosition = _gate0 + (_gateT > 0f ? Vector3.right * 0.1f : Vector3.zero);

            if (_status != null)
            {
                // The state is NoFlour below one whole portion, Working for 0.5 s after each fill,
                // and otherwise Idle.
                _status.State = Portions <= 0 ? MachineState.NoFlour
                    : (_filling > 0f ? MachineState.Working : MachineState.Idle);
                _status.Progress = f;
                _status.Detail = SiloTank.Detail(f);
            }
        }

        public static Silo Nearest(Vector3 p, float maxDistance)
        {
            Silo best = null;
            float bd = maxDistance;
            foreach (var s in All)
            {
                float d = Vector3.Distance(p, s.transform.position);
                // Because of <=, a later silo at the same distance wins; with no silo in range the
                // result is null.
                if (d <= bd) { bd = d; best = s; }
            }
            return best;
        }
    }
}
