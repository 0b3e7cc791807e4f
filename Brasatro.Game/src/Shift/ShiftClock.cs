using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Shift
{
    /// <summary>The HUD clock's text and when it turns urgent.</summary>
    public static class ShiftClock
    {
        /// <summary>The last seconds of a running shift are urgent.</summary>
        private const float UrgentBelow = 30f;

        /// <summary>"SHIFT n   mm:ss", rounded up like the label's cache: 4.2 s left shows 0:05.</summary>
        public static string Text(int shift, float secondsLeft)
        {
            int s = Mathf.CeilToInt(Mathf.Max(0f, secondsLeft));
            return Loc.F("SHIFT {0}   {1:00}:{2:00}", shift, s / 60, s % 60);
        }

        /// <summary>True in the last seconds while the shift still runs.</summary>
        public static bool Urgent(float secondsLeft, bool running) => running && secondsLeft < UrgentBelow;
    }
}
