using System.Collections.Generic;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The flour sacks and silos in the scene; they join on spawn and leave on despawn, and the
    /// line mixer draws from the nearest.
    /// </summary>
    public static class FlourSources
    {
        static readonly List<IFlourSource> Sources = new();

        public static void Add(IFlourSource s)
        {
            if (!Sources.Contains(s)) Sources.Add(s);
        }

        public static void Remove(IFlourSource s) => Sources.Remove(s);

        /// <summary>The nearest source, measured to its outlet, with at least that many portions
        /// and within reach; null when none.</summary>
        public static IFlourSource Nearest(Vector3 from, float maxDistance, int minPortions)
        {
            IFlourSource best = null;
            float bestDistance = maxDistance;
            foreach (var s in Sources)
            {
                // A destroyed Unity object compares equal to null only through its own operator.
                if (s == null || (s is Object o && !o)) continue;
                if (s.Portions < minPortions) continue;
                float d = Vector3.Distance(from, s.Outlet);
                if (d > bestDistance) continue;
                best = s;
                bestDistance = d;
            }
            return best;
        }
    }
}
