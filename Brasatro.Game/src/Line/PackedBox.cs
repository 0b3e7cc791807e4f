using System;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;

namespace Brasatro.Game.Line
{
    /// <summary>O cutie de paini ambalata.</summary>
    public sealed class PackedBox : NetworkBehaviour
    {
        /// <summary>
        /// The default of 4 is replaced by the packer with the current box size before spawning.
        /// </summary>
        public readonly NetworkVariable<int> Loaves = new(PackerRules.BoxSize);

        /// <summary>n paini, la predare</summary>
        public static event Action<int> Delivered;

        public static bool IsBox(NetworkItem item) =>
            item != null && item.TryGetComponent<PackedBox>(out _);

        /// <summary>La predare: distruge cutia din mana si intoarce cate paini avea (0 daca nu e cutie).</summary>
        public static int ServerDeliverFromHands(PlayerHands hands)
        {
            NetworkItem item = hands != null ? hands.ServerActiveItem : null;
            // Any held item without a PackedBox returns 0 and is left in the hands untouched.
            if (item == null || !item.TryGetComponent<PackedBox>(out PackedBox box)) return 0;
            // The count is read before the item is destroyed, since the component goes away with
            // it.
            int n = box.Loaves.Value;
            hands.ServerDestroyActive();
            // The event fires on the server only, after the box is gone.
            Delivered?.Invoke(n);
            return n;
        }
    }
}
