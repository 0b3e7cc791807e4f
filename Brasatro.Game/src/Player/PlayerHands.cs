using System.Collections.Generic;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// The baker's hands: three slots (<see cref="Inventory{T}"/>) and the active one, the station
    /// or item looked at and its hint, and the keys that act on them: use and hold at stations,
    /// pick up, throw, put down with Q where the ghost fits. The owner asks; the server decides and
    /// keeps who holds what in one <see cref="HeldItems{TId}"/> ledger.
    ///
    /// Station contract: the use key going down calls the station's ServerUse once with
    /// held=false; while the key stays down on a WantsHold station, ServerUse(held=true, dt) is
    /// called every frame; nothing is sent on release.
    /// </summary>
    public sealed class PlayerHands : NetworkBehaviour
    {
        private const float Reach = 2.5f;
        private const ulong Empty = NetworkItem.Nobody;

        [SerializeField] private PlayerInputReader input;
        [SerializeField] private PlayerMotor motor;
        [Tooltip("Materialul fantomei pusului cu Q")]
        [SerializeField] private Material ghostMaterial;

        /// <summary>The slot in hand, 0..2; the owner writes it.</summary>
        public readonly NetworkVariable<int> ActiveSlot = new(0, NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Owner);
        /// <summary>The item id in each slot, <see cref="Empty"/> for none; the server writes it.</summary>
        private readonly NetworkList<ulong> _slotIds = new NetworkList<ulong>();

        private static readonly List<PlayerHands> All = new List<PlayerHands>();
        private static readonly HeldItems<NetworkItem> Held = new HeldItems<NetworkItem>();

        private readonly Inventory<NetworkItem> _inventory = new Inventory<NetworkItem>();
        private PlaceGhost _ghost;
        private StationCarrier _carrier;
        private Station _holding;
        private float _throwHeld;

        /// <summary>The prompt for what is looked at, or null.</summary>
        public string Hint { get; private set; }

        /// <summary>The item in the active slot, on every peer.</summary>
        public NetworkItem ActiveItem => SlotItem(ActiveSlot.Value);

        public bool HasFreeSlot
        {
            get
            {
                for (int i = 0; i < Inventory<NetworkItem>.Slots; i++)
                    if (SlotItem(i) == null) return true;
                return false;
            }
        }

        /// <summary>Where the item in hand is carried: in front of the eyes, low and to the right.</summary>
        public Vector3 HoldPoint
        {
            get
            {
                var eye = motor.PlayerCamera.transform;
                return eye.position + eye.forward * 0.55f + eye.right * 0.25f - eye.up * 0.3f;
            }
        }

        private NetworkItem SlotItem(int i) => i >= 0 && i < _slotIds.Count ? NetworkItem.Find(_slotIds[i]) : null;

        public static PlayerHands ForClient(ulong clientId)
        {
            foreach (var h in All)
                if (h != null && h.IsSpawned && h.OwnerClientId == clientId) return h;
            return null;
        }

        private void Awake() => _carrier = GetComponent<StationCarrier>();

        public override void OnNetworkSpawn()
        {
            All.Add(this);
            if (IsServer && _slotIds.Count == 0)
                for (int i = 0; i < Inventory<NetworkItem>.Slots; i++) _slotIds.Add(Empty);
        }

        public override void OnNetworkDespawn()
        {
            All.Remove(this);
            _ghost?.Hide();
            // A baker who leaves drops everything where he stood.
            if (IsServer)
                foreach (var item in Held.ReleaseAll(OwnerClientId))
                    if (item != null && item.IsSpawned) item.ServerRelease(Vector3.zero);
        }

        public override void OnDestroy()
        {
            _ghost?.Destroy();
            base.OnDestroy();
        }

        private void Update()
        {
            if (!IsSpawned || !IsOwner) return;

            int slot = input.SlotPressed;
            if (slot >= 0) ActiveSlot.Value = slot;
            else if (input.Scroll != 0f && (_carrier == null || !_carrier.IsCarrying))
            {
                // Wheel down is the next slot, wrapping round; a carried machine takes the wheel to turn.
                _inventory.Select(ActiveSlot.Value);
                _inventory.Scroll(input.Scroll < 0f ? 1 : -1);
                ActiveSlot.Value = _inventory.Active;
            }

            var eye = motor.PlayerCamera.transform;
            Station station = null;
            NetworkItem lookedItem = null;
            bool hit = Physics.Raycast(eye.position, eye.forward, out var look, Reach, ~0, QueryTriggerInteraction.Ignore);
            if (hit)
            {
                station = look.collider.GetComponentInParent<Station>();
                lookedItem = look.collider.GetComponentInParent<NetworkItem>();
            }

            var active = ActiveItem;
            DoughState? heldDough = active != null && active.IsDough ? active.Dough.Value : (DoughState?)null;
            // The recipe terminal is no station: it opens this player's own recipe panel.
            var recipes = hit && station == null ? look.collider.GetComponentInParent<RecipeTerminal>() : null;
            // A sash window opens and shuts for this player only.
            var window = hit && station == null ? look.collider.GetComponentInParent<World.WindowSash>() : null;
            string hint = station != null ? station.Hint(this, heldDough) : recipes != null ? RecipeTerminal.Hint : null;
            // Moving machines and the cart add their prompts; carrying a machine, only its own shows.
            if (_carrier != null)
                hint = _carrier.IsCarrying ? _carrier.CarryHint
                     : _carrier.CartHint(_carrier.LookHint(hint, station, hit ? look.collider : null), station);

            // Put down with Q where the ghost shows it fits.
            if (active != null && hit && Placeable(active, look))
            {
                var rot = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
                var rest = PlaceMath.RestPosition(active, look.point, rot);
                bool free = Free(active, rest);
                ShowGhost(active, rest, rot, free);
                if (free) hint = hint == null ? PlaceRules.Hint : hint + PlaceRules.HintSuffix;
                if (free && input.PlacePressed) RequestPlace(look.point, transform.eulerAngles.y);
            }
            else _ghost?.Hide();
            Hint = hint;

            // Use: once on the press; every frame after it while a hold station is held.
            if (input.InteractPressed)
            {
                _holding = null;
                if (station != null)
                {
                    RequestUse(station);
                    if (station.WantsHold) _holding = station;
                }
                else if (recipes != null) UI.RecipeScreen.Open();
                else if (window != null) window.Toggle();
                else if (lookedItem != null) RequestPickUp(lookedItem);
            }
            else if (input.InteractHeld && _holding != null && _holding == station) RequestHold(_holding);
            else _holding = null;

            // The hose's nozzle in hand sprays where it points while the use key is held.
            if (input.InteractHeld && WaterHose.Of(active) != null && !(station is WaterHose)) RequestSpray(eye.position, eye.forward);
            if (input.PushPressed && station is Cart cart) RequestPushCart(cart, eye.forward);

            // Throw on release; a tap throws nothing, a longer hold throws harder.
            if (input.ThrowHeld && active != null) _throwHeld += Time.deltaTime;
            else if (_throwHeld > 0f)
            {
                float force = ThrowCharge.Force(_throwHeld);
                _throwHeld = 0f;
                if (force > 0f && active != null) ThrowRpc(eye.forward, force);
            }
        }

        /// <summary>A surface that takes this item: a level top, high enough, and, on a station,
        /// one that accepts it.</summary>
        private bool Placeable(NetworkItem item, RaycastHit look)
        {
            if (!PlaceRules.IsSurface(look.normal.y, look.point.y - transform.position.y)) return false;
            var station = look.collider.GetComponentInParent<Station>();
            return station == null || (item.IsJug ? station.AcceptsJug : item.IsTray ? station.AcceptsTray : station.AcceptsItem(item));
        }

        /// <summary>Nothing solid where the item would stand (its box, a little shrunk).</summary>
        private bool Free(NetworkItem item, Vector3 rest)
        {
            foreach (var c in item.Colliders)
            {
                var b = c.bounds;
                var center = b.center - item.transform.position + rest + Vector3.up * 0.01f;
                foreach (var other in Physics.OverlapBox(center, b.extents * PlaceRules.FreeShrink, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore))
                    if (!other.transform.IsChildOf(item.transform) && !other.transform.IsChildOf(transform)) return false;
            }
            return true;
        }

        private void ShowGhost(NetworkItem item, Vector3 position, Quaternion rotation, bool free)
        {
            if (ghostMaterial == null) return;
            _ghost ??= new PlaceGhost(new Material(ghostMaterial));
            _ghost.Show(item, position, rotation, free);
        }

        // ---- requests (owner) ------------------------------------------------

        public void RequestUse(Station station) => UseRpc(station, false, 0f);

        public void RequestHold(Station station) => UseRpc(station, true, Time.deltaTime);

        public void RequestPickUp(NetworkItem item) => PickUpRpc(item.NetworkObject);

        public void RequestPlace(Vector3 point, float yaw) => PlaceRpc(point, yaw);

        /// <summary>Owner: spray the hose's nozzle in hand along this ray, for a moment.</summary>
        public void RequestSpray(Vector3 origin, Vector3 direction) => SprayRpc(origin, direction);
        /// <summary>Shove the cart along <paramref name="direction"/>.</summary>
        public void RequestPushCart(Cart cart, Vector3 direction) => PushCartRpc(cart.NetworkObject, direction);

        /// <summary>Owner: the baker went down; the hands let go of everything.</summary>
        public void NotifyFell() => FellRpc();

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void UseRpc(NetworkBehaviourReference stationRef, bool held, float dt)
        {
            if (!stationRef.TryGet(out Station station)) return;
            station.ServerUse(this, held, dt);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void PickUpRpc(NetworkObjectReference itemRef)
        {
            if (!itemRef.TryGet(out var no) || !no.TryGetComponent<NetworkItem>(out var item)) return;
            var active = ServerActiveItem;
            // A tray in hand takes loose dough onto it.
            if (active != null && active.IsTray && TrayRules.CanStack(item.IsDough, item.IsHeld, active.Contents.Count))
            {
                if (active.Contents.ServerPut(item.Dough.Value, item.Reject.Value)) item.NetworkObject.Despawn();
                return;
            }
            ServerHold(item);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void SprayRpc(Vector3 origin, Vector3 direction)
        {
            var hose = WaterHose.Of(ServerActiveItem);
            if (hose != null) hose.ServerSpray(origin, direction);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void PlaceRpc(Vector3 point, float yaw) => ServerPlace(point, yaw);

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void PushCartRpc(NetworkObjectReference cartRef, Vector3 direction)
        {
            if (cartRef.TryGet(out var no) && no.TryGetComponent<Cart>(out var cart)) cart.ServerPush(this, direction);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void ThrowRpc(Vector3 direction, float force)
        {
            var item = ServerActiveItem;
            if (item == null) return;
            ServerLetGo(item);
            item.transform.position = HoldPoint;
            item.ServerRelease(direction.normalized * force, thrower: OwnerClientId);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Owner)]
        private void FellRpc()
        {
            foreach (var item in _inventory.Items.ToArray())
            {
                if (item == null) continue;
                ServerLetGo(item);
                item.ServerRelease(Vector3.zero, fell: true);
            }
        }

        // ---- server API --------------------------------------------------------

        /// <summary>Server: the item in the active slot.</summary>
        public NetworkItem ServerActiveItem
        {
            get
            {
                _inventory.Select(ActiveSlot.Value);
                return _inventory.ActiveItem;
            }
        }

        /// <summary>Server: take a loose item into a free slot. False when someone else has it or
        /// the hands are full.</summary>
        public bool ServerHold(NetworkItem item)
        {
            if (item == null || !item.IsSpawned || Held.TryGetHolder(item, out _)) return false;
            _inventory.Select(ActiveSlot.Value);
            if (!_inventory.TryAdd(item)) return false;
            Held.SetHolder(item, OwnerClientId);
            item.HolderId.Value = OwnerClientId;
            Sync();
            return true;
        }

        /// <summary>Server: a new item of this state straight into a free slot; false if none.</summary>
        public bool ServerGive(DoughState state, bool reject = false)
        {
            if (!HasFreeSlot) return false;
            var item = ItemRegistry.ServerSpawnDough(state, HoldPoint);
            item.Reject.Value = reject;
            return ServerHold(item);
        }

        /// <summary>Server: despawn the item in hand and empty its slot.</summary>
        public void ServerDestroyActive()
        {
            var item = ServerActiveItem;
            if (item == null) return;
            ServerLetGo(item);
            item.NetworkObject.Despawn();
        }

        /// <summary>Server: let go of a held item without destroying it; the caller puts it
        /// somewhere.</summary>
        public bool ServerTakeItem(NetworkItem item)
        {
            if (item == null || !Held.TryGetHolder(item, out var holder) || holder != OwnerClientId) return false;
            ServerLetGo(item);
            return true;
        }

        /// <summary>Server: set the item in hand down on the point, turned to the yaw.</summary>
        public void ServerPlace(Vector3 position, float yaw)
        {
            var item = ServerActiveItem;
            if (item == null) return;
            ServerLetGo(item);
            var rot = Quaternion.Euler(0f, yaw, 0f);
            item.ServerPlace(PlaceMath.RestPosition(item, position, rot), rot);
        }

        /// <summary>Server: put, take or unload a tray at a container, by what is in hand.</summary>
        public void ServerUseContainer(IProductContainer container)
        {
            var active = ServerActiveItem;
            if (active != null && active.IsTray)
            {
                while (active.Contents.ServerTakeWhere(container.CanPut, out var s, out var reject))
                    container.ServerPut(s, reject);
                return;
            }
            if (active != null)
            {
                if (active.IsDough && container.ServerPut(active.Dough.Value, active.Reject.Value)) ServerDestroyActive();
                return;
            }
            if (HasFreeSlot && container.ServerTake(out var taken, out var takenReject)) ServerGive(taken, takenReject);
        }

        /// <summary>Server: out of the slots and the ledger.</summary>
        private void ServerLetGo(NetworkItem item)
        {
            var items = _inventory.Items;
            for (int i = 0; i < items.Count; i++)
                if (items[i] == item) { _inventory.Select(i); _inventory.RemoveActive(); }
            _inventory.Select(ActiveSlot.Value);
            Held.Clear(item);
            item.HolderId.Value = NetworkItem.Nobody;
            Sync();
        }

        private void Sync()
        {
            var items = _inventory.Items;
            for (int i = 0; i < items.Count; i++)
            {
                ulong id = items[i] != null ? items[i].NetworkObjectId : Empty;
                if (_slotIds[i] != id) _slotIds[i] = id;
            }
        }
    }
}
