/*
 * Exercises the upgrade terminal and the office monitor in a solo game on the in-process Bakery
 * scene. Each test instance starts a solo session and keeps the local player object in _me.
 * Dispose ends that session and sets the language back to English. Bank overwrites the server's
 * progress with a chosen level, money, shift count and owned set. UseTerminal walks the player to
 * the terminal and opens the screen with the e key, and Text and Status read labels from the open
 * screen by object name. The tests click buttons by name, or call the terminal's requests
 * directly, and check money, owned bits and spawned objects.
 */
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Brasatro.Host;
using Brasatro.Tests.Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Office
{
    /// <summary>The equipment terminal, its Doors screen and the office monitor, through the host's Bakery scene.</summary>
    [Collection("Engine")]
    public sealed class EquipmentTests : System.IDisposable
    {
        /// <summary>
        /// A field initializer, so the new instance xUnit builds for each test starts its own solo
        /// session.
        /// </summary>
        NetworkObject _me = Solo.Start();
        static ShiftManager Shift => ShiftManager.Instance;

        public void Dispose() { Loc.Set(Language.English); Solo.End(); }

        /// <summary>
        /// The owned ids are combined into one mask by adding each id's bit.
        /// </summary>
        static void Bank(int level, int money, int shifts, params UpgradeId[] owned) =>
            Shift.ServerUseProgress(BakeryProgress.FromState(level, money, shifts, owned.Sum(Upgrades.Bit)));

        void UseTerminal()
        {
            // The player stands 1.2 units in front of the terminal along negative z, close enough
            // for the terminal's hint to show.
            Solo.Stand(_me, OfficeScene.TerminalPosition + new Vector3(0f, 0f, -1.2f), 20f);
            Assert.Equal(UpgradeTerminal.HintText, _me.GetComponent<PlayerHands>().Hint);
            Program.Execute("press e");
            Assert.True(UpgradeScreen.IsOpen);
        }

        /// <summary>
        /// Counts spawned network objects within 0.01 units of a spot, to show a reward appeared
        /// there and only once.
        /// </summary>
        static int SpawnedAt(Vector3 at) =>
            Object.FindObjectsByType<NetworkObject>(FindObjectsSortMode.None).Count(n => n.IsSpawned && Vector3.Distance(n.transform.position, at) < 0.01f);

        /// <summary>A text of the equipment screen (the office monitor shows the same program).</summary>
        static string Text(string name) =>
            Object.FindFirstObjectByType<UpgradeScreen>().GetComponentsInChildren<TMP_Text>().First(t => t.name == name).text;
        /// <summary>
        /// Status is the screen's label named Stare.
        /// </summary>
        static string Status => Text("Stare");

        [Fact]
        public void BuyingTakesThePriceAndSpawnsTheRewardShortOfMoneyAnErrorSaysSoAndEscapeCloses()
        {
            Bank(1, 500, 0);
            UseTerminal();
            Assert.Equal(OsStyle.Doors98, UpgradeScreen.BuiltStyle);
            Assert.Equal("Buy 400 $", UpgradeScreen.BuyLabelOf(UpgradeId.SecondOven));

            Program.Execute("click CumparaSecondOven");
            Assert.Equal("Installing equipment...", Status);
            // 500 minus the 400 price leaves 100, taken at the click while the install is still
            // running.
            Assert.Equal(100, Shift.Money.Value);
            Assert.True(Upgrades.Has(Shift.OwnedUpgrades.Value, UpgradeId.SecondOven));
            Assert.Equal(1, SpawnedAt(OfficeScene.OvenPosition));
            Assert.Equal(2, Object.FindObjectsByType<Oven>(FindObjectsSortMode.None).Length);
            // After a second of game time the install ends: the label becomes Owned and the status
            // Ready.
            Program.Wait(1f);
            Assert.Equal("Owned", UpgradeScreen.BuyLabelOf(UpgradeId.SecondOven));
            Assert.Equal("Ready", Status);

            // Short of money: the error window, nothing spent; the first Escape only takes the error away.
            Program.Execute("click CumparaFastMixer");
            Assert.True(UpgradeScreen.ErrorShowing);
            Assert.Equal(DoorsOs.NoMoney, Status);
            Assert.Equal(100, Shift.Money.Value);
            Program.Execute("press escape");
            Assert.False(UpgradeScreen.ErrorShowing);
            // The screen stays open, so one Escape closes only the error window.
            Assert.True(UpgradeScreen.IsOpen);

            // A later building's upgrade can't be bought.
            Assert.Equal("Not yet", UpgradeScreen.BuyLabelOf(UpgradeId.SecondProofer));
            // Even with 5000 and the second oven owned, level 1 cannot buy the second proofer, and
            // the money stays at 5000.
            Bank(1, 5000, 0, UpgradeId.SecondOven);
            Program.Execute("click CumparaSecondProofer");
            Assert.False(Upgrades.Has(Shift.OwnedUpgrades.Value, UpgradeId.SecondProofer));
            Assert.Equal(5000, Shift.Money.Value);

            // Escape closes the screen, and that press doesn't pause the game.
            Program.Execute("press escape");
            Assert.False(UpgradeScreen.IsOpen);
            // The Escape that closes the screen does not also open the pause menu.
            Assert.False(PauseMenu.IsOpen);
        }

        [Fact]
        public void WithTheGoalMetMovingOnGoesToTheNextBuildingInTheNextStyle()
        {
            // Level 1 with 1300, four shifts and the second oven owned is a state the screen
            // treats as the goal reached.
            Bank(1, 1300, 4, UpgradeId.SecondOven);
            UseTerminal();
            Assert.Equal("Goal reached. Time to move!", Text("Tinta atinsa"));
            Program.Execute("click NeMutam");
            // Half a second of game time for the move to level 2, with the money carried over
            // unchanged.
            Program.Wait(0.5f);
            Assert.Equal(2, Shift.Level.Value);
            Assert.Equal(1300, Shift.Money.Value);
            // The new building's terminal puts out the oven already bought.
            Assert.Equal(1, SpawnedAt(OfficeScene.OvenPosition));

            // The local player object is read again from the network manager before the terminal
            // is used in the new building.
            _me = NetworkManager.Singleton.LocalClient.PlayerObject;
            UseTerminal();
            Assert.Equal(OsStyle.DoorsXP, UpgradeScreen.BuiltStyle);
            // Level 2 builds the DoorsXP style, where the second proofer costs 300.
            Assert.Equal("Buy 300 $", UpgradeScreen.BuyLabelOf(UpgradeId.SecondProofer));
        }

        [Fact]
        public void OnlyOneBuyPerBusySpellRewardsSpawnOnceAndFarOrUnreadyRequestsAreRefused()
        {
            Bank(3, 2000, 0);
            UseTerminal();
            // A second click while the first is installing is dropped.
            Program.Execute("click CumparaRotaryOven");
            Program.Execute("click CumparaFastPump");
            // 2000 minus 500 shows the rotary oven cost 1500 and the fast pump click spent
            // nothing.
            Assert.Equal(500, Shift.Money.Value);
            Assert.False(Upgrades.Has(Shift.OwnedUpgrades.Value, UpgradeId.FastPump));
            // Applying the owned upgrades again still leaves a single rotary oven.
            UpgradeTerminal.Instance.ServerApplyOwned();
            Assert.Equal(1, SpawnedAt(OfficeScene.RotaryOvenPosition));

            // Short of the goal there is no move-on button, and the server refuses the request too.
            Program.Execute("click NeMutam");
            // A direct request, made where no button was offered, is refused too: the level stays
            // 3.
            UpgradeTerminal.Instance.RequestMoveOn();
            Assert.Equal(3, Shift.Level.Value);

            // From across the room, or for an id that isn't one, nothing is bought.
            Program.Execute("press escape");
            // At the origin, away from the terminal, a direct buy request changes nothing.
            Solo.Stand(_me, Vector3.zero, 0f);
            UpgradeTerminal.Instance.RequestBuy(UpgradeId.FastPump);
            Assert.False(Upgrades.Has(Shift.OwnedUpgrades.Value, UpgradeId.FastPump));
            Solo.Stand(_me, OfficeScene.TerminalPosition + new Vector3(0f, 0f, -1.2f), 20f);
            // 29 cast to UpgradeId is not one of the upgrade ids.
            UpgradeTerminal.Instance.RequestBuy((UpgradeId)29);
            UpgradeTerminal.Instance.RequestBuy(UpgradeId.FastPump);
            // From 500 down to 150: 350 spent in all across the last two requests.
            Assert.Equal(150, Shift.Money.Value);
        }

        [Fact]
        public void TheOfficeMonitorShowsTheProgramKeptUpToDateWithTheBank()
        {
            var monitor = Object.FindFirstObjectByType<DeskScreen>();
            // 0.3 s of game time lets the monitor pick up the current style and bank.
            Program.Wait(0.3f);
            Assert.Equal(OsStyle.Doors98, monitor.Style);
            Bank(1, 777, 2);
            Program.Wait(0.3f);
            // Shown holds the numbers the monitor displays.
            Assert.Equal(777, monitor.App.Shown.Money);
            var texts = monitor.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
            Assert.Contains("Bank: 777 $", texts);
            Assert.Contains("Shifts 2/4", texts);

            // A language switch redraws it, the numbers unchanged.
            Loc.Set(Language.Romanian);
            Program.Wait(0.3f);
            // The Romanian label shows the same 777 after the redraw; Dispose switches back to
            // English for later tests.
            Assert.Contains("Cont: 777 $", monitor.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        }
    }
}
