using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>Bin for broken bread. The server is authoritative: it decides what counts as broken
    /// and despawns it. Two ways in - aim at it and use with the broken bread in hand, or drop it
    /// into the lid volume.</summary>
    public sealed class RejectBin : Station
    {
        private WasteBinAnim _anim;

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            var item = hands.ActiveItem;
            return item != null && item.IsDough && Rejects.Binnable(item.Dough.Value, item.Reject.Value) ? Rejects.BinHint : null;
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Reacts only to a press, not to frames while the key is held, so one press bins at
            // most one item.
            if (held) return;
            var item = hands.ServerActiveItem;
            if (item == null || !item.IsDough || !Rejects.Binnable(item.Dough.Value, item.Reject.Value)) return;
            hands.ServerDestroyActive();
            BinnedRpc();
        }

        // Dropped or thrown in. Items still held by a player are skipped.
        private void OnTriggerEnter(Collider other)
        {
            // Only the server despawns; clients also receive trigger events and ignore them.
            if (!IsSpawned || !IsServer) return;
            var item = other.GetComponentInParent<NetworkItem>();
            // Held items pass through the lid volume while a player carries them, so they are
            // skipped here.
            if (item == null || !item.IsSpawned || item.IsHeld || !item.IsDough) return;
            if (!Rejects.Binnable(item.Dough.Value, item.Reject.Value)) return;
            item.NetworkObject.Despawn();
            BinnedRpc();
        }

        [Rpc(SendTo.Everyone)]
        private void BinnedRpc()
        {
            Sfx.Play(SfxId.Thud, transform.position + Vector3.up * 0.6f, 0.6f, 0.10f);
            // Resolved lazily on the first bin, and also works on clients where the RPC arrives.
            _anim ??= GetComponentInChildren<WasteBinAnim>();
            _anim?.Gulp();
        }
    }
}
