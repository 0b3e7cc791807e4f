/*
 * Runs one mixing batch at a time. AddFlour queues up to MaxFlour units, each Tick starts a batch
 * from one unit when idle and advances it, and a finished batch sets Ready. Ready blocks further
 * batches until TryTake clears it.
 */
using UnityEngine;

namespace Brasatro.Core
{
    /// <summary>
    /// Mixerul liniei: primește făină și prepară câte un aluat; cât timp aluatul gata nu e luat, nu începe altul.
    /// </summary>
    public sealed class LineMixerRules
    {
        public const float MixSeconds = 6f;
        public const int MaxFlour = 6;

        float _mix;
        public int Flour { get; private set; }
        public bool Mixing { get; private set; }
        public bool Ready { get; private set; }

        public float Progress01 => Ready ? 1f : Mixing ? Mathf.Clamp01(_mix / MixSeconds) : 0f;

        public int AddFlour(int units)
        {
            int room = MaxFlour - Flour;
            // The amount is clamped to 0..room, so a negative request adds nothing. Example: Flour
            // 4 and units 5 give room 2, so 2 are added and 2 are returned for the caller to
            // consume.
            int added = System.Math.Max(0, System.Math.Min(units, room));
            Flour += added;
            return added;
        }

        public void Tick(float dt)
        {
            if (Ready) return;
            if (!Mixing)
            {
                if (Flour == 0) return;
                // The flour unit is used up when a batch starts, not when it finishes.
                Flour--;
                Mixing = true;
                _mix = 0f;
            }

            _mix += dt;
            // Overshoot past MixSeconds is not carried over. With dt 0.5, a batch takes 12 ticks.
            if (_mix < MixSeconds) return;
            Mixing = false;
            Ready = true;
        }

        public bool TryTake()
        {
            if (!Ready) return false;
            Ready = false;
            return true;
        }

        /// <summary>
        /// With flour loaded but no batch started before the next Tick, the state still reads
        /// NoFlour.
        /// </summary>
        public MachineState State => Ready ? MachineState.Done : Mixing ? MachineState.Working : MachineState.NoFlour;
    }
}
