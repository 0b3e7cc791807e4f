using System.Collections.Generic;

namespace Brasatro.Core
{
    /// <summary>
    /// What a player carries: dough shapes and tools. Three slots; the active one is
    /// the item in hand. Kept free of any engine type so the rule of what she can hold
    /// is testable here.
    /// </summary>
    public sealed class Inventory<T> where T : class
    {
        public const int Slots = 3;

        readonly T[] _items = new T[Slots];

        public int Active { get; private set; }

        public T ActiveItem => _items[Active];

        /// <summary>What the slots hold, left to right (null for an empty one).</summary>
        public IReadOnlyList<T> Items => _items;

        /// <summary>Pick up into the active slot if free, otherwise the first free slot she has.</summary>
        public bool TryAdd(T item)
        {
            // The active slot is tried first so a pickup lands in hand when the hand is empty.
            if (_items[Active] == null) { _items[Active] = item; return true; }
            for (int i = 0; i < Slots; i++)
                if (_items[i] == null) { _items[i] = item; return true; }
            // All three slots full: the item isn't taken and the caller keeps it.
            return false;
        }

        /// <summary>Take the active item out and leave the slot empty.</summary>
        public T RemoveActive()
        {
            var item = _items[Active];
            _items[Active] = null;
            return item;
        }

        /// <summary>
        /// Out-of-range indices are clamped, not wrapped.
        /// </summary>
        public void Select(int i) => Active = i < 0 ? 0 : i >= Slots ? Slots - 1 : i;

        /// <summary>
        /// The double modulo keeps a negative step in range; eg Active 0, delta -1 gives 2.
        /// </summary>
        public void Scroll(int delta) => Active = ((Active + delta) % Slots + Slots) % Slots;
    }
}
