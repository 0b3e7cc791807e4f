using Brasatro.Core;
using Brasatro.Game.Line;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The shop counter, where the order is handed over: the bread in hand, the good pieces on a
    /// held tray, or a packed box. What the order takes counts toward it (ShiftManager); a reject
    /// is refused.
    /// </summary>
    public sealed class Counter : Station
    {
        private static string FromTrayHint => Loc.T("Deliver the baguettes from the tray (E)");

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            var item = hands.ActiveItem;
            if (item != null && item.IsTray) return item.Contents.Count > 0 ? FromTrayHint : null;
            if (PackedBox.IsBox(item)) return StationHints.Deliver;
            if (item != null && item.Reject.Value) return Rejects.CounterRefuses;
            return StationHints.Counter(held);
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            var shift = ShiftManager.Instance;
            var item = hands.ServerActiveItem;
            if (held || shift == null || item == null) return;
            if (item.IsTray)
            {
                // Only the good pieces the order still takes leave the tray.
                while (item.Contents.ServerTakeWhere((s, reject) => !reject && shift.Wants(s), out var s, out _))
                    shift.ServerDeliver(s);
                return;
            }
            if (PackedBox.IsBox(item))
            {
                if (shift.WantsBox) PackedBox.ServerDeliverFromHands(hands);
                return;
            }
            if (item.IsDough && !item.Reject.Value && shift.ServerDeliver(item.Dough.Value)) hands.ServerDestroyActive();
        }
    }
}
