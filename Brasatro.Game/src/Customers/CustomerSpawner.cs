using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Stations;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Customers
{
    /// <summary>
    /// Sends customers along a path to the stocked shelves.
    /// </summary>
    public sealed class CustomerSpawner : MonoBehaviour
    {
        [SerializeField] private NetworkObject customerPrefab;
        [SerializeField] private Transform[] path;
        [SerializeField] private Transform exit;
        [SerializeField] private float standDistance = 0.8f;

        private int _sent;

        /// <summary>The one enabled in this scene.</summary>
        public static CustomerSpawner Instance { get; private set; }

        private void OnEnable() => Instance = this;
        private void OnDisable()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>A customer for a shelf with bread on it: the one with
        /// the fewest customers headed to it already. False when the house
        /// is full or the shelves are all empty.</summary>
        public bool ServerSend()
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer || customerPrefab == null || path == null || path.Length == 0)
                return false;
            // The count is all customers alive, including those on their way out.
            if (!CustomerRules.CanSend(Customer.All.Count)) return false;
            ShopShelf.Stocked(_stocked);
            // The list is reused each call; Stocked fills it.
            if (_stocked.Count == 0) return false;

            ShopShelf shelf = null;
            int best = int.MaxValue;
            foreach (ShopShelf s in _stocked)
            {
                int headed = 0;
                foreach (Customer c in Customer.All) if (c.Shelf == s) headed++;
                // Strictly less: on a tie the first stocked shelf in the list wins.
                if (headed < best)
                {
                    best = headed;
                    shelf = s;
                }
            }

            // In front of the shelf, offset along it by how many are
            // already headed there: a queue, not one point for three.
            Vector3 standAt = shelf.transform.position
                - shelf.transform.forward * standDistance
                + shelf.transform.right * (best * 0.45f);

            // The path in; back along it, then out the exit.
            var pathIn = new List<Vector3>();
            foreach (Transform t in path) pathIn.Add(t.position);
            // The way out starts at the last path point, near the shelf, and ends back at the
            // entrance and then the exit.
            var pathOut = new List<Vector3>(pathIn);
            pathOut.Reverse();
            if (exit != null) pathOut.Add(exit.position);

            NetworkObject spawned = Object.Instantiate(customerPrefab, path[0].position, path[0].rotation);
            // Spawned before ServerInit so the look is sent as a change that every client sees.
            spawned.Spawn(true);
            // The counter runs on across calls, so looks follow one another in the order sent.
            spawned.GetComponent<Customer>().ServerInit(pathIn, pathOut, shelf, standAt, (byte)CustomerRules.LookFor(_sent++));
            return true;
        }

        private readonly List<ShopShelf> _stocked = new List<ShopShelf>();

        private void OnDrawGizmos()
        {
            if (path == null) return;
            Gizmos.color = Color.cyan;
            for (int i = 0; i + 1 < path.Length; i++)
                if (path[i] != null && path[i + 1] != null)
                    Gizmos.DrawLine(path[i].position, path[i + 1].position);
            if (exit != null && path.Length > 0 && path[0] != null)
            {
                Gizmos.color = Color.yellow;
                // The path is walked back the way it came, so the exit leg starts at the first
                // path point.
                Gizmos.DrawLine(path[0].position, exit.position);
            }
        }
    }
}
