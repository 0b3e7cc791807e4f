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
    /// A machine a baker can pick up and put down elsewhere (see <see cref="StationCarrier"/>). One
    /// baker carries it at a time; while carried it rides in front of him with its colliders off.
    /// The server puts it down only where it fits, and remembers the place in the saved progress.
    /// </summary>
    public sealed class MovableStation : NetworkBehaviour
    {
        /// <summary>Between the carrier's capsule and the machine's edge.</summary>
        private const float CarryGap = 0.5f;
        /// <summary>How high it rides on the hand truck.</summary>
        private const float RideHeight = 0.1f;
        /// <summary>How far from the baker the server lets it be put down.</summary>
        private const float PlaceReach = 4.5f;

        /// <summary>Every spawned movable machine.</summary>
        public static readonly List<MovableStation> All = new List<MovableStation>();

        /// <summary>The client carrying it, <see cref="NetworkItem.Nobody"/> for none (0 is the host).</summary>
        public readonly NetworkVariable<ulong> Carrier = new(NetworkItem.Nobody);
        private readonly NetworkVariable<float> _carryYaw = new();

        private Collider[] _colliders;
        private BoxCollider[] _boxes;
        private MeshFilter[] _meshes;
        private float _radius;

        public bool IsCarried => Carrier.Value != NetworkItem.Nobody;
        /// <summary>Its turn relative to the carrier's facing.</summary>
        public float CarryYaw => _carryYaw.Value;
        public MeshFilter[] Meshes => _meshes;
        /// <summary>The name its place is saved under.</summary>
        private string SaveName => name.Replace("(Clone)", "");

        private void Awake()
        {
            _colliders = GetComponentsInChildren<Collider>(true);
            _boxes = GetComponentsInChildren<BoxCollider>(true);
            _meshes = GetComponentsInChildren<MeshFilter>(true);
            // The widest reach of its footprint from the pivot, so it is carried clear of the baker.
            var p = transform.position;
            foreach (var c in _colliders)
            {
                var b = c.bounds;
                _radius = Mathf.Max(_radius, Mathf.Max(Mathf.Max(b.max.x - p.x, p.x - b.min.x), Mathf.Max(b.max.z - p.z, p.z - b.min.z)));
            }
        }

        public override void OnNetworkSpawn()
        {
            All.Add(this);
            Carrier.OnValueChanged += OnCarrierChanged;
            // A machine moved in an earlier game stands where it was put.
            if (IsServer && StationLayout.TryGet(ProgressStore.Load().movedStations, SaveName, out var x, out var y, out var z, out var yaw))
                transform.SetPositionAndRotation(new Vector3(x, y, z), Quaternion.Euler(0f, yaw, 0f));
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            Carrier.OnValueChanged -= OnCarrierChanged;
        }

        /// <summary>Carried, it touches nothing and nobody looks at it as a station.</summary>
        private void OnCarrierChanged(ulong _, ulong now)
        {
            foreach (var c in _colliders) c.enabled = now == NetworkItem.Nobody;
        }

        /// <summary>Where it goes when put down in front of the carrier, turned by <paramref name="yaw"/> from his facing.</summary>
        public (Vector3 position, Quaternion rotation) CarryPose(Transform carrier, float yaw)
        {
            var fwd = carrier.forward; fwd.y = 0f;
            fwd = fwd.sqrMagnitude < 0.0001f ? Vector3.forward : fwd.normalized;
            return (carrier.position + fwd * (CarryGap + _radius), Quaternion.Euler(0f, carrier.eulerAngles.y + yaw, 0f));
        }

        /// <summary>The floor under a spot, within half a metre of the baker's feet; none if there is none.</summary>
        public static float? FloorAt(Vector3 position, float fromY)
        {
            var from = new Vector3(position.x, fromY + 0.5f, position.z);
            if (!Physics.Raycast(from, Vector3.down, out var hit, 1f, ~0, QueryTriggerInteraction.Ignore)) return null;
            return hit.point.y;
        }

        /// <summary>Nothing solid where it would stand, other than itself and the baker carrying it.</summary>
        public bool Fits(Vector3 position, Quaternion rotation, ulong clientId)
        {
            var carrier = PlayerHands.ForClient(clientId);
            foreach (var box in _boxes)
            {
                var local = transform.InverseTransformPoint(box.transform.TransformPoint(box.center));
                var half = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
                // Lifted a little so the floor it stands on doesn't count.
                var center = position + rotation * local + Vector3.up * 0.02f;
                foreach (var other in Physics.OverlapBox(center, half * PlaceRules.FreeShrink, rotation, ~0, QueryTriggerInteraction.Ignore))
                {
                    if (other.transform.IsChildOf(transform)) continue;
                    if (carrier != null && other.transform.IsChildOf(carrier.transform)) continue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>Server: the baker takes it, keeping its turn relative to him. False when someone already has it.</summary>
        public bool ServerGrab(ulong clientId, float carryYaw)
        {
            if (IsCarried) return false;
            _carryYaw.Value = carryYaw;
            Carrier.Value = clientId;
            return true;
        }

        /// <summary>Server: the carrier turns it by <paramref name="delta"/> degrees.</summary>
        public void ServerRotate(ulong clientId, float delta)
        {
            if (Carrier.Value == clientId) _carryYaw.Value = Mathf.Repeat(_carryYaw.Value + delta, 360f);
        }

        /// <summary>Server: put it down at the spot the carrier chose, if it is near him, on the floor and free.</summary>
        public bool ServerTryPlace(ulong clientId, Vector3 playerPosition, Vector3 position, float yaw)
        {
            if (Carrier.Value != clientId || Vector3.Distance(playerPosition, position) > PlaceReach) return false;
            var floor = FloorAt(position, playerPosition.y);
            if (!floor.HasValue) return false;
            position.y = floor.Value;
            var rotation = Quaternion.Euler(0f, yaw, 0f);
            if (!Fits(position, rotation, clientId)) return false;
            PutDown(position, rotation);
            return true;
        }

        /// <summary>Server: the carrier fell; it comes down where it rides, fitting or not.</summary>
        public void ServerDropHere()
        {
            if (!IsCarried) return;
            var p = transform.position;
            p.y = FloorAt(p, p.y - RideHeight) ?? p.y - RideHeight;
            PutDown(p, Quaternion.Euler(0f, transform.eulerAngles.y, 0f));
        }

        private void PutDown(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
            Carrier.Value = NetworkItem.Nobody;
            var progress = ProgressStore.Load();
            StationLayout.Put(progress.movedStations, SaveName, position.x, position.y, position.z, rotation.eulerAngles.y);
            ProgressStore.Save(progress);
        }

        /// <summary>Server: it rides in front of its carrier; a carrier who left drops it.</summary>
        private void LateUpdate()
        {
            if (!IsSpawned || !IsServer || !IsCarried) return;
            var carrier = PlayerHands.ForClient(Carrier.Value);
            if (carrier == null) { ServerDropHere(); return; }
            var (position, rotation) = CarryPose(carrier.transform, CarryYaw);
            transform.SetPositionAndRotation(position + Vector3.up * RideHeight, rotation);
        }
    }
}
