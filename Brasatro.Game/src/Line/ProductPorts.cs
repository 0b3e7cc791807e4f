using System.Collections.Generic;

using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Stations;

using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Locurile care pot primi produsul de la capatul benzii.
    /// </summary>
    public static class ProductPorts
    {
        /// <summary>
        /// Entries are kept unique; Register ignores a port that is already present, so one
        /// Unregister always removes it fully.
        /// </summary>
        static readonly List<IProductPort> Ports = new();

        public static IReadOnlyList<IProductPort> All => Ports;

        public static void Register(IProductPort p)
        {
            if (!Ports.Contains(p)) Ports.Add(p);
        }

        public static void Unregister(IProductPort p) => Ports.Remove(p);

        /// <summary>Deschiderea cu produs cea mai apropiata de un punct, daca e destul de aproape.</summary>
        public static IProductPort Near(Vector3 beltEnd)
        {
            IProductPort best = null;
            // Starts at the reach limit, so only ports within 0.35 units horizontally can win; the
            // result is null when none qualify.
            float bestDistance = 0.35f;
            foreach (var p in Ports)
            {
                if (p == null) continue;
                // A destroyed Unity object compares equal to null only through its own operator,
                // so the interface reference needs this check as well.
                if (p is Object o && !o) continue;
                var d = p.InputPoint - beltEnd;
                if (Mathf.Abs(d.y) > 0.3f) continue;   // alt nivel
                // After the level check the height is dropped, so the distance is measured on the
                // floor plane only.
                d.y = 0;
                if (d.magnitude > bestDistance) continue;
                best = p;
                bestDistance = d.magnitude;
            }
            return best;
        }
    }

    /// <summary>
    /// Iesirea produsului de pe banda: pune un item ridicabil pe un loc liber.
    /// </summary>
    public static class LineOutput
    {
        public const float FreeRadius = 0.2f;
        /// <summary>
        /// Shared buffer: at most 16 overlapping colliders are seen per query, and any beyond that
        /// are ignored.
        /// </summary>
        static readonly Collider[] Hits = new Collider[16];

        public static bool SpotFree(Vector3 worldPoint)
        {
            // The sphere sits 0.12 above the point so it tests the item's body rather than the
            // table surface; triggers are not counted.
            int n = Physics.OverlapSphereNonAlloc(worldPoint + Vector3.up * 0.12f, FreeRadius, Hits, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
                if (Hits[i].GetComponentInParent<NetworkItem>()) return false;
            return true;
        }

        /// <summary>
        /// Creeaza un item de aluat in starea data si il aseaza in punctul dat.
        /// Intoarce null daca locul e ocupat.
        /// </summary>
        public static NetworkItem ServerSpawnAt(DoughState state, Vector3 worldPoint, Quaternion rotation)
        {
            if (!SpotFree(worldPoint)) return null;          // masa ocupata: banda asteapta
            // The item is spawned 0.3 above the point and then placed at its rest pose; the spot
            // is tested before spawning, so no item is created on a busy spot.
            var item = Items.ItemRegistry.ServerSpawnDough(state, worldPoint + Vector3.up * 0.3f);
            item.ServerPlace(PlaceMath.RestPosition(item, worldPoint, rotation), rotation);
            return item;
        }

        public static bool ServerPutAt(NetworkItem item, Vector3 worldPoint, Quaternion rotation)
        {
            if (item == null || !SpotFree(worldPoint)) return false;
            item.ServerPlace(PlaceMath.RestPosition(item, worldPoint, rotation), rotation);
            return true;
        }
    }
}
