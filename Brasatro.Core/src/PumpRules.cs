namespace Brasatro.Core
{
    /// <summary>
    /// The pump in a tanker bay: start it with the tanker's plug, connect the hose to
    /// the silo, and it moves flour at a fixed rate until the bay or the silo runs dry.
    /// This is just the transfer rule: it does not know what a Silo or a Flour costs.
    /// </summary>
    public static class PumpRules
    {
        /// <summary>Kg of flour the pump moves per second.</summary>
        public const float Rate = 1.5f;

        /// <summary>Kg per second with the pump's upgrade.</summary>
        public const float FastRate = 3f;

        /// <summary>How far the hose reaches before the flow stops.</summary>
        public const float HoseLength = 8f;

        /// <summary>How often a running pump with its hose unconnected spills one flour.</summary>
        public const float SpillEvery = 0.8f;

        /// <summary>How far the pump's hose end reaches out to plug into the silo.</summary>
        public const float ConnectRange = 1.6f;

        /// <summary>
        /// Prompt strings go through Loc.T on every read, so a language switch shows at once.
        /// </summary>
        public static string Start => Loc.T("Start the pump (E)");
        public static string Stop => Loc.T("Stop the pump (E)");
        public static string TakeHose => Loc.T("Take the hose (E)");
        public static string Connect => Loc.T("Connect the hose to the silo (E)");
        public static string NoTanker => Loc.T("Start the pump (E) · no tanker");

        /// <summary>The pump's rate with its upgrade, whatever it comes out of.</summary>
        public static float RateFor(int upgradeMask) => Upgrades.Has(upgradeMask, UpgradeId.FastPump) ? FastRate : Rate;

        /// <summary>What one pump does in an instant, given that it is running.</summary>
        public enum Flow
        {
            /// <summary>
            /// None covers both "not running" and "running into a full silo"; callers that need to
            /// tell them apart must check the inputs.
            /// </summary>
            None,       // stopped, the tanker empty, or the silo full
            ToSilo,     // connected, running, and the tanker still has flour
            Spill,      // running but the hose isn't at a silo: flour spills on the floor
        }

        /// <summary>
        /// The pump's decision, given where its hose is: connected and running with
        /// flour in the tanker flows to the silo; running without a connection spills
        /// flour on the floor; a full silo keeps the hose connected but drains nothing.
        /// </summary>
        public static Flow FlowFor(bool running, bool tankerReady, bool connected, bool siloFull)
        {
            // A stopped pump or an empty tanker wins over every other state, so an empty tanker
            // never spills even with the hose loose.
            if (!running || !tankerReady) return Flow.None;
            // A loose hose spills whether or not the silo is full; the silo only matters once
            // connected.
            if (!connected) return Flow.Spill;
            return siloFull ? Flow.None : Flow.ToSilo;
        }

        /// <summary>True when the hose end is farther away than the hose reaches.</summary>
        public static bool TooFar(float distance) => distance > HoseLength;
    }
}
