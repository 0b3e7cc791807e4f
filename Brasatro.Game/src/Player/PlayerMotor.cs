using Brasatro.Core;
using Brasatro.Game.UI;
using Brasatro.Game.World;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// First-person movement, driven by the owner: walk, sprint, jump and crouch on the
    /// CharacterController, mouse look on the camera, climbing ladders and swimming in water
    /// volumes. Puts the baker on a spawn pad when it spawns and when it falls off the world.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public sealed class PlayerMotor : NetworkBehaviour
    {
        private const float WalkSpeed = 4f;
        private const float SprintSpeed = 6.5f;
        private const float CrouchSpeed = 2f;
        private const float JumpSpeed = 5f;
        private const float StandHeight = 1.8f;
        private const float CrouchHeight = 1.1f;
        /// <summary>The eye sits this far under the top of the capsule.</summary>
        private const float EyeBelowTop = 0.15f;

        [SerializeField] private PlayerInputReader input;
        [SerializeField] private Camera playerCamera;
        [SerializeField] private BakerAvatar avatar;

        private CharacterController _cc;
        private PlayerRagdoll _ragdoll;
        private float _yaw;
        private float _pitch;
        private float _vy;

        public BakerAvatar Avatar => avatar;
        public Camera PlayerCamera => playerCamera;
        /// <summary>Walking speed factor, set by what the baker carries.</summary>
        public float SpeedScale { get; set; } = 1f;
        /// <summary>Whether sprint still works while <see cref="SpeedScale"/> slows the baker.</summary>
        public bool SprintWhenSlowed { get; set; }
        public bool Swimming { get; private set; }
        public bool Climbing { get; private set; }

        private void Awake()
        {
            _cc = GetComponent<CharacterController>();
            _ragdoll = GetComponent<PlayerRagdoll>();
        }

        public override void OnNetworkSpawn()
        {
            // Only the owner looks through this baker's camera.
            if (playerCamera != null) playerCamera.enabled = IsOwner;
            if (!IsOwner) return;
            if (avatar != null) avatar.SetFirstPersonHidden(true);
            PlayerInputReader.LockCursor(true);
            Respawn();
        }

        /// <summary>Owner: stand on this seat's spawn pad, or stay where the prefab put us when
        /// the scene has none.</summary>
        public void Respawn()
        {
            ClearMotion();
            var pad = SpawnPoints.Get((int)OwnerClientId);
            if (pad != null) TeleportTo(pad.position, pad.rotation);
        }

        /// <summary>Owner: move at once, the controller switched off so it doesn't undo the jump.</summary>
        public void TeleportTo(Vector3 position, Quaternion rotation)
        {
            bool on = _cc.enabled;
            _cc.enabled = false;
            _yaw = rotation.eulerAngles.y;
            transform.SetPositionAndRotation(position, Quaternion.Euler(0f, _yaw, 0f));
            _cc.enabled = on;
            _vy = 0f;
        }

        /// <summary>Forget falling speed, e.g. when the ragdoll takes over or hands back.</summary>
        public void ClearMotion() => _vy = 0f;

        private void Update()
        {
            if (!IsSpawned || !IsOwner) return;
            float dt = Time.deltaTime;
            var settings = SettingsStore.Current;
            if (playerCamera != null) playerCamera.fieldOfView = settings.FieldOfView;

            var look = input.Look;
            _yaw += look.x;
            _pitch = Mathf.Clamp(_pitch - look.y, -85f, 85f);
            transform.rotation = Quaternion.Euler(0f, _yaw, 0f);

            bool crouching = input.CrouchHeld;
            _cc.height = crouching ? CrouchHeight : StandHeight;
            _cc.center = new Vector3(0f, _cc.height * 0.5f, 0f);
            if (playerCamera != null)
            {
                playerCamera.transform.localPosition = new Vector3(0f, _cc.height - EyeBelowTop, 0f);
                playerCamera.transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
                // Down or getting up, the camera follows the body.
                if (_ragdoll != null) playerCamera.transform.position = _ragdoll.CameraPosition(playerCamera.transform.position);
            }

            if (!_cc.enabled) return;

            var move = input.Move;
            var wish = transform.right * move.x + transform.forward * move.y;
            if (wish.sqrMagnitude > 1f) wish = wish.normalized;
            bool sprint = input.SprintHeld && !crouching && (SpeedScale >= 1f || SprintWhenSlowed);
            float speed = (crouching ? CrouchSpeed : sprint ? SprintSpeed : WalkSpeed) * SpeedScale;
            var planar = wish * speed;

            var feet = transform.position;
            Climbing = Ladder.IsOn(feet + Vector3.up * 0.5f);
            Swimming = !Climbing && WaterVolume.IsUnderwater(feet + Vector3.up * 0.9f);
            if (Climbing)
            {
                // Forward climbs instead of walking on; back goes down; the ladder holds the baker up.
                _vy = move.y * SwimRules.ClimbSpeed;
                if (move.y > 0f) planar = transform.right * (move.x * speed);
            }
            else if (Swimming)
            {
                planar *= SwimRules.PlanarFactor;
                _vy = SwimRules.Step(_vy, input.JumpHeld, dt);
                // At the surface a jump climbs out.
                if (input.JumpPressed && !WaterVolume.IsUnderwater(feet + Vector3.up * (_cc.height - EyeBelowTop)))
                    _vy = SwimRules.ExitJumpSpeed;
            }
            else
            {
                if (_cc.isGrounded && _vy < 0f) _vy = -1f;
                if (_cc.isGrounded && input.JumpPressed) _vy = JumpSpeed;
                _vy += Physics.gravity.y * dt;
            }

            _cc.Move((planar + Vector3.up * _vy) * dt);
            if (avatar != null) avatar.MoveSpeed = planar.magnitude;

            if (WorldRules.ShouldRespawn(transform.position.y)) Respawn();
        }
    }
}
