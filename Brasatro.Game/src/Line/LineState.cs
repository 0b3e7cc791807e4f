using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// The shift's state the line reads: the upgrades owned and the level.
    /// </summary>
    public static class LineState
    {
        /// <summary>
        /// Zero when there is no shift manager, so no upgrades count.
        /// </summary>
        public static int UpgradeMask => ShiftManager.Instance != null ? ShiftManager.Instance.OwnedUpgrades.Value : 0;

        /// <summary>
        /// Defaults to level 1, not 0, when there is no shift manager.
        /// </summary>
        public static int Level => ShiftManager.Instance != null ? ShiftManager.Instance.Level.Value : 1;

    }
}
