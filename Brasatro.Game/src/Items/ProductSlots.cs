using System;
using Brasatro.Core;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Items
{
    /// <summary>
    /// The pieces a tray, cart or shop shelf holds, synced as <see cref="ProductStack.Encode"/>
    /// bytes. What fits and what the prompts say come from its <see cref="ContainerKind"/>.
    /// </summary>
    public sealed class ProductSlots : NetworkBehaviour, IProductContainer
    {
        [SerializeField] private ContainerKind kind;
        [SerializeField] private ProductFilter filter;

        private readonly NetworkList<byte> _pieces = new NetworkList<byte>();

        public ContainerTexts Texts => kind == ContainerKind.Tray ? TrayRules.Texts
                                     : kind == ContainerKind.Cart ? CartRules.Texts : ShopShelfRules.Texts;
        public ProductFilter Filter => filter;
        public int Count => _pieces.Count;
        public int Capacity => kind == ContainerKind.Tray ? TrayRules.Capacity
                             : kind == ContainerKind.Cart ? CartRules.Capacity : ShopShelfRules.Capacity;

        public bool CanPut(DoughState s, bool reject) => ProductStack.CanPut(filter, s, reject, Count, Capacity);

        public bool ServerPut(DoughState s, bool reject)
        {
            if (!CanPut(s, reject)) return false;
            _pieces.Add(ProductStack.Encode(s, reject));
            return true;
        }

        /// <summary>Takes the last piece put in.</summary>
        public bool ServerTake(out DoughState s, out bool reject) => ServerTakeWhere((_, _) => true, out s, out reject);

        /// <summary>Takes the last piece that matches (state, reject).</summary>
        public bool ServerTakeWhere(Func<DoughState, bool, bool> match, out DoughState s, out bool reject)
        {
            for (int i = _pieces.Count - 1; i >= 0; i--)
            {
                s = ProductStack.State(_pieces[i]);
                reject = ProductStack.IsReject(_pieces[i]);
                if (!match(s, reject)) continue;
                _pieces.RemoveAt(i);
                return true;
            }
            s = default;
            reject = false;
            return false;
        }

        /// <summary>True when some piece here matches (state, reject).</summary>
        public bool Has(Func<DoughState, bool, bool> match)
        {
            for (int i = 0; i < _pieces.Count; i++)
                if (match(ProductStack.State(_pieces[i]), ProductStack.IsReject(_pieces[i]))) return true;
            return false;
        }

        /// <summary>True when some piece here would go into <paramref name="target"/>.</summary>
        public bool HasAnyFor(IProductContainer target) => Has(target.CanPut);
    }
}
