using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The water hose (an upgrade): a reel with the nozzle on its hook, there once the bakery owns
    /// it. Take the nozzle, hold the use key to spray where it points (a mixer's bowl fills), hang
    /// it back. Past <see cref="HoseRules.Length"/> from the reel it pulls the baker back; past
    /// <see cref="HoseRules.RipAt"/> it rips out of the hand and springs back onto the hook.
    /// </summary>
    public sealed class WaterHose : Station
    {
        [SerializeField] private NetworkItem nozzlePrefab;
        [SerializeField] private Vector3 hook = new Vector3(0f, 1.2f, -0.3f);

        public readonly NetworkVariable<bool> Spraying = new NetworkVariable<bool>();
        /// <summary>The water supply is clogged: only air comes out.</summary>
        public readonly NetworkVariable<bool> Dry = new NetworkVariable<bool>();
        private readonly NetworkVariable<ulong> _nozzleId = new NetworkVariable<ulong>(NetworkItem.Nobody);

        private static readonly List<WaterHose> All = new List<WaterHose>();
        private float _sprayUntil;
        private Vector3 _from, _direction;

        /// <summary>The nozzle item, null until the hose is installed.</summary>
        public NetworkItem NozzleItem => NetworkItem.Find(_nozzleId.Value);

        /// <summary>The hose whose nozzle this item is, or null.</summary>
        public static WaterHose Of(NetworkItem item)
        {
            if (item == null) return null;
            foreach (var h in All)
                if (h != null && h.NozzleItem == item) return h;
            return null;
        }

        public override void OnNetworkSpawn() => All.Add(this);
        public override void OnNetworkDespawn() => All.Remove(this);

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            var nozzle = NozzleItem;
            if (nozzle == null) return null;
            if (hands.ActiveItem == nozzle) return HoseRules.PutBack;
            return !nozzle.IsHeld && hands.HasFreeSlot ? HoseRules.TakeHose : null;
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            var nozzle = NozzleItem;
            if (held || nozzle == null) return;
            if (hands.ServerActiveItem == nozzle) { if (hands.ServerTakeItem(nozzle)) Hang(nozzle); }
            else if (!nozzle.IsHeld) hands.ServerHold(nozzle);
        }

        /// <summary>Server: the nozzle sprays along this ray for a moment; sent again and again
        /// while the key stays down.</summary>
        public void ServerSpray(Vector3 from, Vector3 direction)
        {
            _sprayUntil = Time.time + KneadProgress.HoldTimeout;
            _from = from;
            _direction = direction;
        }

        private void Hang(NetworkItem nozzle) => nozzle.ServerPlace(transform.TransformPoint(hook), transform.rotation);

        private void Update()
        {
            if (!IsSpawned) return;
            var nozzle = NozzleItem;
            if (nozzle == null) { if (IsServer) ServerInstall(); return; }
            if (IsServer && Dry.Value == WaterSupply.Flowing) Dry.Value = !WaterSupply.Flowing;
            var holder = nozzle.IsHeld ? PlayerHands.ForClient(nozzle.HolderId.Value) : null;
            bool spraying = holder != null && Time.time < _sprayUntil;
            if (IsServer && Spraying.Value != spraying) Spraying.Value = spraying;
            if (holder == null) return;
            var tension = HoseRules.TensionAt(Vector3.Distance(transform.position, holder.transform.position));

            // The holder's own peer moves the baker, so the pull is felt there.
            if (holder.IsOwner && tension == HoseRules.Tension.Pull)
            {
                var back = transform.position - holder.transform.position;
                back.y = 0f;
                holder.GetComponent<CharacterController>().Move(back.normalized * (HoseRules.PullImpulse * Time.deltaTime));
            }
            if (!IsServer) return;
            if (tension == HoseRules.Tension.Rip && holder.ServerTakeItem(nozzle)) { Hang(nozzle); return; }
            if (!spraying || Dry.Value || !Physics.Raycast(_from, _direction, out var hit, HoseRules.Reach, ~0, QueryTriggerInteraction.Ignore)) return;
            var table = hit.collider.GetComponentInParent<KneadTable>();
            if (table != null) table.ServerPourWater(HoseRules.FlowPerSecond * Time.deltaTime);
        }

        /// <summary>Server: once the bakery owns the hose, its nozzle appears on the hook.</summary>
        private void ServerInstall()
        {
            var shift = ShiftManager.Instance;
            if (nozzlePrefab == null || shift == null || !Upgrades.Has(shift.OwnedUpgrades.Value, UpgradeId.WaterHose)) return;
            var nozzle = Instantiate(nozzlePrefab, transform.TransformPoint(hook), transform.rotation);
            nozzle.NetworkObject.Spawn(destroyWithScene: true);
            _nozzleId.Value = nozzle.NetworkObjectId;
            Hang(nozzle);
        }
    }
}
