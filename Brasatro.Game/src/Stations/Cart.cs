using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The push cart: a container (<see cref="ProductSlots"/>) on wheels. Pushed, it rolls up to
    /// <see cref="CartRules.PushSpeed"/>; grabbed by the handle (G, see <see cref="StationCarrier"/>),
    /// the server walks it in front of its holder. A hard shove, a crash or a hard turn tips it over
    /// (<see cref="CartRules"/>); E stands it up again.
    /// </summary>
    [RequireComponent(typeof(ProductSlots))]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class Cart : Station
    {
        private const float PushReach = 4.5f;

        private static readonly List<Cart> All = new List<Cart>();

        [Tooltip("From the cart's middle to the end of its handle")]
        [SerializeField] private float handle = 0.31f;

        /// <summary>The client holding the handle, <see cref="NetworkItem.Nobody"/> for none.</summary>
        public readonly NetworkVariable<ulong> Holder = new(NetworkItem.Nobody);
        /// <summary>Lying on its side, by <see cref="CartRules.IsTipped"/>.</summary>
        public readonly NetworkVariable<bool> Tipped = new();

        private ProductSlots _slots;
        private Rigidbody _rb;
        private Transform _view;
        private Vector3 _holderWas;
        private float _holderSpeed;

        public ProductSlots Slots => _slots;
        public bool IsHeld => Holder.Value != NetworkItem.Nobody;

        private void Awake()
        {
            _slots = GetComponent<ProductSlots>();
            _rb = GetComponent<Rigidbody>();
            _view = transform.Find("Vizual");
        }

        public override void OnNetworkSpawn() => All.Add(this);
        public override void OnNetworkDespawn() => All.Remove(this);

        /// <summary>The cart this client holds, or null.</summary>
        public static Cart HeldBy(ulong clientId)
        {
            foreach (var c in All)
                if (c != null && c.IsSpawned && c.Holder.Value == clientId) return c;
            return null;
        }

        /// <summary>Where a cart whose handle is <paramref name="offset"/> from its middle stands in front of its holder.</summary>
        public static (Vector3 position, Quaternion rotation) HoldPose(Transform holder, float offset)
        {
            var fwd = holder.forward; fwd.y = 0f;
            fwd = fwd.sqrMagnitude < 0.0001f ? Vector3.forward : fwd.normalized;
            return (holder.position + fwd * (CartRules.HandleGap + offset), Quaternion.LookRotation(fwd));
        }

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            if (Tipped.Value) return CartRules.RightIt;
            var item = hands.ActiveItem;
            bool tray = item != null && item.IsTray;
            var hint = ProductStack.Hint(CartRules.Texts, _slots.Filter, tray ? null : held,
                item != null && item.Reject.Value, tray, tray && item.Contents.HasAnyFor(_slots),
                _slots.Count, _slots.Capacity);
            // Someone else's cart only says so when there is nothing else to say.
            return CartRules.WithHandle(hint, Holder.Value == hands.OwnerClientId, !IsHeld) ?? (IsHeld ? CartRules.BusyHint : null);
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held) return;
            if (Tipped.Value) ServerRight();
            else hands.ServerUseContainer(_slots);
        }

        /// <summary>Server: the baker takes the handle. False when it is taken, tipped, or he has a cart already.</summary>
        public bool ServerGrab(PlayerHands hands)
        {
            if (hands == null || IsHeld || Tipped.Value || HeldBy(hands.OwnerClientId) != null) return false;
            _holderWas = hands.transform.position;
            Holder.Value = hands.OwnerClientId;
            return true;
        }

        public void ServerRelease(ulong clientId)
        {
            if (Holder.Value != clientId) return;
            Holder.Value = NetworkItem.Nobody;
            _rb.linearVelocity = Vector3.zero;
        }

        /// <summary>Server: a push on the body brings it up to the push speed along <paramref name="direction"/>.</summary>
        public void ServerPush(PlayerHands hands, Vector3 direction)
        {
            if (IsHeld || Tipped.Value) return;
            var target = GetComponent<Collider>().ClosestPoint(hands.transform.position);
            if (Vector3.Distance(hands.transform.position, target) > PushReach) return;
            direction.y = 0f;
            direction = direction.normalized;
            _rb.linearVelocity += direction * CartRules.PushBoost(Vector3.Dot(_rb.linearVelocity, direction));
            PushedRpc();
        }

        /// <summary>Server: a blow on the cart; one hard enough tips it.</summary>
        public void ServerShove(Vector3 velocity, float impulse)
        {
            if (Tipped.Value) return;
            if (CartRules.ShoveTips(impulse)) ServerTip(velocity);
            else _rb.linearVelocity += new Vector3(velocity.x, 0f, velocity.z);
        }

        /// <summary>Server: over on its side, falling toward <paramref name="toward"/>; the holder loses it.</summary>
        private void ServerTip(Vector3 toward)
        {
            toward.y = 0f;
            if (toward.sqrMagnitude < 0.0001f) toward = transform.forward;
            Holder.Value = NetworkItem.Nobody;
            _rb.linearVelocity = Vector3.zero;
            transform.rotation = Quaternion.AngleAxis(90f, Vector3.Cross(Vector3.up, toward.normalized)) * transform.rotation;
            PushedRpc();
        }

        /// <summary>Server: back on its wheels, facing the way it lay.</summary>
        private void ServerRight()
        {
            var fwd = transform.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.0001f) fwd = transform.up;
            fwd.y = 0f;
            _rb.linearVelocity = Vector3.zero;
            transform.SetPositionAndRotation(transform.position + Vector3.up * 0.05f, Quaternion.LookRotation(fwd.normalized));
        }

        private void FixedUpdate()
        {
            if (!IsSpawned || !IsServer) return;
            bool tipped = CartRules.IsTipped(transform.up.y);
            if (Tipped.Value != tipped) Tipped.Value = tipped;
            if (!IsHeld) return;

            var holder = PlayerHands.ForClient(Holder.Value);
            if (holder == null) { Holder.Value = NetworkItem.Nobody; return; }
            float dt = Time.deltaTime;

            // Walked toward the grip's pose, no faster than the holder allows, turning at most MaxTurnRate.
            var (want, wantRot) = HoldPose(holder.transform, handle);
            var step = want - transform.position; step.y = 0f;
            var velocity = Vector3.ClampMagnitude(step / dt, CartRules.HoldSpeedLimit(_holderSpeed));
            float turn = Mathf.DeltaAngle(transform.eulerAngles.y, wantRot.eulerAngles.y) * Mathf.Deg2Rad / dt;
            turn = Mathf.Clamp(turn, -CartRules.MaxTurnRate, CartRules.MaxTurnRate);
            if (CartRules.TurnTips(_holderSpeed, turn)) { ServerTip(velocity); return; }
            _rb.linearVelocity = new Vector3(velocity.x, _rb.linearVelocity.y, velocity.z);
            _rb.MoveRotation(Quaternion.Euler(0f, transform.eulerAngles.y + turn * Mathf.Rad2Deg * dt, 0f));
        }

        /// <summary>The server times the holder's pace each frame, after he moved; the holder's own
        /// screen shows the model at the grip's pose at once, ahead of the server.</summary>
        private void LateUpdate()
        {
            if (!IsSpawned) return;
            if (IsServer && PlayerHands.ForClient(Holder.Value) is { } holder)
            {
                _holderSpeed = Vector3.Distance(holder.transform.position, _holderWas) / Time.deltaTime;
                _holderWas = holder.transform.position;
            }
            if (_view == null) return;
            var mine = !IsServer && Holder.Value == NetworkManager.LocalClientId ? PlayerHands.ForClient(Holder.Value) : null;
            if (mine == null) { _view.localPosition = Vector3.zero; _view.localRotation = Quaternion.identity; return; }
            var (position, rotation) = HoldPose(mine.transform, handle);
            _view.SetPositionAndRotation(position, rotation);
        }

        /// <summary>Server: running into something hard tips it.</summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (!IsSpawned || !IsServer || Tipped.Value) return;
            if (CartRules.CrashTips(collision.relativeVelocity.magnitude)) ServerTip(collision.relativeVelocity);
        }

        [Rpc(SendTo.Everyone)]
        private void PushedRpc() => Sfx.Play(SfxId.Push, transform.position + Vector3.up * 0.5f);
    }
}
