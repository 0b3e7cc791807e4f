using Brasatro.Core;
using Brasatro.Game.Customers;
using Brasatro.Game.Line;
using Brasatro.Game.Net;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Brasatro.Game.Shift
{
    /// <summary>
    /// The shift, one per game scene. The server runs the order (Core's OrderBoard, from
    /// LevelOrders) and the bakery's progress (BakeryProgress, kept through ProgressStore);
    /// every peer reads the synced values and shows the board.
    /// </summary>
    public sealed class ShiftManager : NetworkBehaviour
    {
        public static ShiftManager Instance { get; private set; }

        [Tooltip("Comanda, ceasul si mesajul de final de tura")]
        [SerializeField] private TMP_Text board;

        public readonly NetworkVariable<int> Level = new(1);
        /// <summary>The bank.</summary>
        public readonly NetworkVariable<int> Money = new();
        public readonly NetworkVariable<int> ShiftsWon = new();
        /// <summary>The bought upgrades as an <see cref="Upgrades.Bit"/> mask; the stations read it.</summary>
        public readonly NetworkVariable<int> OwnedUpgrades = new();
        public readonly NetworkVariable<int> ShiftNumber = new(1);
        public readonly NetworkVariable<int> Delivered = new();
        public readonly NetworkVariable<int> Required = new();
        public readonly NetworkVariable<float> TimeLeft = new();
        public readonly NetworkVariable<ShiftResult> Result = new();

        private readonly NetworkVariable<int> _rejects = new();
        private readonly NetworkVariable<int> _bonus = new();

        // Server only.
        private BakeryProgress _progress;
        private OrderBoard _board;
        private InputAction _nextShift;
        private float _saleTimer;

        public override void OnNetworkSpawn()
        {
            Instance = this;
            if (!IsServer) return;
            _progress = ProgressStore.Load();
            // The host starts the next shift with R once this one is over.
            _nextShift = new InputAction("NextShift", InputActionType.Button, "<Keyboard>/r");
            _nextShift.Enable();
            PackedBox.Delivered += OnBoxDelivered;
            StartShift(1);
        }

        public override void OnNetworkDespawn()
        {
            if (Instance == this) Instance = null;
            PackedBox.Delivered -= OnBoxDelivered;
            _nextShift?.Dispose();
        }

        /// <summary>What one delivered item pays.</summary>
        public int MoneyPerItem => _board != null ? _board.MoneyPerItem : 0;

        /// <summary>Server only: whether the order still takes this product.</summary>
        public bool Wants(DoughState s) => _board != null && _board.Wants(s);

        /// <summary>Server only: whether the order still takes a packed box.</summary>
        public bool WantsBox => _board != null && _board.WantsBox;

        /// <summary>Server only: counts a product toward the order and pays for it. False when the
        /// order doesn't take it (the wrong kind, its share full, or the shift over).</summary>
        public bool ServerDeliver(DoughState s)
        {
            if (!IsServer || _board == null) return false;
            int before = _board.Money;
            if (!_board.Deliver(s)) return false;
            Counted(before);
            return true;
        }

        private void OnBoxDelivered(int loaves)
        {
            int before = _board.Money;
            if (_board.DeliverBox()) Counted(before);
        }

        /// <summary>Pays what the board just earned; the last item ends the shift.</summary>
        private void Counted(int moneyBefore)
        {
            _progress.Earn(_board.Money - moneyBefore);
            if (_board.Result != ShiftResult.InProgress) EndShift();
            else ProgressStore.Save(_progress);
            Sync();
        }

        /// <summary>Server only: a reject was made; each one takes from a won shift's bonus.</summary>
        public void ServerAddReject()
        {
            if (IsServer) _rejects.Value++;
        }

        /// <summary>Server only: pays from the bank if the money is there.</summary>
        public bool ServerTrySpend(int amount)
        {
            if (!IsServer || !_progress.TrySpend(amount)) return false;
            Commit();
            return true;
        }

        /// <summary>Server only: buys an upgrade; on Ok the owned mask has it.</summary>
        public BuyResult ServerTryBuy(UpgradeId id)
        {
            if (!IsServer) return BuyResult.WrongLevel;
            var result = _progress.TryBuy(id);
            if (result == BuyResult.Ok) Commit();
            return result;
        }

        /// <summary>Server only: takes this progress as the bakery's (level, bank, shifts, upgrades).
        /// The stations follow <see cref="OwnedUpgrades"/>; the terminal spawns the owned rewards.</summary>
        public void ServerUseProgress(BakeryProgress progress)
        {
            if (!IsServer) return;
            _progress = progress;
            Commit();
            if (UpgradeTerminal.Instance != null) UpgradeTerminal.Instance.ServerApplyOwned();
        }

        /// <summary>Server only: with the level's target met, moves to the next building's scene.
        /// False when the money or the won shifts aren't there yet.</summary>
        public bool ServerTryMoveOn()
        {
            if (!IsServer || !_progress.TryMoveOn()) return false;
            Commit();
            MovingRpc(_progress.Level);
            GameSession.ServerLoadLevel(_progress.Level);
            return true;
        }

        [Rpc(SendTo.Everyone)]
        private void MovingRpc(int level) => LevelTransition.Show(level);

        private void StartShift(int number)
        {
            ShiftNumber.Value = number;
            _board = LevelOrders.For(_progress.Level, number);
            _rejects.Value = 0;
            _bonus.Value = 0;
            Sync();
        }

        /// <summary>A won shift pays the bonus less the rejects and counts toward the move.</summary>
        private void EndShift()
        {
            bool won = _board.Result == ShiftResult.Won;
            _bonus.Value = Rejects.ShiftBonus(won, _rejects.Value);
            _progress.Earn(_bonus.Value);
            _progress.RecordShift(won);
            ProgressStore.Save(_progress);
        }

        private void Commit()
        {
            ProgressStore.Save(_progress);
            Sync();
        }

        private void Sync()
        {
            Level.Value = _progress.Level;
            Money.Value = _progress.Money;
            ShiftsWon.Value = _progress.ShiftsWon;
            OwnedUpgrades.Value = _progress.UpgradeMask;
            Delivered.Value = _board.Delivered;
            Required.Value = _board.Required;
            TimeLeft.Value = _board.TimeLeft;
            Result.Value = _board.Result;
        }

        private void Update()
        {
            if (!IsSpawned) return;
            if (IsServer)
            {
                if (_board.Result == ShiftResult.InProgress)
                {
                    _board.Tick(Time.deltaTime);
                    if (_board.Result != ShiftResult.InProgress) EndShift();
                    Sync();
                }
                else if (_nextShift.WasPressedThisFrame()) StartShift(ShiftNumber.Value + 1);
                ServerSales(Time.deltaTime);
            }
            ShowBoard();
        }

        /// <summary>While the shift runs and a shelf holds bread, a customer comes in every sale
        /// period; with no customer spawner in the scene the sale rings up by itself.</summary>
        private void ServerSales(float dt)
        {
            _saleTimer = ShopShelfRules.Tick(_saleTimer, dt, _board.Result == ShiftResult.InProgress,
                ShopShelf.AnyDisplayed(), out bool sale);
            if (!sale) return;
            var spawner = CustomerSpawner.Instance;
            if (spawner != null) spawner.ServerSend();
            else ShopShelf.ServerWalkInSale(this);
        }

        /// <summary>The order while the shift runs, the result once it's over.</summary>
        private void ShowBoard()
        {
            if (board == null) return;
            int s = Mathf.CeilToInt(Mathf.Max(0f, TimeLeft.Value));
            board.text = Result.Value == ShiftResult.Won ? Loc.F("SHIFT COMPLETE! Bonus +{0} $\nHost presses R", _bonus.Value)
                : Result.Value == ShiftResult.Lost ? Loc.T("SHIFT FAILED\nHost presses R")
                : Loc.F("SHIFT {0} · BREAD PANIC\nOrder: {1}x Baguette  {2}/{1}\nTime: {3:00}:{4:00}\n$ {5}   Rejects: {6}",
                        ShiftNumber.Value, Required.Value, Delivered.Value, s / 60, s % 60, Money.Value, _rejects.Value);
        }
    }
}
