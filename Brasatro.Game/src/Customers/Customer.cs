using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Customers
{
    /// <summary>
    /// One customer. It walks in to a shelf, stands in front of it and
    /// waits, takes one piece and walks out. A hard enough bump from
    /// anything with a rigidbody knocks it over.
    /// </summary>
    public sealed class Customer : NetworkBehaviour
    {
        [SerializeField] private BakerRagdoll ragdoll;
        // Its body: the same avatar the player uses, so the walking gait
        // is driven the same way.
        [SerializeField] private BakerAvatar avatar;
        [SerializeField] private Material[] looks;
        [SerializeField] private GameObject bread;

        // The way in up to the spot in front of the shelf; later the way out.
        private readonly List<Vector3> _route = new List<Vector3>();
        private Vector3[] _outPath;
        private ShopShelf _shelf;
        private Vector3 _standAt;

        private Leg _leg;
        private int _next;
        private float _buyLeft;

        /// <summary>What it looks like. The server writes it at spawn,
        /// every client reads it.</summary>
        public readonly NetworkVariable<byte> Look = new NetworkVariable<byte>();

        /// <summary>Whether it carries a piece. The server decides it, and
        /// every client shows it.</summary>
        public readonly NetworkVariable<bool> HasBread = new NetworkVariable<bool>();

        private readonly NetworkVariable<byte> _phase = new NetworkVariable<byte>();
        private readonly RagdollFlow _flow = new RagdollFlow();

        // Re-read from the scene every few moments, not every frame.
        private PlayerMotor[] _players = new PlayerMotor[0];
        private float _nextPlayersScan;

        // The body capsule: switched off while the ragdoll is down.
        private Collider _body;

        /// <summary>Lying on the ground as a ragdoll.</summary>
        public bool IsDown => ragdoll != null && ragdoll.IsDown;

        /// <summary>The piece, once the shelf gave it up.</summary>
        public bool Bought { get; private set; }

        /// <summary>The shelf this one came to buy from.</summary>
        public ShopShelf Shelf => _shelf;

        private enum Leg : byte { In, Buying, Out }

        /// <summary>Every customer alive.</summary>
        public static readonly List<Customer> All = new List<Customer>();

        private void Awake()
        {
            _body = GetComponent<Collider>();
            // The ragdoll's own colliders never collide with the capsule.
            if (_body != null && ragdoll != null)
                foreach (Collider c in ragdoll.GetComponentsInChildren<Collider>(true))
                    if (c != _body) Physics.IgnoreCollision(c, _body);

            // No piece at birth.
            if (bread != null) bread.SetActive(false);
            // The walk speed is measured from this point, so the first frame does not read a jump
            // from the origin as speed.
            _lastPos = transform.position;
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);

            // Both values can change after spawn, so the subscriptions keep the look and the piece
            // in step; the direct calls below cover values that arrived before them.
            Look.OnValueChanged += (_, now) => ApplyLook(now);
            HasBread.OnValueChanged += (_, now) =>
            {
                if (bread != null) bread.SetActive(now);
            };
            _phase.OnValueChanged += OnPhaseChanged;
            ApplyLook(Look.Value);
            if (bread != null) bread.SetActive(HasBread.Value);

            if (!IsServer)
            {
                // The ragdoll follows the server's transform from now on.
                // A client that joins during a fall starts it lying down.
                ragdoll.SetFollow(transform);
                // Zero velocity: a late joiner only needs the pose, and the server's transform
                // drives it from here. The capsule is off, as in FallRpc.
                if (_phase.Value == (byte)RagdollPhase.Down)
                {
                    if (_body != null) _body.enabled = false;
                    ragdoll.Begin(Vector3.zero);
                }
            }
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            // Only the phase handler is removed; the lambdas on Look and HasBread stay on those
            // variables.
            _phase.OnValueChanged -= OnPhaseChanged;
        }

        private void ApplyLook(byte look)
        {
            if (looks == null || looks.Length == 0) return;
            // The modulo keeps any byte in range, so more looks than materials wrap round instead
            // of throwing.
            Material m = looks[look % looks.Length];
            foreach (SkinnedMeshRenderer r in GetComponentsInChildren<SkinnedMeshRenderer>(true))
                r.sharedMaterial = m;
        }

        public void ServerInit(IList<Vector3> pathIn, IList<Vector3> pathOut, ShopShelf shelf, Vector3 standAt, byte look)
        {
            _route.Clear();
            _route.AddRange(pathIn);
            // The stand spot is the last point of the way in, so reaching the end of the route
            // means being at the shelf.
            _route.Add(standAt);
            // A copy, so the caller's list can change after this without moving the way out.
            _outPath = new Vector3[pathOut.Count];
            pathOut.CopyTo(_outPath, 0);
            _shelf = shelf;
            _standAt = standAt;
            _leg = Leg.In;
            _next = 0;
            // Set last, after spawn, so the change reaches every client as a value change.
            Look.Value = look;  // after the route: the clients read it on change
        }

        private void Update()
        {
            // The legs follow the ground speed, on every peer.
            UpdateWalkAnimation();

            // Clients only animate; the route, buying and falls are run on the server alone.
            if (!IsSpawned || !IsServer) return;
            ServerStep(Time.deltaTime);
        }

        /// <summary>One server tick: the falling and getting-up state,
        /// then the walk.</summary>
        public void ServerStep(float dt)
        {
            RagdollPhase was = _flow.Phase;
            RagdollPhase now = _flow.Tick(dt);
            if (was != now)
            {
                // The recovery runs before the new phase is written, so the clients see Animated
                // only once the server body is back up.
                if (now == RagdollPhase.GettingUp) GetUp();
                _phase.Value = (byte)now;  // every client sees the same states
            }

            if (ragdoll.IsDown)
            {
                // On the ground: the root stays with the hips.
                FollowHips();
                return;
            }
            // Getting up is neither down nor standing: it neither walks nor buys until the flow
            // returns Animated.
            if (now != RagdollPhase.Animated)
            {
                return;
            }

            if (_leg == Leg.Buying)
            {
                // At the shelf it turns to it and waits for _buyLeft, then
                // takes the piece and heads out.
                Face(_shelf != null
                    ? _shelf.transform.position - transform.position
                    : transform.forward, dt);

                _buyLeft -= dt;
                if (_buyLeft > 0f) return;

                // False when the shelf is gone or empty by the time the wait ends; it still
                // leaves, without a piece.
                Bought = _shelf != null && _shelf.ServerSellOne(ShiftManager.Instance);
                HasBread.Value = Bought;
                _leg = Leg.Out;
                _route.Clear();
                _route.AddRange(_outPath);
                _next = 0;
                return;
            }
            if (_next >= _route.Count)
            {
                // End of the way in: start buying. End of the way out: gone,
                // with or without a piece.
                if (_leg == Leg.In)
                {
                    _leg = Leg.Buying;
                    _buyLeft = CustomerRules.BuySeconds;
                    return;
                }
                // The end of the way out; only the server gets here.
                NetworkObject.Despawn();
                return;
            }
            if (Blocked()) return;

            // Walk on the level plane, then take the target's height.
            Vector3 target = _route[_next];
            Vector3 at = transform.position;
            // The flat distance decides arrival, so a slope between points never holds it short of
            // one.
            Vector3 next = new Vector3(target.x, at.y, target.z);
            Face(next - at, dt);
            Vector3 to = Vector3.MoveTowards(at, next, CustomerRules.WalkSpeed * dt);
            to.y = target.y;
            transform.position = to;
            // At 1.8 per second and 60 frames one step is 0.03, more than ArriveDist, so
            // MoveTowards landing exactly on the point is what ends most legs.
            if ((next - to).sqrMagnitude < ArriveDist * ArriveDist) _next++;
        }

        private void Face(Vector3 dir, float dt)
        {
            dir.y = 0f;
            if (dir.sqrMagnitude < 1e-4f) return;
            // At most 360 degrees per second; GetUp passes dt of 1 to turn fully at once.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), CustomerRules.TurnDegPerSec * dt);
        }

        /// <summary>A player close in front of it: it waits.</summary>
        private bool Blocked()
        {
            if (Time.time >= _nextPlayersScan)
            {
                _nextPlayersScan = Time.time + PlayersScanEvery;
                // A scan every half second, not every frame; a player who joins in between is not
                // seen until the next scan.
                _players = Object.FindObjectsByType<PlayerMotor>(FindObjectsSortMode.None);
            }

            Vector3 at = transform.position;
            foreach (PlayerMotor p in _players)
            {
                if (p == null) continue;
                Vector3 d = p.transform.position - at;
                d.y = 0f;
                // Only within 0.6 and inside about 60 degrees either side of where it faces, so a
                // player behind or beside it never stops it.
                if (d.sqrMagnitude < StopDist * StopDist && Vector3.Dot(d.normalized, transform.forward) > 0.5f)
                    return true;
            }
            return false;
        }

        /// <summary>Knocked over on the server.</summary>
        public void ServerKnock(Vector3 velocity)
        {
            if (!IsServer) return;
            if (ragdoll.IsDown)
            {
                // Already down: just pushed further.
                ImpulseRpc(velocity);
                return;
            }
            // False when the flow will not start a fall, and then the knock is dropped.
            if (!_flow.Begin(DownFor)) return;
            Vector3 horizontal = velocity;
            horizontal.y = 0f;
            // The fall speed comes from the rules, along the hit's flat direction, plus a lift of
            // 1.5. A straight down hit has no flat part and falls with the lift alone.
            horizontal = horizontal.normalized * CustomerRules.FallSpeed(velocity.magnitude) + Vector3.up * 1.5f;
            // The last ground height before the fall, the starting guess for finding the ground
            // under the hips.
            _groundY = transform.position.y;
            _phase.Value = (byte)RagdollPhase.Down;
            FallRpc(horizontal);
        }

        private const float ArriveDist = 0.02f;
        private const float StopDist = 0.6f;
        private const float PlayersScanEvery = 0.5f;
        private const float DownFor = 2.5f;

        private Vector3 _lastPos;
        private float _speedSmooth;

        /// <summary>The legs move at the speed it walks, and stop when it
        /// stops.</summary>
        private void UpdateWalkAnimation()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f || avatar == null) return;

            Vector3 delta = transform.position - _lastPos;
            delta.y = 0f;
            _lastPos = transform.position;
            // Smoothed and capped.
            _speedSmooth = Mathf.Lerp(_speedSmooth, (ragdoll != null && ragdoll.IsDown) ? 0f : delta.magnitude / dt, 10f * dt);
            // 7/3.6 turns metres per second into the avatar's scale; 1.8 walking gives 3.5, the
            // cap.
            avatar.MoveSpeed = Mathf.Min(3.5f, _speedSmooth * (7f / 3.6f));
        }

        private float _groundY;

        /// <summary>Every peer's copy of the fall.</summary>
        [Rpc(SendTo.Everyone)]
        private void FallRpc(Vector3 velocity)
        {
            // The capsule is off so the limbs do not push against it.
            if (_body != null) _body.enabled = false;
            ragdoll.Begin(velocity);
            Sfx.Play(SfxId.Thud, transform.position + Vector3.up, 0.8f, 0.15f);
        }

        /// <summary>A push on a customer already down.</summary>
        [Rpc(SendTo.Everyone)]
        private void ImpulseRpc(Vector3 velocity)
        {
            ragdoll.AddVelocity(velocity);
        }

        /// <summary>The root follows the hips, at the ground height under them.</summary>
        private void FollowHips()
        {
            Vector3 h = ragdoll.Hips.position;
            // The old height is the fallback when no ground is found under the hips.
            _groundY = ragdoll.GroundY(h, _groundY);
            transform.position = new Vector3(h.x, _groundY, h.z);
        }

        /// <summary>Back on its feet on the server, then on the clients.</summary>
        private void GetUp()
        {
            FollowHips();
            ragdoll.Recover();
            if (_body != null) _body.enabled = true;
            // It turns back the way it was headed, not the way it fell.
            if (_next < _route.Count) Face(_route[_next] - transform.position, 1f);
            // Not to the server, which has just recovered above.
            UpRpc();
        }

        [Rpc(SendTo.NotServer)]
        private void UpRpc()
        {
            ragdoll.Recover();
            if (_body != null) _body.enabled = true;
        }

        /// <summary>Clients follow the phase too, so they do not depend on
        /// the RPCs alone.</summary>
        private void OnPhaseChanged(byte _, byte now)
        {
            if (IsServer) return;
            // A client that missed the getting up still ends up standing when the phase says so.
            if (now == (byte)RagdollPhase.Animated && ragdoll.IsDown) ragdoll.CancelNow();
            if (_body != null) _body.enabled = now != (byte)RagdollPhase.Down;
        }

        /// <summary>A hard enough hit from a moving rigidbody knocks it over.</summary>
        private void OnCollisionEnter(Collision c)
        {
            // Kinematic bodies and hits without a rigidbody never knock it over.
            if (!IsServer || !IsSpawned || c.rigidbody == null || c.rigidbody.isKinematic) return;
            if (CustomerRules.HitKnocks(c.relativeVelocity.magnitude))
                ServerKnock(-c.relativeVelocity * 0.6f);
        }
    }
}
