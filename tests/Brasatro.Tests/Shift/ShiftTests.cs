/*
 * Tests the shift cycle run by the ShiftManager singleton: deliveries at the counter, rejects, the
 * win bonus, the next shift on R, running out of time, progress kept across a restart, moving on
 * to the next building, the HUD clock and spending from the bank. Each test starts a solo game.
 * Deliver gives the baker a baked baguette and hands it over at the counter, and the board and
 * clock text are read from scene labels. Results are checked on the manager's networked fields,
 * often several at once as tuples.
 */
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.UI;
using Brasatro.Host;
using Brasatro.Tests.Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Shift
{
    /// <summary>
    /// The Engine collection keeps these tests serial with the other engine tests.
    /// </summary>
    [Collection("Engine")]
    public sealed class ShiftTests : System.IDisposable
    {
        readonly NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        /// <summary>
        /// Read anew on each use, because moving on to the next building replaces the instance, as
        /// the third test shows.
        /// </summary>
        static ShiftManager Shift => ShiftManager.Instance;
        static string Board => GameObject.Find("Comanda").GetComponent<TMP_Text>().text;

        public void Dispose() => Solo.End();

        /// <summary>Gives the baker a baguette and hands it over at the counter.</summary>
        void Deliver()
        {
            Hands.ServerGive(DoughState.Baked);
            Solo.Stand(_me, ShiftScene.CounterPosition + new Vector3(0f, 0f, -1.2f), 30f);
            Program.Execute("press e");
            Program.Execute("look 0 300");   // level again, for the next Stand
        }

        [Fact]
        public void AShiftIsWonAtTheCounterLessItsRejectsAndRStartsABiggerOneThatRunsOut()
        {
            // Level 1, shift 1 asks for 2 baguettes and starts with 180 seconds; the range allows
            // for a frame already gone.
            Assert.Equal((1, 1, 2, ShiftResult.InProgress), (Shift.Level.Value, Shift.ShiftNumber.Value, Shift.Required.Value, Shift.Result.Value));
            Assert.InRange(Shift.TimeLeft.Value, 179f, 180f);

            // A baguette that fell on the floor is a reject: the counter refuses it.
            var dropped = ItemRegistry.ServerSpawnDough(DoughState.Baked, ShiftScene.CounterPosition + new Vector3(0f, 1f, -2f));
            Program.Wait(1.5f);
            Hands.RequestPickUp(dropped);
            Solo.Stand(_me, ShiftScene.CounterPosition + new Vector3(0f, 0f, -1.2f), 30f);
            Assert.Equal(Rejects.CounterRefuses, Hands.Hint);
            Program.Execute("press e");
            // The refused reject stays in hand and nothing is counted.
            Assert.Equal(dropped, Hands.ActiveItem);
            Assert.Equal(0, Shift.Delivered.Value);

            // A good one by hand counts and pays.
            Program.Execute("press 2");
            Hands.ServerGive(DoughState.Baked);
            Program.Wait(0.05f);
            Assert.Equal(StationHints.Deliver, Hands.Hint);
            Program.Execute("press e");
            Assert.Null(Hands.ActiveItem);
            // One delivered baguette pays 100.
            Assert.Equal((1, 100), (Shift.Delivered.Value, Shift.Money.Value));

            // The last one from a tray wins the shift: 50 $ bonus less 10 $ for the reject.
            var tray = Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None).First(i => i.IsTray);
            Hands.RequestPickUp(tray);
            tray.Contents.ServerPut(DoughState.Baked, false);
            Program.Wait(0.05f);
            Assert.Equal(Loc.T("Deliver the baguettes from the tray (E)"), Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(0, tray.Contents.Count);
            Assert.Equal((ShiftResult.Won, 240, 1), (Shift.Result.Value, Shift.Money.Value, Shift.ShiftsWon.Value));
            Assert.Equal(Loc.F("SHIFT COMPLETE! Bonus +{0} $\nHost presses R", 40), Board);

            // R: the next shift asks for more, and running out of time loses it.
            Program.Execute("press r");
            // After R, shift 2 asks for 3 and the delivered count and result start over.
            Assert.Equal((2, 3, 0, ShiftResult.InProgress), (Shift.ShiftNumber.Value, Shift.Required.Value, Shift.Delivered.Value, Shift.Result.Value));
            // 206 s is longer than the second shift's clock, so it is lost, with money and wins
            // unchanged.
            Program.Wait(206f);
            Assert.Equal((ShiftResult.Lost, 240, 1), (Shift.Result.Value, Shift.Money.Value, Shift.ShiftsWon.Value));
            Assert.Equal(Loc.T("SHIFT FAILED\nHost presses R"), Board);
        }

        [Fact]
        public void MoneyWonShiftsAndUpgradesComeBackAfterARestart()
        {
            // Two deliveries win shift 1 for 100 + 100 + 50 = 250; buying the hose leaves 130, so
            // it costs 120.
            Deliver();
            Deliver();
            Assert.Equal(BuyResult.Ok, Shift.ServerTryBuy(UpgradeId.WaterHose));
            Assert.Equal((130, 1), (Shift.Money.Value, Shift.ShiftsWon.Value));

            // The game is closed and started again on the same computer.
            Engine.Reset();
            Program.Start();
            Program.Execute("click soloButton");
            Program.Wait(0.2f);
            Assert.Equal((130, 1, Upgrades.Bit(UpgradeId.WaterHose)), (Shift.Money.Value, Shift.ShiftsWon.Value, Shift.OwnedUpgrades.Value));
            // The shift itself starts over; only money, wins and upgrades carry across.
            Assert.Equal((1, 0), (Shift.ShiftNumber.Value, Shift.Delivered.Value));
        }

        [Fact]
        public void WithTheTargetMetMovingOnLoadsTheNextBuildingWithTheProgress()
        {
            // LevelTarget.For(1) gives the money and wins needed to leave level 1; one win short,
            // moving on is refused and no transition shows.
            var target = LevelTarget.For(1);
            Shift.ServerUseProgress(new BakeryProgress { money = target.Money, shiftsWon = target.Shifts - 1 });
            Assert.False(Shift.ServerTryMoveOn());
            Assert.False(LevelTransition.IsShowing);

            Shift.ServerUseProgress(new BakeryProgress { money = target.Money, shiftsWon = target.Shifts });
            // Kept to show that the load brings a new manager.
            var before = Shift;
            Assert.True(Shift.ServerTryMoveOn());
            Assert.True(LevelTransition.IsShowing);
            Assert.Equal(ProgressText.MovingTitle(2), LevelTransition.Title);
            Program.Wait(0.5f);
            Assert.NotEqual(before, Shift);
            Assert.NotNull(NetworkManager.Singleton.LocalClient.PlayerObject);
            // Level 2 keeps the money, resets wins to 0 and asks for 4 baguettes per shift.
            Assert.Equal((2, target.Money, 0, 4), (Shift.Level.Value, Shift.Money.Value, Shift.ShiftsWon.Value, Shift.Required.Value));
            Program.Wait(2f);
            Assert.False(LevelTransition.IsShowing);
        }

        [Fact]
        public void TheHudClockCountsDownRoundingUpAndTurnsUrgentOnlyInTheLastSecondsOfARunningShift()
        {
            // The clock rounds up: 179.98 s left still reads 03:00, and a second later 178.98 s
            // reads 02:59.
            var label = Object.FindFirstObjectByType<ShiftClockLabel>().Label;
            Assert.Equal("SHIFT 1   03:00", label.text);
            Program.Wait(1f);
            Assert.Equal("SHIFT 1   02:59", label.text);
            var normal = label.color;

            // Waits until 29.5 s are left, which rounds up to 00:30 in the normal colour; 0.6 s
            // later, 28.9 s rounds up to 00:29 and the colour changes.
            Program.Wait(Shift.TimeLeft.Value - 29.5f);
            Assert.Equal("SHIFT 1   00:30", label.text);
            Program.Wait(0.6f);
            Assert.Equal("SHIFT 1   00:29", label.text);
            Assert.NotEqual(normal, label.color);

            // Once time is out the shift is lost, the clock stays at 00:00 and the colour is
            // normal again, because urgency applies only to a running shift.
            Program.Wait(30f);
            Assert.Equal(ShiftResult.Lost, Shift.Result.Value);
            Assert.Equal("SHIFT 1   00:00", label.text);
            Assert.Equal(normal, label.color);
        }

        [Fact]
        public void AfterTheShiftTheCounterTakesNothingMoreAndTheBankPaysOnlyWhatItHolds()
        {
            // Two deliveries win: 100 + 100 + 50 bonus = 250.
            Deliver();
            Deliver();
            Assert.Equal((ShiftResult.Won, 250), (Shift.Result.Value, Shift.Money.Value));
            // A third delivery after the win is refused: the baguette stays in hand and the count
            // stays at 2.
            Deliver();
            Assert.NotNull(Hands.ActiveItem);
            Assert.Equal(2, Shift.Delivered.Value);

            // Neither a spend nor a buy the bank can't cover takes anything.
            Assert.False(Shift.ServerTrySpend(251));
            Assert.Equal(BuyResult.NotEnoughMoney, Shift.ServerTryBuy(UpgradeId.SecondOven));
            Assert.Equal((250, 0), (Shift.Money.Value, Shift.OwnedUpgrades.Value));
            // Spending exactly the whole balance is allowed and leaves 0.
            Assert.True(Shift.ServerTrySpend(250));
            Assert.Equal(0, Shift.Money.Value);
        }
    }
}
