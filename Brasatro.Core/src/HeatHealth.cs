namespace Brasatro.Core
{
    /// <summary>The baker's heat gauge and health next to a hot oven, as arithmetic.</summary>
    public sealed class HeatHealth
    {
        public const float MaxHealth = 100f;

        /// <summary>Gauge rise per second while near a hot oven.</summary>
        public const float HeatRise = 0.25f;

        /// <summary>Gauge fall per second everywhere else.</summary>
        public const float HeatFall = 0.35f;

        /// <summary>Damage per second while the gauge is full.</summary>
        public const float BurnPerSecond = 15f;

        /// <summary>0..1. The heat gauge: rises near a hot oven, falls everywhere else.</summary>
        public float Heat01 { get; private set; }

        public float Health { get; private set; } = MaxHealth;

        /// <summary>Advance by one frame. Returns true on the frame the baker runs out of health.</summary>
        public bool Tick(float dt, bool nearHotOven)
        {
            // Taken before damage, so the return is true once at the crossing and not on later
            // frames at zero.
            bool wasDead = Health <= 0f;
            // Damage uses the gauge from before this frame's change, so burning starts the frame
            // after it fills; from empty near an oven that takes 4 s, then about 6.7 s more to
            // lose 100 health.
            if (Heat01 >= 1f) Health = System.Math.Max(0f, Health - BurnPerSecond * dt);
            float next = Heat01 + (nearHotOven ? HeatRise : -HeatFall) * dt;
            // Clamped to 0..1, which keeps the full-gauge test above reachable exactly.
            Heat01 = next < 0 ? 0f : next > 1 ? 1f : next;
            return !wasDead && Health <= 0f;
        }

        /// <summary>A new shift starts: cool, whole.</summary>
        public void Reset() { Heat01 = 0f; Health = MaxHealth; }
    }
}
