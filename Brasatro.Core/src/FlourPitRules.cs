namespace Brasatro.Core
{
    /// <summary>
    /// The baker's flour pit: empty a sack into it and the silo it is connected to fills.
    /// </summary>
    public static class FlourPitRules
    {
        /// <summary>How far a silo may be from the pit and still be served.</summary>
        public const float MaxSiloDistance = 15f;

        /// <summary>
        /// Translated on each read, like the pump prompts.
        /// </summary>
        public static string Dump => Loc.T("Empty the sack into the pit (E)");
        public static string NoSilo => Loc.T("The pit isn't connected to a silo");
        public static string SiloFull => Loc.T("The silo is full");
    }
}
