using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The tanker pump. The use key starts and stops it, or takes its hose end off it; the hose end
    /// goes onto a silo inlet (<see cref="Silo.ServerConnect"/>), as far as the hose reaches.
    /// Running, it moves the parked tanker's flour into that silo at <see cref="PumpRules.RateFor"/>;
    /// with the hose anywhere else the flour spills on the floor (<see cref="PumpRules.FlowFor"/>).
    /// </summary>
    public sealed class TankerPump : Station
    {
        [SerializeField] private NetworkItem hosePrefab;
        [Tooltip("Unde sta agatat capatul furtunului (local)")]
        [SerializeField] private Vector3 hook = new Vector3(0f, 1f, -0.4f);

        private readonly NetworkVariable<bool> _running = new();
        private readonly NetworkVariable<ulong> _hoseId = new(NetworkItem.Nobody);
        private readonly NetworkVariable<bool> _tankerReady = new();
        private readonly NetworkVariable<PumpRules.Flow> _flow = new();

        private MachineStatus _status;
        private float _spill;

        private NetworkItem Hose => NetworkItem.Find(_hoseId.Value);

        private Vector3 Hook => transform.TransformPoint(hook);

        /// <summary>The hose end hangs on the pump.</summary>
        private bool HoseHome => Hose != null && !Hose.IsHeld && Vector3.Distance(Hose.transform.position, Hook) < 0.35f;

        private static int Mask =>
            ShiftManager.Instance != null ? ShiftManager.Instance.OwnedUpgrades.Value : 0;

        public override void OnNetworkSpawn()
        {
            _status = MachineBoard.Register("Pump");
            if (!IsServer) return;
            var hose = Instantiate(hosePrefab, Hook, transform.rotation);
            hose.NetworkObject.Spawn();
            hose.ServerPlace(Hook, transform.rotation);
            _hoseId.Value = hose.NetworkObjectId;
        }

        public override void OnNetworkDespawn()
        {
            if (_status != null) MachineBoard.Unregister(_status);
        }

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            if (!_running.Value && HoseHome && hands.ActiveItem == null) return PumpRules.TakeHose;
            if (_running.Value) return PumpRules.Stop;
            return _tankerReady.Value ? PumpRules.Start : PumpRules.NoTanker;
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held) return;
            if (!_running.Value && HoseHome && hands.ServerActiveItem == null) hands.ServerHold(Hose);
            else _running.Value = !_running.Value;
        }

        private void Update()
        {
            if (!IsSpawned) return;
            if (IsServer) ServerPump(Time.deltaTime);
            if (_status == null) return;
            var flow = _flow.Value;
            _status.State = !_running.Value ? MachineState.Idle
                : !_tankerReady.Value ? MachineState.NoFlour
                : flow == PumpRules.Flow.Spill ? MachineState.Broken
                : flow == PumpRules.Flow.ToSilo ? MachineState.Working : MachineState.Done;
            _status.Detail = !_running.Value ? Loc.T("pump|off")
                : !_tankerReady.Value ? Loc.T("on, no tanker")
                : flow == PumpRules.Flow.Spill ? Loc.T("hose not connected!")
                : flow == PumpRules.Flow.ToSilo ? Loc.T("pumping") : FlourPitRules.SiloFull;
        }

        private void ServerPump(float dt)
        {
            var van = DeliveryVan.Nearest(transform.position);
            var hose = Hose;
            // Carried past the hose's length, it is pulled out of the hand back onto the pump.
            if (hose.IsHeld && PumpRules.TooFar(Vector3.Distance(hose.transform.position, transform.position)))
            {
                var holder = PlayerHands.ForClient(hose.HolderId.Value);
                if (holder != null && holder.ServerTakeItem(hose)) hose.ServerPlace(Hook, transform.rotation);
            }
            // The hose is at a silo when it sits on one of the inlets of the silo it reached.
            var silo = Silo.Nearest(hose.transform.position, PumpRules.ConnectRange);
            bool connected = silo != null && silo.ConnectedInlet(hose) >= 0;
            _tankerReady.Value = van != null && van.TankerReady;
            var flow = PumpRules.FlowFor(_running.Value, _tankerReady.Value, connected, silo != null && silo.IsFull);
            _flow.Value = flow;
            if (flow == PumpRules.Flow.ToSilo)
                silo.ServerFill(van.ServerDrawTank(Mathf.Min(PumpRules.RateFor(Mask) * dt, silo.Capacity - silo.Level.Value)));
            else if (flow == PumpRules.Flow.Spill && (_spill += dt) >= PumpRules.SpillEvery)
            {
                _spill = 0f;
                if (van.ServerDrawTank(1f) > 0f) ItemRegistry.ServerSpawnDough(DoughState.Flour, hose.transform.position);
            }
        }
    }
}
