using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>Prop for the recipe index screen. The panel it opens is local to each client,
    /// so nothing here is networked.</summary>
    public sealed class RecipeTerminal : MonoBehaviour
    {
        /// <summary>
        /// Localized on every read, so a language change shows up immediately.
        /// </summary>
        public static string Hint => Loc.T("Look up recipes (E)");
    }
}
