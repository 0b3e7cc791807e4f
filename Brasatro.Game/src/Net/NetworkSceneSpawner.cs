using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Obiectele de retea ale scenei sunt instantiate si spawnate de host la pornirea
    /// scenei; clientii le primesc prin netcode.
    /// </summary>
    public sealed class NetworkSceneSpawner : MonoBehaviour
    {
        [SerializeField] List<Entry> entries = new List<Entry>();

        public List<Entry> Entries => entries;

        [System.Serializable]
        public struct Entry
        {
            public NetworkObject prefab;
            public Vector3 position;
            public Vector3 eulerAngles;
        }

        void Start()
        {
            var nm = NetworkManager.Singleton;
            // Only the server spawns these objects; clients receive them through netcode.
            if (nm == null || !nm.IsServer) return;

            foreach (var entry in entries)
            {
                var instance = Instantiate(entry.prefab, entry.position,
                    Quaternion.Euler(entry.eulerAngles));
                // Tied to the scene, so the objects go away on the next scene change.
                instance.Spawn(destroyWithScene: true);
            }
        }
    }
}
