/*
 * Counts good portions into a box of Size. When the box fills, it becomes a waiting box, and Add
 * refuses everything until TakeBox removes it. Size can be set from SizeFor with the upgrade mask.
 */
namespace Brasatro.Core
{
    /// <summary>
    /// Împachetarea: pune porțiile bune la rând într-o cutie; când cutia e plină, așteaptă să fie luată. Cutia are 4 porții, cu Big Boxes 6.
    /// </summary>
    public sealed class PackerRules
    {
        public const int BoxSize = 4;
        public const int BigBoxSize = 6;

        /// <summary>
        /// If Size is lowered below InBox mid-box, the next accepted portion completes the box.
        /// </summary>
        public int Size { get; set; } = BoxSize;
        public int InBox { get; private set; }
        public int BoxesWaiting { get; private set; }

        public static int SizeFor(int upgradeMask) => Upgrades.Has(upgradeMask, UpgradeId.BigBoxes) ? BigBoxSize : BoxSize;

        /// <summary>
        /// Add refuses while any box waits, so Add alone never raises BoxesWaiting above 1.
        /// </summary>
        public bool CanAccept => BoxesWaiting == 0;

        public PackResult Add(DoughState s, bool reject)
        {
            if (!CanAccept)
            {
                return PackResult.Refused;
            }

            // Rejected portions are not counted toward the box.
            if (!Rejects.Deliverable(s, reject))
            {
                return PackResult.Rejected;
            }

            InBox++;
            // Example with Size 4: the third good portion leaves InBox 3 and returns Packed. The
            // fourth reaches 4, resets InBox to 0, sets BoxesWaiting to 1 and returns BoxReady.
            if (InBox < Size)
            {
                return PackResult.Packed;
            }

            InBox = 0;
            BoxesWaiting++;
            return PackResult.BoxReady;
        }

        public bool TakeBox()
        {
            if (BoxesWaiting == 0)
            {
                return false;
            }

            BoxesWaiting--;
            return true;
        }

        public MachineState State =>
            BoxesWaiting > 0 ? MachineState.Done :
            InBox > 0 ? MachineState.Working : MachineState.Idle;
    }
}
