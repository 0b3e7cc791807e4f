using UnityEngine;
using Brasatro.Game.Customers;
using Brasatro.Game.Player;

namespace Brasatro.Game.World
{
    // One door both ways: it opens for a customer who wants the counter and for a player who
    // walked up to it.
    public sealed class ProximityDoor : MonoBehaviour
    {
        [SerializeField] private Transform leaf;
        [SerializeField] private Collider[] blockers;
        /// <summary>
        /// The sign picks the swing direction. -95 turns the leaf 95° the other way round Y from
        /// positive values.
        /// </summary>
        [SerializeField] private float openDegrees = -95f;
        [SerializeField] private float radius = 2.2f;

        private Quaternion _closed;
        private float _open;   // 0 shut, 1 open
        private float _vel;
        private float _target;
        private float _next;          // next decision
        private float _nextScan;
        private PlayerMotor[] _players = System.Array.Empty<PlayerMotor>();

        public float Open01 => _open;

        private void Awake()
        {
            // When leaf is not assigned in the inspector, the first child named anim_door is used.
            if (leaf == null)
                foreach (var t in GetComponentsInChildren<Transform>(true))
                    if (t.name == "anim_door") { leaf = t; break; }
            if (leaf != null) _closed = leaf.localRotation;
        }

        private const float CheckEvery = 0.15f;

        private void Update()
        {
            // Checked a few times a second, smoothed every frame: the door turns gradually
            // whatever the check rate is, and a customer walking past does not chatter it.
            if (Time.time >= _next)
            {
                _next = Time.time + CheckEvery;
                _target = SomeoneNear() ? 1f : 0f;
            }
            _open = Mathf.SmoothDamp(_open, _target, ref _vel, 0.22f);
            Pose(_open);
        }

        public void Pose(float open01)
        {
            // Also overwrites _open, so a pose set from outside becomes the starting point for the
            // next smoothing step.
            _open = open01;
            if (leaf != null) leaf.localRotation = Quaternion.AngleAxis(openDegrees * open01, Vector3.up) * _closed;
            if (blockers == null) return;
            // Blockers stay solid only below 30% open, about 28° of a 95° swing. Past that, the
            // path counts as clear.
            foreach (var b in blockers) if (b != null) b.enabled = open01 < 0.3f;
        }

        private bool SomeoneNear()
        {
            var pos = transform.position;
            // Compared on the ground plane only. The default radius of 2.2 gives r2 = 4.84.
            float r2 = radius * radius;

            // Serving clears the path to the counter first.
            foreach (var c in Customer.All)
                if (Flat(c.transform.position - pos) < r2) return true;

            // The list saves a FindObjects pass seven times a second per door; twice a second
            // is enough, since players walk rather than teleport.
            if (Time.time >= _nextScan)
            {
                _nextScan = Time.time + 0.5f;
                _players = Object.FindObjectsByType<PlayerMotor>(FindObjectsSortMode.None);
            }
            // The cached array can hold destroyed players until the next rescan, hence the null
            // check.
            foreach (var p in _players)
                if (p != null && Flat(p.transform.position - pos) < r2) return true;
            return false;
        }

        private static float Flat(Vector3 d) => d.x * d.x + d.z * d.z;
    }
}
