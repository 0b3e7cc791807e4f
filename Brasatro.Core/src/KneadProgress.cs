namespace Brasatro.Core
{
    /// <summary>
    /// Work the table method fills in: the crumb has to be kneaded for a fixed time
    /// before it can be shaped. Kept free of any engine type so the rule is testable
    /// here.
    /// </summary>
    public sealed class KneadProgress
    {
        /// <summary>Seconds of kneading to turn crumb into dough.</summary>
        public const float Seconds = 3f;

        /// <summary>How often a held interact counts as work.</summary>
        public const float HoldInterval = 0.1f;

        /// <summary>How long after the last stroke the hands count as off the table, so
        /// walking away doesn't need a key press and a brief lag doesn't pause the work.</summary>
        public const float HoldTimeout = 0.25f;

        /// <summary>
        /// Kneaders are not counted in Tick; the caller scales dt by Speed.
        /// </summary>
        float _done;
        bool _finished;

        /// <summary>
        /// The work rate with that many people kneading: nobody is 0, one is 1, and
        /// more than one is 1.5.
        /// </summary>
        public static float Speed(int kneaders) => kneaders <= 0 ? 0f : kneaders == 1 ? 1f : 1.5f;

        /// <summary>The bar shown in the player's hand, 0..1.</summary>
        public float Progress01 => _done >= Seconds ? 1f : _done / Seconds;

        /// <summary>Advance by one frame; returns true on the frame the work completes.</summary>
        public bool Tick(float dt)
        {
            // Once finished, further ticks return false until Reset, so completion fires once.
            if (_finished) return false;
            _done += dt;
            // _done keeps growing past Seconds; Progress01 caps the bar at 1.
            if (_done < Seconds) return false;
            _finished = true;
            return true;
        }

        /// <summary>Start over, for a new lump on the table.</summary>
        public void Reset() { _done = 0f; _finished = false; }
    }
}
