/*
 * Fills an empty water jug when a player taps use at the sink while the water supply is flowing,
 * then tells every peer through WaterRpc so listeners such as SinkAnim can play the tap effect.
 * Hint and ServerUse use the same empty-jug test.
 */
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;

namespace Brasatro.Game.Stations
{
    public sealed class Sink : Station
    {
        /// <summary>Raised on every peer when the sink fills a jug.</summary>
        public event System.Action WaterRan;

        [Rpc(SendTo.Everyone)]
        private void WaterRpc()
        {
            WaterRan?.Invoke();
        }

        public override bool AcceptsJug => true;

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            var active = hands.ActiveItem;
            bool empty = active != null && active.IsJug && !active.Water.Value;
            if (empty && !WaterSupply.Flowing) return WaterSupply.NoWaterHint;
            return StationHints.Sink(empty);
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Hold calls are ignored, so one press fills at most one jug. With the supply off,
            // nothing changes.
            if (held || !WaterSupply.Flowing) return;
            var active = hands.ServerActiveItem;
            if (active != null && active.IsJug && !active.Water.Value)
            {
                active.Water.Value = true;
                WaterRpc();
            }
        }
    }
}
