/*
 * Hands out flour portions on the server and takes flour bags to restock, keeping the count in a
 * networked integer that every peer reads. Counting applies only from shift level 2. Below that,
 * draws always succeed and consumers reading through IFlourSource see 999. Each successful scoop
 * or restock calls ScoopRpc, so every peer, the host included, raises Scooped for its animation.
 * The sack joins FlourSources on spawn and leaves it on despawn.
 */
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    public sealed class FlourSack : Station, IFlourSource
    {
        public readonly NetworkVariable<int> Portions = new NetworkVariable<int>(FlourStock.StartPortions);

        public bool Limited => Shift.ShiftManager.Instance != null
                               && Shift.ShiftManager.Instance.Level.Value >= 2;

        public Vector3 Outlet => transform.position + Vector3.up * 0.9f;
        /// <summary>
        /// While unlimited, consumers reading through the interface see 999, and the stored count
        /// stays untouched.
        /// </summary>
        int IFlourSource.Portions => Limited ? Portions.Value : 999;

        public override bool AcceptsItem(NetworkItem held) =>
            held != null && held.GetComponent<FlourBagItem>() != null;

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            bool sack = AcceptsItem(hands.ActiveItem);
            return FlourStock.Hint(!Limited, Portions.Value, hands.HasFreeSlot, sack);
        }

        /// <summary>O portie luata: fiecare jucator animeaza lopata, si gazda.</summary>
        public event System.Action Scooped;

        [Rpc(SendTo.Everyone)]
        void ScoopRpc() { Scooped?.Invoke(); }

        public override void OnNetworkSpawn() { FlourSources.Add(this); }
        public override void OnNetworkDespawn() { FlourSources.Remove(this); }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Only the press is handled; a continuous hold does nothing here.
            if (held) return;

            if (AcceptsItem(hands.ServerActiveItem))
            {
                if (!Limited) return;   // nu se mai limiteaza
                // The stock is changed as a copy and written back only if the add succeeds, so a
                // refused sack leaves both Portions and the held bag unchanged.
                var stock = new FlourStock(false, Portions.Value);
                if (stock.TryAddSack())
                {
                    Portions.Value = stock.Portions;
                    hands.ServerDestroyActive();
                    ScoopRpc();
                }
                return;
            }

            // The portion is drawn before the hand-over; if ServerGive then fails, it is put back,
            // but only while counting is on.
            if (!hands.HasFreeSlot || !ServerTryDraw(1)) return;
            if (hands.ServerGive(DoughState.Flour, false))
                ScoopRpc();
            else if (Limited)
                Portions.Value++;               // n-ai spatiu in mana: o portie inapoi
        }

        public bool ServerTryDraw(int portions)
        {
            if (!Limited) return true;
            var stock = new FlourStock(false, Portions.Value);
            if (!stock.TryTake(portions)) return false;
            Portions.Value = stock.Portions;
            return true;
        }
    }
}
