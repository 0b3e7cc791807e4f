using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The deck oven: one chamber (Core's <see cref="OvenBake"/>). Dough goes in and comes out
    /// baked after 8 s, burnt after 16 s; at 24 s the oven catches fire. From level 2 unproofed
    /// dough comes out hard. <see cref="OvenAnim"/> shows it from the synced values.
    /// </summary>
    public sealed class Oven : Station
    {
        /// <summary>Something is inside; flips when dough goes in or comes out.</summary>
        public readonly NetworkVariable<bool> Hot = new NetworkVariable<bool>();
        /// <summary>What would come out now.</summary>
        public readonly NetworkVariable<DoughState> Inside = new NetworkVariable<DoughState>(DoughState.Kneaded);
        public readonly NetworkVariable<bool> OnFire = new NetworkVariable<bool>();

        private readonly OvenBake _bake = new OvenBake();

        public override string Hint(PlayerHands hands, DoughState? held) => StationHints.Oven(Hot.Value, held);

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held) return;
            var item = hands.ServerActiveItem;
            if (!_bake.IsOccupied)
            {
                if (item == null || !item.IsDough) return;
                var shift = ShiftManager.Instance;
                _bake.ProofRequired = Baking.ProofRequired(shift != null ? shift.Level.Value : 1);
                if (_bake.Insert(item.Dough.Value)) hands.ServerDestroyActive();
            }
            // The bread comes out only into an empty hand.
            else if (item == null && _bake.TryRemove(out var bread)) hands.ServerGive(bread, false);
            Sync();
        }

        private void Update()
        {
            if (!IsSpawned || !IsServer || !_bake.IsOccupied) return;
            _bake.Tick(Time.deltaTime);
            Sync();
        }

        private void Sync()
        {
            if (Hot.Value != _bake.IsOccupied) Hot.Value = _bake.IsOccupied;
            if (Inside.Value != _bake.Contents) Inside.Value = _bake.Contents;
            if (OnFire.Value != _bake.OnFire) OnFire.Value = _bake.OnFire;
        }
    }
}
