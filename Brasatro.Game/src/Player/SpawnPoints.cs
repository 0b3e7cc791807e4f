using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// Spawn-pad transforms the match places players on: the children of this
    /// object.
    /// </summary>
    public sealed class SpawnPoints : MonoBehaviour
    {
        private static SpawnPoints _instance;

        private void Awake() { _instance = this; }

        /// <summary>A pad for this seat index, wrapping if there are more players
        /// than pads. Null when no spawn points are configured.</summary>
        public static Transform Get(int index)
        {
            // Looked up on demand in case Get runs before this object's Awake or after the cached
            // instance was destroyed.
            if (_instance == null) _instance = FindFirstObjectByType<SpawnPoints>();
            if (_instance == null || _instance.transform.childCount == 0) return null;

            // Seat numbers wrap over the pads, and a negative seat is folded positive first. With
            // 5 pads, seat 7 gets pad 2 and seat -3 gets pad 3.
            return _instance.transform.GetChild(Mathf.Abs(index) % _instance.transform.childCount);
        }
    }
}
