using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Items;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The flour van. An order from the terminal sends it on a <see cref="DeliveryRun"/>: it drives
    /// in along its route (<see cref="VanRoute"/>) to where it stands, unloads the sacks onto its
    /// pallet as flour-sack items, or as a tanker waits for the pump to draw it dry, then leaves.
    /// Its "Flour delivery" card on the machine board says how the delivery goes.
    /// </summary>
    public sealed class DeliveryVan : NetworkBehaviour
    {
        private static readonly List<DeliveryVan> All = new List<DeliveryVan>();

        [Tooltip("Duba care intra si iese pe drum")]
        [SerializeField] private Transform body;
        [Tooltip("Paletul pe care se descarca sacii")]
        [SerializeField] private Transform pallet;
        [SerializeField] private NetworkItem sackPrefab;

        private readonly NetworkVariable<VanPhase> _phase = new(VanPhase.Away);
        private readonly NetworkVariable<FlourOrderKind> _kind = new();
        private readonly NetworkVariable<float> _timer = new();
        private readonly NetworkVariable<float> _arrival = new();
        private readonly NetworkVariable<float> _tank = new();

        /// <summary>The server's run; the variables above mirror it for every peer.</summary>
        private readonly DeliveryRun _run = new DeliveryRun();
        /// <summary>Server: the sack put on each place of the pallet.</summary>
        private readonly NetworkItem[] _onPallet = new NetworkItem[PalletRules.Capacity];
        private MachineStatus _status;

        /// <summary>Away is the idle phase, as in <see cref="DeliveryRun.Busy"/>.</summary>
        public bool Busy => _phase.Value != VanPhase.Away;

        /// <summary>Server: a tanker stands here with flour in it.</summary>
        public bool TankerReady => _run.TankerReady;

        /// <summary>The van nearest the point, or null when there is none.</summary>
        public static DeliveryVan Nearest(Vector3 position)
        {
            DeliveryVan best = null;
            float bd = float.MaxValue;
            foreach (var v in All)
            {
                float d = Vector3.Distance(position, v.transform.position);
                if (d < bd) { bd = d; best = v; }
            }
            return best;
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);
            _status = MachineBoard.Register("Flour delivery");
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            if (_status != null) MachineBoard.Unregister(_status);
        }

        /// <summary>Server: send the van out; a van already on a run takes no new order.</summary>
        public void ServerOrder(FlourOrderKind kind, int sacks, float delay)
        {
            if (_run.Start(kind, sacks, delay)) Sync();
        }

        /// <summary>Server: flour drawn from a parked tanker, never more than it holds.</summary>
        public float ServerDrawTank(float amount) => _run.DrawTank(amount);

        private void Update()
        {
            if (!IsSpawned) return;
            if (IsServer)
            {
                if (_run.Tick(Time.deltaTime)) ServerUnload(_run.Sacks);
                Sync();
            }
            var phase = _phase.Value;
            if (body != null)
            {
                if (body.gameObject.activeSelf != VanRoute.Visible(phase)) body.gameObject.SetActive(VanRoute.Visible(phase));
                // It comes in from the entry distance behind where it stands.
                body.position = Vector3.Lerp(transform.position - transform.forward * VanRoute.DefaultEntryDistance,
                    transform.position, VanRoute.Progress(phase, _timer.Value));
            }
            if (_status != null)
            {
                _status.State = Busy ? MachineState.Working : MachineState.Idle;
                _status.Progress = VanRoute.Progress(phase, _timer.Value);
                _status.Detail = Detail(phase, _kind.Value, _arrival.Value, _tank.Value);
            }
        }

        private static string Detail(VanPhase phase, FlourOrderKind kind, float arrival, float tank) => phase switch
        {
            VanPhase.OnTheWay => Loc.F("arrives in {0} s", Mathf.CeilToInt(arrival)),
            VanPhase.Arriving => Loc.T("pulling into the yard"),
            VanPhase.Parked => kind == FlourOrderKind.Tanker
                ? Loc.F("tanker {0} portions", Mathf.CeilToInt(tank)) : Loc.T("unloading the sacks"),
            VanPhase.Leaving => Loc.T("leaving"),
            _ => "",
        };

        private void Sync()
        {
            _phase.Value = _run.Phase;
            _kind.Value = _run.Kind;
            _timer.Value = _run.Timer;
            _arrival.Value = _run.SecondsToArrival;
            _tank.Value = _run.TankPortions;
        }

        /// <summary>Server: the sacks go onto the free places of the pallet, as many as it takes.</summary>
        private void ServerUnload(int sacks)
        {
            int lying = 0;
            for (int i = 0; i < _onPallet.Length; i++)
                if (OnPallet(i)) lying++;
                else _onPallet[i] = null;
            int n = PalletRules.Accept(lying, sacks);
            for (int i = 0; i < _onPallet.Length && n > 0; i++)
            {
                if (_onPallet[i] != null) continue;
                var sack = Instantiate(sackPrefab, Place(i), pallet.rotation);
                sack.NetworkObject.Spawn();
                sack.ServerPlace(Place(i), pallet.rotation);
                _onPallet[i] = sack;
                n--;
            }
        }

        /// <summary>The sack put there still lies there: nobody took it or knocked it off.</summary>
        private bool OnPallet(int i)
        {
            var sack = _onPallet[i];
            return sack != null && !sack.IsHeld && Vector3.Distance(sack.transform.position, Place(i)) < 0.2f;
        }

        /// <summary>The pallet's places: two layers of two by two.</summary>
        private Vector3 Place(int i) =>
            pallet.TransformPoint(new Vector3(i % 2 * 0.5f - 0.25f, i / 4 * 0.3f, i / 2 % 2 * 0.4f - 0.2f));
    }
}
