/*
 * Opens the upgrade screen on the client that uses the terminal, and mirrors ShiftManager progress
 * onto a world-space text. A tap on the server sends OpenRpc to that user only. The screen's buy
 * and move-on requests return as server RPCs, which check the id and the sender's distance before
 * passing to ShiftManager. On spawn and after each successful buy, ServerApplyOwned spawns the
 * oven or rack for any owned upgrade not yet spawned.
 */
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.UI;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The shop's equipment terminal. Activating it opens the upgrade/progress
    /// screen (UpgradeScreen) for the activating player; buys and moving on to
    /// the next shift go through the server.
    /// Bought upgrades that are physical stations (second oven, motorized rack)
    /// spawn a NetworkObject at their configured spot — server-side, driven by
    /// the ownership mask.
    /// </summary>
    public sealed class UpgradeTerminal : Station
    {
        /// <summary>
        /// The level, money and shifts-won last drawn, together with _shownLanguage, let Update
        /// skip rewriting the text when none of them changed.
        /// </summary>
        private System.ValueTuple<int, int, int> _shown = new System.ValueTuple<int, int, int>(-1, -1, -1);
        private Language _shownLanguage;

        public static string HintText => Loc.T("Equipment terminal (E)");

        [SerializeField] private TMP_Text screen;
        [Tooltip("Prefabul de cuptor folosit in brutarie (oricare model are acum)")]
        [SerializeField] private NetworkObject ovenPrefab;
        [SerializeField] private Vector3 ovenPosition;
        [SerializeField] private Vector3 ovenEuler;
        [SerializeField] private NetworkObject rackPrefab;
        [SerializeField] private Vector3 rackPosition;
        [SerializeField] private Vector3 rackEuler;

        public static UpgradeTerminal Instance { get; private set; }

        // Reach slack for network delay.
        private const float ReachSlack = 2.0f;

        public override void OnNetworkSpawn()
        {
            Instance = this;
            // Upgrades already owned when the terminal spawns get their stations straight away.
            if (IsServer) ServerApplyOwned();
        }

        public override void OnNetworkDespawn()
        {
            if (Instance == this) Instance = null;
        }

        public override string Hint(PlayerHands hands, DoughState? held) => HintText;

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held) return;
            // Hold repeats are dropped so the screen opens once per press. The Temp single target
            // reaches only the using player's client.
            OpenRpc(RpcTarget.Single(hands.OwnerClientId, RpcTargetUse.Temp));
        }

        [Rpc(SendTo.SpecifiedInParams)]
        private void OpenRpc(RpcParams rpcParams)
        {
            UpgradeScreen.Open(this);
        }

        /// <summary>Client request to buy; the server validates and applies.</summary>
        public void RequestBuy(UpgradeId id) => BuyRpc((int)id);

        /// <summary>Client request to move on to the next shift; the server checks reach.</summary>
        public void RequestMoveOn() => MoveOnRpc();

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        private void BuyRpc(int id, RpcParams rpcParams = default)
        {
            // The raw int comes from any client, so values not named in UpgradeId are rejected
            // before the cast.
            if (!System.Enum.IsDefined(typeof(UpgradeId), id)) return;
            if (!InReach(rpcParams.Receive.SenderClientId)) return;
            ServerBuy((UpgradeId)id);
        }

        [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
        private void MoveOnRpc(RpcParams rpcParams = default)
        {
            if (ShiftManager.Instance != null && InReach(rpcParams.Receive.SenderClientId))
                ShiftManager.Instance.ServerTryMoveOn();
        }

        /// <summary>
        /// Looks up the sender's player and measures from its position to the nearest point on the
        /// terminal's first child collider, or to the pivot if there is none. The allowed distance
        /// is 2.5 + 2.0 = 4.5 units. An unknown client is out of reach.
        /// </summary>
        private bool InReach(ulong clientId)
        {
            var player = PlayerHands.ForClient(clientId);
            if (player == null) return false;
            var col = GetComponentInChildren<Collider>();
            Vector3 mine = player.transform.position;
            Vector3 theirs = col != null ? col.ClosestPoint(mine) : transform.position;
            return Vector3.Distance(mine, theirs) <= 2.5f + ReachSlack;
        }

        /// <summary>Server only: buys through ShiftManager and applies the new mask.</summary>
        public BuyResult ServerBuy(UpgradeId id)
        {
            var manager = ShiftManager.Instance;
            // Without a ShiftManager, the buy reports WrongLevel.
            if (manager == null) return BuyResult.WrongLevel;
            var result = manager.ServerTryBuy(id);
            if (result == BuyResult.Ok) ServerApplyOwned();
            return result;
        }

        /// <summary>Server only: spawns the physical rewards the ownership mask implies
        /// (idempotent — re-running changes nothing).</summary>
        public void ServerApplyOwned()
        {
            var manager = ShiftManager.Instance;
            if (!IsServer || manager == null) return;
            int owned = manager.OwnedUpgrades.Value;
            // The null checks keep reapplying from spawning duplicates. A missing prefab leaves
            // the field null, so a later apply tries again.
            if (Upgrades.Has(owned, UpgradeId.SecondOven) && _secondOven == null)
                _secondOven = SpawnAt(ovenPrefab, ovenPosition, ovenEuler);
            if (Upgrades.Has(owned, UpgradeId.RotaryOven) && _rack == null)
                _rack = SpawnAt(rackPrefab, rackPosition, rackEuler);
        }

        private NetworkObject _secondOven;
        private NetworkObject _rack;

        private static NetworkObject SpawnAt(NetworkObject prefab, Vector3 position, Vector3 euler)
        {
            if (prefab == null) return null;
            var spawned = Object.Instantiate(prefab, position, Quaternion.Euler(euler));
            // Spawning replicates the object to clients, and it goes away with the scene.
            spawned.Spawn(destroyWithScene: true);
            return spawned;
        }

        private void Update()
        {
            var manager = ShiftManager.Instance;
            if (manager == null || screen == null) return;
            var shown = (manager.Level.Value, manager.Money.Value, manager.ShiftsWon.Value);
            // The text is rebuilt only when a value or the language changes.
            if (shown.Item1 == _shown.Item1 && shown.Item2 == _shown.Item2 && shown.Item3 == _shown.Item3 &&
                _shownLanguage == Loc.Current) return;
            _shownLanguage = Loc.Current;
            _shown = shown;
            screen.text = ProgressText.Screen(shown.Item1, shown.Item2, shown.Item3);
        }
    }
}
