namespace Brasatro.Core
{
    /// <summary>
    /// How many loose items the place keeps, and how long an item may stand still
    /// before it is culled.
    /// </summary>
    public static class ItemLimits
    {
        /// <summary>How many loose lumps are kept; past this the oldest stalled one goes.</summary>
        public const int MaxLooseDough = 24;

        /// <summary>How long an item may stand still before it's taken.</summary>
        public const float IdleDespawnSeconds = 90f;

        /// <summary>Below this speed the item counts as standing still.</summary>
        public const float IdleSpeed = 0.1f;

        /// <summary>How many lumps must go to get back under the ceiling.</summary>
        public static int Excess(int looseCount) => looseCount <= MaxLooseDough ? 0 : looseCount - MaxLooseDough;

        /// <summary>Idle-clock step: resting items accumulate, a moving one starts over.</summary>
        public static float Idle(float idleSoFar, float speed, float dt) =>
            speed < IdleSpeed ? idleSoFar + dt : 0f;

        public static bool Expired(float idleSeconds) => idleSeconds >= IdleDespawnSeconds;
    }
}
