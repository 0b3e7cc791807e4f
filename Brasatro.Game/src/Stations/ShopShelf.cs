using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>A mounted shelf you set bread on and serve from. It is a container (ProductSlots),
    /// so the whole put/take API comes free.
    ///
    /// "Serving" is a placed loaf being bought: while a customer is in the shop, a placed loaf
    /// the shift wants can be sold at the shift's money per item.</summary>
    [RequireComponent(typeof(ProductSlots))]
    public sealed class ShopShelf : Station
    {
        /// <summary>
        /// Static and shared by all shelves; entries are added only after a network spawn, so
        /// unspawned prefabs never appear.
        /// </summary>
        private static readonly List<ShopShelf> All = new List<ShopShelf>();

        private ProductSlots _slots;

        /// <summary>The display's slots, for the prefab token (spawns the display stocked).</summary>
        public ProductSlots Slots => _slots;
        public override bool AcceptsTray => true;

        private void Awake() => _slots = GetComponent<ProductSlots>();

        // Every networked shelf, so callers can find displays without a scene search.
        public override void OnNetworkSpawn() => All.Add(this);
        public override void OnNetworkDespawn() => All.Remove(this);

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            var item = hands.ActiveItem;
            bool tray = item != null && item.IsTray;
            // While a tray is held, the held dough is not passed, so the hint describes the tray
            // contents instead.
            return ProductStack.Hint(ShopShelfRules.Texts, _slots.Filter, tray ? null : held,
                item != null && item.Reject.Value, tray, tray && item.Contents.HasAnyFor(_slots),
                _slots.Count, _slots.Capacity);
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Only the initial press is acted on, so holding E does not repeat puts or takes.
            if (!held) hands.ServerUseContainer(_slots);
        }

        /// <summary>True when there is something on a display to serve from.</summary>
        public static bool AnyDisplayed()
        {
            foreach (var s in All)
                if (s.IsSpawned && s._slots.Count > 0) return true;
            return false;
        }

        /// <summary>Server only. Takes one placed loaf for the customer to carry, or false when this
        /// shelf is empty.</summary>
        public bool TryTakeForCustomer()
        {
            // Clients return false without touching the slots.
            if (!IsServer) return false;
            return _slots.ServerTake(out _, out _);
        }

        /// <summary>Server only. Sells one placed loaf from the first shelf that can, for the
        /// shift's money. Returns whether any sale happened.</summary>
        public static bool ServerWalkInSale(ShiftManager shift)
        {
            foreach (var s in All)
            {
                if (!s.IsSpawned || s._slots.Count == 0) continue;
                // Stops at the first shelf that sells, so each call makes at most one sale.
                if (s.ServerSellOne(shift)) return true;
            }
            return false;
        }

        /// <summary>Server only. Takes one placed loaf the shift wants and rings it up to the shift
        /// at its sale price. False when there is none.</summary>
        public bool ServerSellOne(ShiftManager shift)
        {
            if (!IsSpawned || !IsServer || shift == null) return false;
            // Takes only a loaf the shift wants; one it does not want stays on the shelf.
            if (!_slots.ServerTakeWhere((st, r) => shift.Wants(st), out DoughState state, out _)) return false;
            if (!shift.ServerDeliver(state))
            {
                // Delivery refused, for example after the shift ends, so the loaf is put back and
                // nothing is sold.
                _slots.ServerPut(state, false);   // post-shift: leftovers stay on the shelf
                return false;
            }
            SoldRpc(shift.MoneyPerItem);
            return true;
        }

        /// <summary>What is on display now, skipping empty shelves. Clears and refills
        /// <paramref name="into"/> so callers can reuse the list.</summary>
        public static void Stocked(List<ShopShelf> into)
        {
            into.Clear();
            foreach (var s in All)
                if (s.IsSpawned && s._slots.Count > 0) into.Add(s);
        }

        // Every client hears the sale and sees the amount float above the shelf.
        [Rpc(SendTo.Everyone)]
        private void SoldRpc(int money)
        {
            // 1.7 m above the shelf, shared by the sound and the floating amount.
            Vector3 top = transform.position + Vector3.up * 1.7f;
            Sfx.Play(SfxId.Ding, top);
            Game.UI.FloatingText.Show(top, ShopShelfRules.SaleLabel(money));
        }
    }
}
