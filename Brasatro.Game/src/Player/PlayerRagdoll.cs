using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Combat;
using Unity.Netcode;
using Brasatro.Game.UI;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// The go-limp reaction. The player collapses into a floppy ragdoll and,
    /// after a while, stands up on their own.
    ///
    /// The owner drives the fall and the get-up; every other copy follows the
    /// phase it shares and replays the same fall and pushes.
    /// </summary>
    public sealed class PlayerRagdoll : NetworkBehaviour
    {
        [SerializeField] private BakerRagdoll ragdoll;

        private CharacterController _cc;
        private PlayerMotor _motor;
        private PlayerHands _hands;
        private Footsteps _steps;
        private Vector3 _camPoint;
        private Vector3 _camVelocity;
        private float _remoteDownFor;
        private float _groundY;

        /// <summary>Everyone reads this: punches and force march consult it.</summary>
        public bool IsDown => ragdoll != null && ragdoll.IsDown;
        public BakerRagdoll Ragdoll => ragdoll;
        /// <summary>Where this body is in its fall-recover-up cycle.</summary>
        public RagdollPhase Phase => _flow.Phase;

        private readonly NetworkVariable<byte> _phase = new(
            (byte)RagdollPhase.Animated,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Owner);

        private readonly RagdollFlow _flow = new RagdollFlow();

        private void Awake()
        {
            _cc = GetComponent<CharacterController>();
            _motor = GetComponent<PlayerMotor>();
            _hands = GetComponent<PlayerHands>();
            _steps = GetComponent<Footsteps>();
        }

        public override void OnNetworkSpawn()
        {
            _phase.OnValueChanged += OnPhaseChanged;

            // Only remote copies make the bones follow the networked transform; the owner moves
            // the transform itself from the hips.
            if (IsOwner) return;

            ragdoll.SetFollow(transform);
            // A client joining mid-fall only learns the phase, not the original push, so the body
            // starts limp with no velocity.
            if (_phase.Value == (byte)RagdollPhase.Down)
                ragdoll.Begin(Vector3.zero);
        }

        public override void OnNetworkDespawn()
        {
            _phase.OnValueChanged -= OnPhaseChanged;
        }

        /// <summary>
        /// Go down for <paramref name="seconds"/> with <paramref name="velocity"/>
        /// carried into the bones — a punch sends you flying, a slow crawl falls
        /// straight down. False if already down, or not yours to command.
        /// </summary>
        public bool Fall(Vector3 velocity, float seconds)
        {
            if (!IsOwner || !_flow.Begin(seconds)) return false;

            // Records the floor height at the moment of the fall. It sets both the respawn depth
            // and the lowest camera height.
            _groundY = transform.position.y;
            if (_hands != null) _hands.NotifyFell();
            // The CharacterController is off while down, so moving the transform in FollowHips is
            // not undone by it.
            SetControlsEnabled(false);
            _motor.ClearMotion();
            ragdoll.Begin(velocity);

            // Start the camera just above the hips rather than leaving it where
            // you stood.
            _camPoint = ragdoll.Hips.position + Vector3.up * 0.7f;
            _camVelocity = Vector3.zero;

            if (IsSpawned)
            {
                _phase.Value = (byte)RagdollPhase.Down;
                FallRpc(velocity);
            }
            return true;
        }

        /// <summary>
        /// Push the floppy body further with another hit. Every other copy gets
        /// the same push.
        /// </summary>
        public void PushWhileDown(Vector3 impulse)
        {
            ragdoll.AddVelocity(impulse);
            if (IsSpawned)
                ImpulseRpc(impulse);
        }

        /// <summary>Stand up at once, skipping the get-up. The owner also tells
        /// everyone else.</summary>
        public void CancelNow()
        {
            // Does nothing if the body is already standing, so repeated cancels have no side
            // effects.
            if (!ragdoll.IsDown && _flow.Phase == RagdollPhase.Animated) return;

            ragdoll.CancelNow();
            _flow.Reset();
            SetControlsEnabled(true);
            // Non-owners reset only their local copy and leave the shared phase to the owner.
            if (IsOwner && IsSpawned) _phase.Value = (byte)RagdollPhase.Animated;
        }

        private void Update()
        {
            if (!IsSpawned) return;

            if (!IsOwner)
            {
                // A fall whose end never arrives must not leave the body down
                // forever. The owner times this out itself; remotes hear of it by phase.
                _remoteDownFor = ragdoll.IsDown ? _remoteDownFor + Time.deltaTime : 0f;
                if (_remoteDownFor > 4f) ragdoll.Recover();
                return;
            }

            // Every transition is decided by RagdollFlow.
            var before = _flow.Phase;
            var after = _flow.Tick(Time.deltaTime);
            // Acts only on a change, so each phase is written to the network once per transition.
            if (before == after) return;

            if (after == RagdollPhase.GettingUp) StartGettingUp();
            else if (after == RagdollPhase.Animated) _phase.Value = (byte)RagdollPhase.Animated;
        }

        /// <summary>
        /// Stand back up where the floppy body ended rather than where the fall
        /// began.
        /// </summary>
        private void StartGettingUp()
        {
            // Moves the capsule under the hips before Recover so the get-up starts where the body
            // lies.
            FollowHips();
            ragdoll.Recover();
            SetControlsEnabled(true);
            _motor.ClearMotion();
            _phase.Value = (byte)RagdollPhase.GettingUp;
        }

        /// <summary>
        /// While down, keep the body under the bones and ease the camera toward
        /// a point above the hips.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsOwner || !ragdoll.IsDown) return;

            FollowHips();

            // Fallen well below the floor, e.g. off a ledge: respawn. Tested on
            // the bones, not the capsule, which is left behind.
            if (ragdoll.Hips.position.y < _groundY - 4f)
            {
                _motor.Respawn();
                return;
            }

            // The camera target is the chest, held at least a little above the
            // ground.
            var target = ragdoll.Hips.position + Vector3.up * 0.7f;
            // The camera target never goes lower than 0.35 above the ground, so it does not sink
            // into the floor.
            target.y = Mathf.Max(target.y, _groundY + 0.35f);
            var fallCamera = SettingsStore.Current.FallCamera;
            // FallCamera blends between a fixed height and following the chest. At 0 the camera
            // holds at ground + 1.1 and eases over 0.6 s. At 1 it tracks the chest with 0.15 s
            // smoothing. At 0.5 it sits halfway between the two.
            target.y = Mathf.Lerp(_groundY + 1.1f, target.y, fallCamera);

            _camPoint = Vector3.SmoothDamp(_camPoint, target, ref _camVelocity,
                Mathf.Lerp(0.6f, 0.15f, fallCamera));
        }

        /// <summary>Keep the character on the ground under the hips. Used while
        /// down and when rising, so the camera and any further fall track where
        /// the body actually is rather than where it stood.</summary>
        private void FollowHips()
        {
            var hips = ragdoll.Hips.position;
            _groundY = ragdoll.GroundY(hips, _groundY);
            transform.position = new Vector3(hips.x, _groundY, hips.z);
        }

        private void SetControlsEnabled(bool on)
        {
            _cc.enabled = on;
            if (_hands != null) _hands.enabled = on;
            if (_steps != null) _steps.enabled = on;
        }

        /// <summary>Where the camera should be when down or recovering.</summary>
        public Vector3 CameraPosition(Vector3 headPosition)
        {
            if (ragdoll.IsDown) return _camPoint;
            // Blends from the fall camera to the head as get-up progress runs from 0 to 1.
            if (ragdoll.IsBlending) return Vector3.Lerp(_camPoint, headPosition, _flow.GetUpProgress);
            return headPosition;
        }

        // --- cross-client -------------------------------------------------------

        [Rpc(SendTo.NotOwner, InvokePermission = RpcInvokePermission.Owner)]
        private void FallRpc(Vector3 velocity)
        {
            ragdoll.Begin(velocity);
        }

        [Rpc(SendTo.NotOwner, InvokePermission = RpcInvokePermission.Owner)]
        private void ImpulseRpc(Vector3 impulse)
        {
            ragdoll.AddVelocity(impulse);
        }

        private void OnPhaseChanged(byte _, byte now)
        {
            // The owner already applied this change locally when it wrote the value.
            if (IsOwner) return;
            // The phase change only makes the body go limp. The launch velocity travels separately
            // in FallRpc.
            if (now == (byte)RagdollPhase.Down) ragdoll.Begin(Vector3.zero);
            else if (now == (byte)RagdollPhase.GettingUp) ragdoll.Recover();
            else ragdoll.CancelNow();
        }
    }
}
