using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Items
{
    /// <summary>The item prefabs the server spawns pieces from, kept in the bakery scene.</summary>
    public sealed class ItemRegistry : MonoBehaviour
    {
        [SerializeField] private NetworkItem doughPrefab;

        private static ItemRegistry _instance;

        private void Awake() { _instance = this; }

        /// <summary>Server: a new dough item in this state, spawned loose at the point.</summary>
        public static NetworkItem ServerSpawnDough(DoughState state, Vector3 position)
        {
            if (_instance == null) _instance = FindFirstObjectByType<ItemRegistry>();
            var item = Instantiate(_instance.doughPrefab, position, Quaternion.identity);
            item.Dough.Value = state;
            item.NetworkObject.Spawn();
            return item;
        }
    }
}
