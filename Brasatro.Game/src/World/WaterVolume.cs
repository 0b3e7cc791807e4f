using System.Collections.Generic;
using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>A water zone. Place these yourself — kitchen sink basin, a bucket of water,
    /// a sink in the workshop. Nothing in the building is water by itself.</summary>
    [RequireComponent(typeof(Collider))]
    public sealed class WaterVolume : MonoBehaviour
    {
        /// <summary>
        /// Static across scenes. Only enabled volumes are listed, because OnDisable removes them.
        /// </summary>
        private static readonly List<WaterVolume> All = new List<WaterVolume>();

        private Collider _col;
        private void Awake() => _col = GetComponent<Collider>();
        private void OnEnable() => All.Add(this);
        private void OnDisable() => All.Remove(this);

        public static bool IsUnderwater(Vector3 point)
        {
            // Uses the collider's axis-aligned bounds. A rotated basin therefore counts some air
            // at its corners as water.
            foreach (var w in All) if (w._col.bounds.Contains(point)) return true;
            return false;
        }
    }
}
