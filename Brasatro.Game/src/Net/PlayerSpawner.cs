/*
 * Runs on the server only and gives each connected client one player object per scene. The host's
 * object spawns in Start, and each client's object spawns when netcode reports that client has
 * finished loading or syncing the scene. SpawnFor skips clients that already have a player object,
 * so repeated events never spawn twice. With destroyWithScene, a scene change removes them, and
 * the next load spawns them again.
 */
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Creeaza personajul fiecarui jucator. Dupa fiecare schimbare de scena, serverul
    /// il spawneaza din nou in scena noua. Ruleaza doar pe server; clientii il primesc prin netcode.
    /// </summary>
    public sealed class PlayerSpawner : MonoBehaviour
    {
        [SerializeField] NetworkObject playerPrefab;

        void OnEnable()
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer) return;
            // Clients never subscribe, so they only receive players through netcode.
            nm.SceneManager.OnSceneEvent += OnSceneEvent;
        }

        void Start()
        {
            var nm = NetworkManager.Singleton;
            // The host's own client gets no load event for the first scene, so it spawns here.
            if (nm != null && nm.IsServer) SpawnFor(nm.LocalClientId);
        }

        void OnDisable()
        {
            var nm = NetworkManager.Singleton;
            if (nm != null && nm.SceneManager != null)
                nm.SceneManager.OnSceneEvent -= OnSceneEvent;
        }

        void OnSceneEvent(SceneEvent e)
        {
            // LoadComplete covers a scene change, SynchronizeComplete a client joining mid-scene.
            if (e.SceneEventType == SceneEventType.LoadComplete
                || e.SceneEventType == SceneEventType.SynchronizeComplete)
                SpawnFor(e.ClientId);
        }

        void SpawnFor(ulong clientId)
        {
            var nm = NetworkManager.Singleton;
            // Unknown client ids and clients that already have a player object are skipped.
            if (!nm.IsServer || !nm.ConnectedClients.TryGetValue(clientId, out var client)
                || client.PlayerObject != null)
                return;

            var instance = Instantiate(playerPrefab);
            instance.SpawnAsPlayerObject(clientId, destroyWithScene: true);
        }
    }
}
