using Unity.Netcode;

using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Ajutor de test: pe server, la cateva secunde, pune faina in mixerele aproape goale.
    /// </summary>
    public sealed class LineTestFeeder : MonoBehaviour
    {
        [SerializeField] float every = 8f;
        float _t;

        void Update()
        {
            var nm = NetworkManager.Singleton;
            // Runs only on the server, because ServerAddFlour writes network variables.
            if (nm == null || !nm.IsServer) return;
            _t += Time.deltaTime;
            if (_t < every) return;
            _t = 0f;
            foreach (var m in LineMachine.All)
                if (m is LineMixer mixer && mixer.Flour.Value < 2) mixer.ServerAddFlour(1);
        }
    }
}
