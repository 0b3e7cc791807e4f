using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// Full-body physics fall for the baker: the model is unparented and its rigidbodies are simulated,
    /// then on recovery the rig is put back under its parent and blended into the animated pose.
    /// </summary>
    public sealed class BakerRagdoll : MonoBehaviour
    {
        /// <summary>
        /// Disabled at the start of a fall and re-enabled on recovery, so it never writes the limbs
        /// while they are simulated.
        /// </summary>
        [SerializeField] private Animator animator;
        [SerializeField] private Transform model;
        [SerializeField] private Rigidbody[] bodies;
        [SerializeField] private Collider[] colliders;

        private const float FollowGain = 12f;
        private const float FollowMax = 10f;

        public bool IsDown { get; private set; }

        /// <summary>True while sinking into the mesh pose — the keep-upright helper must not interfere.</summary>
        public bool IsBlending => _blend >= 0f;

        /// <summary>
        /// Element 0 is the pelvis: the follow force, the fall spin and the blend all treat it as
        /// the hips.
        /// </summary>
        public Transform Hips => bodies[0].transform;
        public Rigidbody[] Bodies => bodies;

        private CharacterController _cc;
        private Transform _parent;
        private Transform _follow;
        private Vector3 _localPos;
        private Quaternion _localRot;
        private Quaternion[] _fromRot;
        private Quaternion[] _animRot;
        private Vector3 _fromHips;
        /// <summary>
        /// Negative means no blend is running; zero or more counts seconds into the 0.4 s sink.
        /// </summary>
        private float _blend = -1f;

        private void Awake()
        {
            _fromRot = new Quaternion[bodies.Length];
            _animRot = new Quaternion[bodies.Length];
            // Bodies start kinematic with colliders off, so the rig only follows animation until a
            // fall begins.
            SetSimulated(false);

            _cc = GetComponentInParent<CharacterController>();
        }

        private void SetSimulated(bool on)
        {
            foreach (var c in colliders) c.enabled = on;

            foreach (var body in bodies)
            {
                if (!on)
                {
                    // Velocities are cleared before going kinematic so a later fall never inherits
                    // stale motion.
                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
                body.isKinematic = !on;
            }
        }

        /// <param name="target">where the upper body should drift toward (the capsule), same height as hips</param>
        public void SetFollow(Transform target) => _follow = target;

        public void Begin(Vector3 velocity)
        {
            // A second hit while down only adds speed; restarting would re-read the unparented
            // model's parent and lose the real one.
            if (IsDown) { AddVelocity(velocity); return; } // already down — reinforce, don't restart

            IsDown = true;
            _blend = -1f;

            // Animator first, so it stops writing the limbs before they are simulated.
            animator.enabled = false;

            _parent = model.parent;
            _localPos = model.localPosition;
            _localRot = model.localRotation;
            model.SetParent(null, true);
            // Moves the physics bodies to the unparented transforms before they are simulated, so
            // they start from the current pose.
            Physics.SyncTransforms();

            foreach (var c in colliders) c.enabled = true;
            // Without this the rig's colliders would push against the baker's own capsule. A
            // disabled collider loses the ignore, so it is set each time they are enabled.
            if (_cc != null)
                foreach (var c in colliders) Physics.IgnoreCollision(c, _cc);
            foreach (var body in bodies)
            {
                body.isKinematic = false;
                body.linearVelocity = velocity;
                body.angularVelocity = Vector3.zero;
            }

            // a little spin about the travel axis so the fall reads as a fall, not a slide
            var spin = Vector3.Cross(Vector3.up, velocity);
            // Skipped when the push is nearly vertical, since the cross product with up then has
            // no usable direction.
            if (spin.sqrMagnitude > 0.01f)
                bodies[0].angularVelocity = spin.normalized * Mathf.Min(velocity.magnitude, 8f) * 0.5f;
        }

        public void AddVelocity(Vector3 velocity)
        {
            if (!IsDown) return;
            foreach (var body in bodies) body.linearVelocity += velocity;
        }

        /// <summary>Ends the fall and blends the rig back into the animated pose.</summary>
        public void Recover() => EndRagdoll(true);

        /// <summary>Abort without blending — the mesh snaps straight to the animated pose.</summary>
        public void CancelNow()
        {
            if (!IsDown) { _blend = -1f; return; }
            EndRagdoll(false);
        }

        private void EndRagdoll(bool blend)
        {
            if (!IsDown) return;
            IsDown = false;

            // Captured before physics is turned off and the model reparented, so the blend starts
            // from where the body came to rest.
            for (int i = 0; i < bodies.Length; i++) _fromRot[i] = bodies[i].transform.rotation;
            _fromHips = Hips.position;
            SetSimulated(false);

            // Passing false restores the stored local pose rather than keeping the world pose, so
            // the rig snaps back under the capsule.
            model.SetParent(_parent, false);
            model.localPosition = _localPos;
            model.localRotation = _localRot;

            animator.enabled = true;

            _blend = blend ? 0f : -1f;
        }

        private void FixedUpdate()
        {
            if (!IsDown || _follow == null) return;

            var pelvis = bodies[0];
            var off = _follow.position - pelvis.position;
            // Only horizontal drift; height is left to gravity and collisions.
            off.y = 0f;
            // Example: a 2 m gap gives 24, clamped to 10 m/s² of acceleration.
            pelvis.AddForce(Vector3.ClampMagnitude(off * FollowGain, FollowMax), ForceMode.Acceleration);
        }

        private void LateUpdate()
        {
            if (_blend < 0f) return;

            int n = bodies.Length;

            // Runs in LateUpdate so each frame starts from the pose the animator just wrote, then
            // eases it from the fall pose.
            _blend += Time.deltaTime;
            float k = Mathf.Clamp01(_blend / Brasatro.Core.RagdollFlow.GetUpSeconds);
            // ease so both the sink into the pose and the handover to animation start slowly —
            // a constant-speed rotation lerp reads as a snap.
            float smooth = k * k * (3f - 2f * k);

            for (int i = 0; i < n; i++) _animRot[i] = bodies[i].transform.rotation;
            var to = Hips.position;
            Hips.position = Vector3.Lerp(_fromHips, to, smooth);
            for (int i = 0; i < n; i++)
                bodies[i].transform.rotation = Quaternion.Slerp(_fromRot[i], _animRot[i], smooth);

            if (k >= 1f) _blend = -1f;
        }

        private static readonly RaycastHit[] Hits = new RaycastHit[16];

        /// <summary>first solid surface under a point, for knowing where the body came to rest</summary>
        public float GroundY(Vector3 from, float fallback)
        {
            // Starts half a metre above the point so a body resting on the floor still hits it.
            int n = Physics.RaycastNonAlloc(from + Vector3.up * 0.5f, Vector3.down, Hits, 6f, ~0, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                var h = Hits[i];
                // The rig's own limbs and any character capsule are skipped, so only the surface
                // underneath counts.
                if (h.collider.transform.IsChildOf(model)) continue;
                if (h.collider.GetComponentInParent<CharacterController>() != null) continue;
                // Hits are not sorted by distance, so the nearest is picked here; with no valid
                // hit the caller's fallback is returned.
                if (h.distance < best) { best = h.distance; fallback = h.point.y; }
            }
            return fallback;
        }

        /// <summary>While down the rig is unparented from the baker, so it would outlive it.</summary>
        private void OnDestroy()
        {
            if (IsDown && model != null) Destroy(model.gameObject);
        }
    }
}
