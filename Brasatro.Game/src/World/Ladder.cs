/*
 * Keeps a static list of enabled ladders so IsOn can test a world point against each one's
 * collider bounds; a point anywhere inside any ladder's axis-aligned box counts as on a ladder,
 * not just points on the collider's exact shape.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brasatro.Game.World
{
    [RequireComponent(typeof(Collider))]
    public sealed class Ladder : MonoBehaviour
    {
        private static readonly List<Ladder> All = new List<Ladder>();

        private Collider _col;
        private void Awake() => _col = GetComponent<Collider>();
        private void OnEnable() => All.Add(this);
        private void OnDisable() => All.Remove(this);

        public static bool IsOn(Vector3 point)
        {
            foreach (var ladder in All) if (ladder._col.bounds.Contains(point)) return true;
            return false;
        }
    }
}
