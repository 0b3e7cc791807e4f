using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Scenele de test pornesc direct ca host. Daca reteaua e deja pornita, nu face nimic.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public sealed class TestSceneHost : MonoBehaviour
    {
        [SerializeField] NetworkManager networkManagerPrefab;

        /// <summary>
        /// Runs at order -1000, before other Awake methods, so the network is ready for the scene's
        /// own scripts.
        /// </summary>
        void Awake()
        {
            if (NetworkManager.Singleton == null && networkManagerPrefab != null)
                Instantiate(networkManagerPrefab);
            var nm = NetworkManager.Singleton;
            // IsListening is true when a host was already started from the menu, so the test host
            // is not started twice.
            if (nm != null && !nm.IsListening) nm.StartHost();
        }
    }
}
