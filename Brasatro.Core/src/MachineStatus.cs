using System.Collections.Generic;

namespace Brasatro.Core
{
    /// <summary>What a machine reports about itself: its name, what it is doing, how it's going.</summary>
    public sealed class MachineStatus
    {
        public string Name;
        /// <summary>
        /// Zero or below shows the name alone; otherwise eg "Oven 2".
        /// </summary>
        public int Number;
        public MachineState State;
        public float Progress;
        public string DisplayName => Number <= 0 ? Loc.T(Name) : Loc.T(Name) + " " + Number;
        public string Detail = "";
    }

    /// <summary>
    /// Every machine registers its status here, and one panel lists them all.
    /// </summary>
    public static class MachineBoard
    {
        /// <summary>
        /// Static and shared: it outlives scenes unless Clear is called, and Unregister removes by
        /// reference.
        /// </summary>
        static readonly List<MachineStatus> Items = new List<MachineStatus>();

        public static IReadOnlyList<MachineStatus> All => Items;

        /// <summary>List a machine; it keeps the returned status up to date.</summary>
        public static MachineStatus Register(string name, int number = 0)
        {
            var status = new MachineStatus { Name = name, Number = number };
            Items.Add(status);
            return status;
        }

        /// <summary>Unlist one: despawned machines don't keep a stale row on the panel.</summary>
        public static void Unregister(MachineStatus s) => Items.Remove(s);

        /// <summary>Remove every machine from the board.</summary>
        public static void Clear() => Items.Clear();
    }
}
