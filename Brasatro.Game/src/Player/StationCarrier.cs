/*
 * Lets the owning client pick up, turn and set down a movable station, and take or let go of a
 * hand cart, while the server checks range and makes each move through owner-only RPCs. Update
 * runs input only on the owner. With nothing carried, it either watches the cart release key or
 * calls LookForGrab, which times how long the move key is held on a raycast target. While
 * carrying, it computes a floor-snapped pose in front of the player, shows a ghost and sends
 * PlaceRpc on a press. The carried station is never stored locally but is found again from
 * networked state through Carried.
 */
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// Mutarea utilajelor si a caruciorului: clientul tine apasat langa utilaj ca sa il ia,
    /// il roteste cu scroll si il pune unde incape fantoma; server-ul verifica distanta si muta.
    /// </summary>
    public sealed class StationCarrier : NetworkBehaviour
    {
        /// <summary>
        /// Added to the 2.5 client reach, so the server accepts distances up to 4.5.
        /// </summary>
        private const float ServerRangeSlack = 2f;

        [SerializeField] private PlayerInputReader input;
        [SerializeField] private PlayerMotor motor;
        [Tooltip("Materialul fantomei (acelasi ca la pusul cu Q)")]
        [SerializeField] private Material ghostMaterial;
        [Tooltip("Caruciorul de mana (model), aratat sub utilajul carat")]
        [SerializeField] private Transform truck;
        private PlayerHands _hands;
        private PlayerRagdoll _ragdoll;
        private PlaceGhost _ghost;

        /// <summary>
        /// Linear scan over every MovableStation on each call, returning the first whose networked
        /// Carrier is this owner, or null; Update, LateUpdate and the server methods all call it.
        /// </summary>
        public MovableStation Carried
        {
            get
            {
                foreach (var ms in MovableStation.All)
                    if (ms.Carrier.Value == OwnerClientId) return ms;
                return null;
            }
        }

        public bool IsCarrying => IsSpawned && Carried != null;

        /// <summary>
        /// Station under the crosshair and the seconds the move key has been held on it; both reset
        /// when the target changes.
        /// </summary>
        private MovableStation _grabTarget;
        private float _grabHeld;
        /// <summary>
        /// Set after every grab, place or release request and cleared only once the move key is up,
        /// so one long press triggers a single action.
        /// </summary>
        private bool _waitRelease;
        /// <summary>
        /// Last computed placement, also exposed through Target and CarryHint.
        /// </summary>
        private bool _fits;
        private Vector3 _target;
        private float _targetYaw;
        /// <summary>
        /// Cache for CartHint: the input hint it was built from, the built string and the language
        /// at build time.
        /// </summary>
        private string _cartHintFor;
        private string _cartHint;
        private Language _cartLanguage;

        /// <summary>Hint-ul ecranului cat e carat utilajul: se poate lasa aici sau e blocat.</summary>
        public string CarryHint => _fits ? MoveRules.PlaceHint : MoveRules.BlockedHint;

        /// <summary>0..1 cat se tine apasata tasta de mutare pe utilaj pana il ia.</summary>
        public float GrabProgress =>
            _grabTarget != null && !_waitRelease ? Mathf.Clamp01(_grabHeld / 0.45f) : 0f;

        private void Awake()
        {
            // Hands and ragdoll may be missing; every use below checks for null.
            _hands = GetComponent<PlayerHands>();
            _ragdoll = GetComponent<PlayerRagdoll>();
            // caruciorul apare doar cat se cara un utilaj
            if (truck != null) truck.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hint-ul pentru ce priveste playerul: utilaj mutabil -> hint de mutare;
        /// alt jucator fara alt hint -> palma.
        /// </summary>
        public string LookHint(string hint, Station station, Collider looked)
        {
            // While a cart is held, the station move hint is never offered.
            bool cartOut = Cart.HeldBy(OwnerClientId) != null;
            if (!cartOut && station != null && station.TryGetComponent<MovableStation>(out var target) && !target.IsCarried)
                return MoveRules.LookHint(hint, input.MoveStationHeld);
            // privit la alt jucator: palma
            if (hint == null && looked != null)
            {
                var other = looked.GetComponentInParent<PlayerMotor>();
                if (other != null && other != motor) return BrawlRules.SlapHint;
            }
            return hint;
        }

        /// <summary>Cu caruciorul tinut, hint-ul primeste si tasta de lasat (pastrat pe hint si limba).</summary>
        public string CartHint(string hint, Station station)
        {
            if (station is Cart || Cart.HeldBy(OwnerClientId) == null) return hint;
            // Rebuilds only when the hint is a different object (reference, not text, comparison),
            // the language changed or nothing is cached yet; otherwise the same string is returned
            // every frame.
            if (_cartHint == null || !ReferenceEquals(hint, _cartHintFor) || _cartLanguage != Loc.Current)
            { _cartHintFor = hint; _cartLanguage = Loc.Current; _cartHint = CartRules.WithHandle(hint, true, false); }
            return _cartHint;
        }

        private void Update()
        {
            if (!IsSpawned) return;
            var carried = Carried;
            // Only the owner reads input and drives movement; other instances stop here.
            if (!IsOwner) return;
            var cart = Cart.HeldBy(OwnerClientId);
            // Carrying a station forces 0.45 speed; holding a cart uses the cart's scale.
            motor.SpeedScale = carried != null ? 0.45f
                             : cart != null ? CartRules.HoldSpeedScale
                             : 1f;
            // Sprint while slowed is allowed only for the cart case.
            motor.SprintWhenSlowed = carried == null && cart != null;

            // With nothing carried the ghost is hidden and _fits cleared, so CarryHint would
            // report blocked.
            if (carried == null)
            {
                _ghost?.Hide();
                _fits = false;
                if (cart != null)
                {
                    // cu caruciorul in mana: tasta de mutare sau cazatura il lasa
                    if ((input.MoveStationPressed && !_waitRelease) || (_ragdoll != null && _ragdoll.IsDown))
                    { ReleaseCartRpc(); _waitRelease = true; }
                    if (!input.MoveStationHeld) _waitRelease = false;
                    return;
                }
                LookForGrab();
                return;
            }

            // cazut cu utilajul carat = il lasa aici
            if (_ragdoll != null && _ragdoll.IsDown) { DropHereRpc(); return; }

            // Each frame with any nonzero scroll sends a fixed 15 degree step, whatever the scroll
            // magnitude; the server applies it and CarryYaw reflects it afterwards.
            if (input.Scroll != 0f) RotateRpc(input.Scroll > 0f ? 15f : -15f);

            // pozitia din fata playerului, pusa la sol
            var (wantPos, wantRot) = carried.CarryPose(transform, carried.CarryYaw);
            // Null when no floor is found; then the spot never fits and the height from CarryPose
            // is kept.
            var floor = MovableStation.FloorAt(wantPos, transform.position.y);
            _fits = floor.HasValue && carried.Fits(new Vector3(wantPos.x, floor.Value, wantPos.z), wantRot, OwnerClientId);
            if (floor.HasValue) wantPos.y = floor.Value;
            _target = wantPos;
            // Stored as a plain euler yaw because that is what PlaceRpc sends.
            _targetYaw = wantRot.eulerAngles.y;

            if (ghostMaterial != null)
            {
                // Created once, from a copy of the material so the ZWrite change stays off the
                // shared asset.
                if (_ghost == null)
                {
                    var gm = new Material(ghostMaterial);
                    gm.SetFloat("_ZWrite", 1f);
                    _ghost = new PlaceGhost(gm, 0.25f);
                }
                _ghost.Show(carried.transform, carried.Meshes, carried.NetworkObjectId, 0, wantPos, wantRot, _fits);
            }

            // A press places only when the spot fits; otherwise only a local error beep plays and
            // nothing is sent.
            if (input.MoveStationPressed && !_waitRelease)
            {
                if (_fits)
                {
                    PlaceRpc(carried.NetworkObject, _target, _targetYaw);
                    _waitRelease = true;
                }
                else Sfx.Play(SfxId.ErrorBeep, transform.position + Vector3.up, 0.6f);
            }
            if (!input.MoveStationHeld) _waitRelease = false;
        }

        private void LookForGrab()
        {
            // Letting go of the key resets progress and unlocks the next grab.
            if (!input.MoveStationHeld) { _grabHeld = 0f; _grabTarget = null; _waitRelease = false; return; }
            if (_waitRelease) return;

            MovableStation target = null;
            var eye = motor.PlayerCamera.transform;
            // cu produs in maini nu se ia utilaj
            if (!(_hands != null && _hands.ActiveItem != null)
                && Physics.Raycast(eye.position, eye.forward, out var hit, 2.5f, ~0, QueryTriggerInteraction.Ignore))
            {
                // A cart hit takes priority and clears any station timer; it is grabbed on the
                // press frame if free and not tipped.
                if (hit.collider.GetComponentInParent<Cart>() is { } cart)
                {
                    // caruciorul se ia la apasare, nu tinand apasat
                    _grabTarget = null;
                    if (input.MoveStationPressed && !cart.IsHeld && !cart.Tipped.Value) RequestGrabCart(cart);
                    return;
                }
                target = hit.collider.GetComponentInParent<MovableStation>();
            }
            // Looking at a different station (or none) restarts the timer from zero.
            if (target != _grabTarget) { _grabTarget = target; _grabHeld = 0f; }
            if (target == null) return;
            _grabHeld += Time.deltaTime;
            // At 60 fps this takes about 27 frames; RequestGrab then sets _waitRelease so it fires
            // once.
            if (_grabHeld >= 0.45f) RequestGrab(target);
        }

        /// <summary>Client: cere server-ului sa ia utilajul.</summary>
        public void RequestGrab(MovableStation station)
        {
            _waitRelease = true; _grabHeld = 0f;
            // Sends the station's yaw relative to the player's, wrapped to -180..180: player at
            // 350 and station at 10 gives 20.
            GrabRpc(station.NetworkObject, Mathf.DeltaAngle(transform.eulerAngles.y, station.transform.eulerAngles.y));
        }

        public void RequestGrabCart(Cart cart)
        {
            _waitRelease = true;   // tasta inca tinuta nu il lasa imediat jos
            GrabCartRpc(cart.NetworkObject);
        }

        /// <summary>Client: cere server-ului sa lase caruciorul.</summary>
        public void RequestReleaseCart() => ReleaseCartRpc();

        /// <summary>Client: pozitia fantomei — server-ul verifica si muta.</summary>
        public void RequestPlace(MovableStation station, Vector3 pos, float yaw) => PlaceRpc(station.NetworkObject, pos, yaw);

        #region Tinta curenta

        /// <summary>
        /// Snapshot of the last placement computed in Update.
        /// </summary>
        public (Vector3 target, float yaw, bool fits) Target => (_target, _targetYaw, _fits);

        #endregion

        #region Caruciorul care cara

        /// <summary>
        /// Distance in front of the player where the hand truck model sits.
        /// </summary>
        private const float TruckAhead = 0.95f;

        // LateUpdate: dupa miscarea playerului in cadrul curent
        private void LateUpdate()
        {
            // Runs on every spawned instance, not only the owner, so all clients see the truck.
            if (truck == null || !IsSpawned) return;
            bool carrying = Carried != null;
            if (truck.gameObject.activeSelf != carrying) truck.gameObject.SetActive(carrying);
            if (!carrying) return;
            var fwd = transform.forward; fwd.y = 0f;
            // Forward is flattened to the ground plane; if it is nearly vertical, world forward is
            // used to avoid normalizing a zero vector.
            fwd = fwd.sqrMagnitude < 0.0001f ? Vector3.forward : fwd.normalized;
            // LookRotation(-fwd) turns the truck to face back toward the player.
            truck.SetPositionAndRotation(transform.position + fwd * TruckAhead, Quaternion.LookRotation(-fwd));
        }

        #endregion

        public override void OnDestroy()
        {
            // The ghost exists only on an owner that has carried something; otherwise this is
            // skipped.
            _ghost?.Destroy();
            base.OnDestroy();
        }

        #region RPC-uri

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void GrabRpc(NetworkObjectReference stationRef, float carryYaw)
        {
            // Stale references or objects without a MovableStation are silently ignored.
            if (!stationRef.TryGet(out var no) || !no.TryGetComponent<MovableStation>(out var station)) return;
            ServerGrab(station, carryYaw);
        }

        public bool ServerGrab(MovableStation station, float carryYaw)
        {
            // Refused when already carrying, knocked down, or (next line) holding an item on the
            // server.
            if (Carried != null || (_ragdoll != null && _ragdoll.IsDown)) return false;
            if (_hands != null && _hands.ServerActiveItem != null) return false;   // produs in maini
            var collider = station.GetComponentInChildren<Collider>();
            // Distance goes to the nearest collider point so large stations can be taken from
            // their edge; with no enabled collider the pivot is used.
            var target = collider != null && collider.enabled ? collider.ClosestPoint(transform.position) : station.transform.position;
            if (Vector3.Distance(transform.position, target) > 2.5f + ServerRangeSlack) return false;
            // The station makes the final decision and its result is returned.
            return station.ServerGrab(OwnerClientId, carryYaw);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void PlaceRpc(NetworkObjectReference stationRef, Vector3 pos, float yaw)
        {
            if (!stationRef.TryGet(out var no) || !no.TryGetComponent<MovableStation>(out var station)) return;
            // The server passes its own view of the player position, not a client value.
            station.ServerTryPlace(OwnerClientId, transform.position, pos, yaw);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void GrabCartRpc(NetworkObjectReference cartRef)
        {
            if (!cartRef.TryGet(out var no) || !no.TryGetComponent<Cart>(out var cart)) return;
            ServerGrabCart(cart);
        }

        public bool ServerGrabCart(Cart cart)
        {
            // cu utilaj carat nu se ia si caruciorul
            if (Carried != null) return false;
            // Unlike ServerGrab, only a collider on the cart root is used and its enabled state is
            // not checked.
            var collider = cart.GetComponent<Collider>();
            var target = collider != null ? collider.ClosestPoint(transform.position) : cart.transform.position;
            if (Vector3.Distance(transform.position, target) > 2.5f + ServerRangeSlack) return false;
            return cart.ServerGrab(_hands);
        }

        /// <summary>
        /// No-op when the server finds no cart held by this owner.
        /// </summary>
        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void ReleaseCartRpc() => Cart.HeldBy(OwnerClientId)?.ServerRelease(OwnerClientId);

        /// <summary>
        /// No-op when nothing is carried; the station checks the owner id itself.
        /// </summary>
        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void RotateRpc(float delta) => Carried?.ServerRotate(OwnerClientId, delta);

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void DropHereRpc() => Carried?.ServerDropHere();

        #endregion
    }
}
