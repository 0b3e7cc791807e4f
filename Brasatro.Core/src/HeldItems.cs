using System.Collections.Generic;

namespace Brasatro.Core
{
    /// <summary>
    /// Who is handling which lump. One object can only be carried by one player: this
    /// is the ledger the networked pickup checks so a grab that lost the race can't
    /// hand a lump to both, and releasing on disconnect happens here rather than
    /// waiting for the network object to despawn.
    /// </summary>
    public sealed class HeldItems<TId>
    {
        /// <summary>
        /// One holder per item; SetHolder overwrites without checking, so the race check is up to
        /// the caller via TryGetHolder.
        /// </summary>
        readonly Dictionary<TId, ulong> _holders = new Dictionary<TId, ulong>();

        public void SetHolder(TId item, ulong clientId) => _holders[item] = clientId;

        public void Clear(TId item) => _holders.Remove(item);

        public void Reset() => _holders.Clear();

        public bool TryGetHolder(TId item, out ulong clientId) => _holders.TryGetValue(item, out clientId);

        /// <summary>The player left. Releases everything she held and returns it, for the cleanup to place or put away.</summary>
        public IReadOnlyList<TId> ReleaseAll(ulong clientId)
        {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            var lost = new List<TId>();
            foreach (var pair in _holders)
                if (pair.Value == clientId) lost.Add(pair.Key);
            foreach (var item in lost) _holders.Remove(item);
            return lost;
        }
    }
}
