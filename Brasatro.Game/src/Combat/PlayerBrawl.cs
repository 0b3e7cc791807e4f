using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Combat
{
    /// <summary>
    /// Slaps and punches (<see cref="BrawlRules"/>): the owner taps the slap key to slap and holds it
    /// to charge a punch; the server finds what the swing hits and launches a baker it hits into a
    /// ragdoll fall, or shoves a cart. Thrown items that hit a baker knock him over the same way.
    /// All of it only while the host allows player fights.
    /// </summary>
    public sealed class PlayerBrawl : NetworkBehaviour
    {
        /// <summary>How long a hit baker stays down, as long as a knocked customer.</summary>
        private const float DownFor = 2.5f;

        private PlayerInputReader _input;
        private PlayerMotor _motor;
        private PlayerRagdoll _ragdoll;
        private CharacterController _cc;
        private readonly BrawlCooldown _cooldown = new BrawlCooldown();
        private float _held;
        /// <summary>Items inside the capsule at the last step, and at this one.</summary>
        private HashSet<NetworkItem> _touching = new HashSet<NetworkItem>(), _touchingNow = new HashSet<NetworkItem>();

        private void Awake()
        {
            _input = GetComponent<PlayerInputReader>();
            _motor = GetComponent<PlayerMotor>();
            _ragdoll = GetComponent<PlayerRagdoll>();
            _cc = GetComponent<CharacterController>();
        }

        /// <summary>Owner: the slap key charges while held and swings on release.</summary>
        private void Update()
        {
            if (!IsSpawned || !IsOwner) return;
            if (_ragdoll.IsDown) { _held = 0f; return; }
            if (_input.SlapHeld) { _held += Time.deltaTime; return; }
            if (_held <= 0f) return;
            var eye = _motor.PlayerCamera.transform;
            RequestSwing(eye.position, eye.forward, _held);
            _held = 0f;
        }

        /// <summary>Swing from <paramref name="origin"/> along <paramref name="direction"/>: a slap, or a
        /// punch as strong as the key was held; nothing while the last swing cools down.</summary>
        public void RequestSwing(Vector3 origin, Vector3 direction, float heldSeconds)
        {
            bool punch = BrawlRules.IsPunch(heldSeconds);
            if (!_cooldown.TryUse(Time.time, punch)) return;
            SwingRpc(origin, direction, BrawlRules.Impulse(heldSeconds), punch);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void SwingRpc(Vector3 origin, Vector3 direction, float impulse, bool punch)
        {
            if (!SettingsStore.Current.PlayerFights || _ragdoll.IsDown) return;
            var dir = direction.normalized;
            bool landed = false;
            // The first thing in reach takes the blow: a baker, a cart, or a wall that stops it.
            foreach (var hit in Physics.BoxCastAll(origin, Vector3.one * BrawlRules.HitRadius, dir, Quaternion.identity,
                         BrawlRules.Reach, ~0, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.transform.IsChildOf(transform)) continue;
                var velocity = Launch(dir, impulse);
                if (hit.collider.GetComponentInParent<PlayerBrawl>() is { } other) { other.HitRpc(velocity); landed = true; }
                else if (hit.collider.GetComponentInParent<Cart>() is { } cart) { cart.ServerShove(velocity, impulse); landed = true; }
                break;
            }
            SwungRpc(punch, landed);
        }

        /// <summary>Every peer sees the arm swing and hears it land or miss.</summary>
        [Rpc(SendTo.Everyone)]
        private void SwungRpc(bool punch, bool landed)
        {
            if (_motor.Avatar != null) _motor.Avatar.Swing(punch);
            var sound = !landed ? SfxId.Whoosh : punch ? SfxId.Punch : SfxId.Slap;
            Sfx.Play(sound, transform.position + Vector3.up * 1.4f);
        }

        /// <summary>The hit baker's owner goes down with the blow, or is pushed further if down already.</summary>
        [Rpc(SendTo.Owner)]
        private void HitRpc(Vector3 velocity)
        {
            if (_ragdoll.IsDown) _ragdoll.PushWhileDown(velocity);
            else _ragdoll.Fall(velocity, DownFor);
        }

        /// <summary>Server: a thrown item coming into the standing baker knocks him by its
        /// <see cref="BrawlRules.ThrownImpulse"/>.</summary>
        private void FixedUpdate()
        {
            if (!IsSpawned || !IsServer) return;
            (_touching, _touchingNow) = (_touchingNow, _touching);
            _touchingNow.Clear();
            if (!_cc.enabled || _ragdoll.IsDown || !SettingsStore.Current.PlayerFights) return;
            var body = _cc.bounds;
            foreach (var c in Physics.OverlapBox(body.center, body.extents, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore))
            {
                var item = c.GetComponentInParent<NetworkItem>();
                // Only the step it comes in is the hit.
                if (item == null || item.IsHeld || !_touchingNow.Add(item) || _touching.Contains(item)) continue;
                var v = item.GetComponent<Rigidbody>().linearVelocity;
                var kind = BrawlRules.KindOf(item.IsDough, item.Dough.Value, item.IsTray);
                float impulse = BrawlRules.ThrownImpulse(kind, v.magnitude, Time.time - item.ThrownAt, item.ThrownBy == OwnerClientId);
                if (impulse <= 0f) continue;
                HitRpc(Launch(v, impulse));
                return;
            }
        }

        private static Vector3 Launch(Vector3 direction, float impulse)
        {
            var v = BrawlRules.Launch(new System.Numerics.Vector3(direction.x, direction.y, direction.z), impulse);
            return new Vector3(v.X, v.Y, v.Z);
        }
    }
}
