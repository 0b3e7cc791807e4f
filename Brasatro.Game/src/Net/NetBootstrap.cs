using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Creeaza NetworkManager-ul din prefab, daca nu exista deja unul.
    /// </summary>
    public sealed class NetBootstrap : MonoBehaviour
    {
        [SerializeField] NetworkManager networkManagerPrefab;

        void Awake()
        {
            // Avoids a second NetworkManager when the menu scene is loaded again after a game.
            if (NetworkManager.Singleton == null)
                Instantiate(networkManagerPrefab);
        }
    }
}
