using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Items
{
    /// <summary>
    /// Anything a baker can carry: dough in any state, a tray with its contents, a water jug, a
    /// flour sack, a hose end, a packed box. The server owns where it is: held (follows the hand of
    /// <see cref="HolderId"/>), placed (resting, kinematic) or loose (falling and rolling).
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class NetworkItem : NetworkBehaviour
    {
        public enum Kind { Dough, Tray, Jug, Other }

        /// <summary>HolderId of an item nobody holds; 0 can't mean nobody, it is the host.</summary>
        public const ulong Nobody = ulong.MaxValue;

        [SerializeField] private Kind kind;

        public readonly NetworkVariable<DoughState> Dough = new();
        public readonly NetworkVariable<bool> Reject = new();
        /// <summary>A jug that has been filled at the sink.</summary>
        public readonly NetworkVariable<bool> Water = new();
        public readonly NetworkVariable<ulong> HolderId = new(Nobody);
        private readonly NetworkVariable<bool> _placed = new();

        private static readonly Dictionary<ulong, NetworkItem> Spawned = new Dictionary<ulong, NetworkItem>();
        private static int _culledFrame = -1;

        private Rigidbody _rb;
        private Collider[] _colliders;
        private Renderer[] _renderers;
        private MeshFilter[] _meshes;
        private ProductSlots _contents;
        private float _idle;

        public bool IsDough => kind == Kind.Dough;
        public bool IsTray => kind == Kind.Tray;
        public bool IsJug => kind == Kind.Jug;
        public bool IsHeld => HolderId.Value != Nobody;
        /// <summary>Resting where it was put (kinematic), rather than loose physics.</summary>
        public bool IsPlaced => _placed.Value;
        /// <summary>A tray's contents.</summary>
        public ProductSlots Contents => _contents;
        public MeshFilter[] Meshes => _meshes;
        public Collider[] Colliders => _colliders;
        /// <summary>Server: who last threw it (<see cref="Nobody"/> when dropped) and when.</summary>
        public ulong ThrownBy { get; private set; } = Nobody;
        public float ThrownAt { get; private set; } = float.NegativeInfinity;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            _colliders = GetComponentsInChildren<Collider>(true);
            _renderers = GetComponentsInChildren<Renderer>(true);
            _meshes = GetComponentsInChildren<MeshFilter>(true);
            _contents = GetComponent<ProductSlots>();
        }

        /// <summary>The spawned item with this id, or null when it's gone.</summary>
        public static NetworkItem Find(ulong networkObjectId) =>
            Spawned.TryGetValue(networkObjectId, out var item) && item != null ? item : null;

        public override void OnNetworkSpawn()
        {
            Spawned[NetworkObjectId] = this;
            HolderId.OnValueChanged += OnHolderChanged;
            OnHolderChanged(Nobody, HolderId.Value);
        }

        public override void OnNetworkDespawn()
        {
            Spawned.Remove(NetworkObjectId);
            HolderId.OnValueChanged -= OnHolderChanged;
        }

        /// <summary>Held items don't collide and stay kinematic; their hand moves them.</summary>
        private void OnHolderChanged(ulong _, ulong now)
        {
            bool held = now != Nobody;
            foreach (var c in _colliders) c.enabled = !held;
            if (held) _rb.isKinematic = true;
            else foreach (var r in _renderers) r.enabled = true;
        }

        /// <summary>Server: let go of it (no holder) and put it at rest at this pose.</summary>
        public void ServerPlace(Vector3 position, Quaternion rotation)
        {
            HolderId.Value = Nobody;
            _placed.Value = true;
            _rb.isKinematic = true;
            _rb.linearVelocity = Vector3.zero;
            transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>Server: take it off whatever it rested on and push it.</summary>
        public void ServerKnock(Vector3 impulse)
        {
            _placed.Value = false;
            _rb.isKinematic = false;
            _rb.AddForce(impulse, ForceMode.Impulse);
        }

        /// <summary>Server: nobody holds it any more; it falls from where it is with this velocity
        /// (thrown when there is one, or dropped by a holder who fell).</summary>
        public void ServerRelease(Vector3 velocity, bool fell = false, ulong thrower = Nobody)
        {
            ThrownBy = thrower;
            ThrownAt = Time.time;
            HolderId.Value = Nobody;
            _placed.Value = false;
            _rb.isKinematic = false;
            _rb.linearVelocity = velocity;
            // A thrown tray drops everything on it.
            if (IsTray && _contents != null && TrayRules.Scatters(velocity.sqrMagnitude > 0f, fell)) ServerScatter();
        }

        /// <summary>Server: every piece on the tray becomes a loose item around it.</summary>
        private void ServerScatter()
        {
            while (_contents.ServerTake(out var s, out var reject))
            {
                var spread = Random.insideUnitSphere * TrayRules.ScatterSpread;
                spread.y = Mathf.Abs(spread.y);
                var piece = ItemRegistry.ServerSpawnDough(s, transform.position + Vector3.up * 0.2f);
                piece.Reject.Value = reject;
                piece.ServerKnock(spread);
            }
        }

        private void LateUpdate()
        {
            if (!IsSpawned) return;
            if (IsHeld)
            {
                // Held: the active one sits in the hand, the other slots are carried out of sight.
                var hands = PlayerHands.ForClient(HolderId.Value);
                if (hands == null) return;
                bool inHand = hands.ActiveItem == this;
                foreach (var r in _renderers) r.enabled = inHand;
                transform.SetPositionAndRotation(hands.HoldPoint, hands.transform.rotation);
                return;
            }
            if (!IsServer) return;
            // Loose dough that stands still too long goes, and so does the oldest past the ceiling.
            bool loose = PlaceRules.CountsAsLoose(IsHeld, IsPlaced);
            _idle = loose && IsDough ? ItemLimits.Idle(_idle, _rb.linearVelocity.magnitude, Time.deltaTime) : 0f;
            if (ItemLimits.Expired(_idle)) { NetworkObject.Despawn(); return; }
            if (_culledFrame != Time.frameCount) { _culledFrame = Time.frameCount; ServerCull(); }
        }

        private static void ServerCull()
        {
            var loose = new List<NetworkItem>();
            foreach (var item in Spawned.Values)
                if (item != null && item.IsDough && PlaceRules.CountsAsLoose(item.IsHeld, item.IsPlaced)) loose.Add(item);
            int excess = ItemLimits.Excess(loose.Count);
            if (excess == 0) return;
            loose.Sort((a, b) => b._idle.CompareTo(a._idle));
            for (int i = excess - 1; i >= 0; i--) loose[i].NetworkObject.Despawn();
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!IsSpawned || !IsServer || IsHeld) return;
            // Good bread that lands on the floor can't be sold any more.
            var contact = collision.GetContact(0);
            if (IsDough && Rejects.BecomesReject(Dough.Value, Reject.Value, contact.point.y, contact.normal.y))
            {
                Reject.Value = true;
                // Each one takes from a won shift's bonus.
                if (Shift.ShiftManager.Instance != null) Shift.ShiftManager.Instance.ServerAddReject();
            }
            // A hard hit takes a placed item off its table.
            if (IsPlaced && PlaceRules.Knocked(collision.relativeVelocity.magnitude))
                ServerKnock(-collision.relativeVelocity * 0.5f * _rb.mass);
        }
    }
}
