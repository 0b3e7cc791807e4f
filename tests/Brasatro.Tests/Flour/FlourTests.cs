/*
 * Plays the flour supply solo: orders at the terminal, the van bringing sacks or a tanker, the
 * pump feeding the silo, and a sack emptied into the flour sack. Restart writes a save with the
 * wanted level, money and upgrades, resets the engine and starts a solo game again. At, Order and
 * the property readers drive everything through console commands. Results come from hints,
 * floating texts, machine cards, shift money and counted objects. Waits are timed around the van's
 * trips, so the tests depend on elapsed game time.
 */
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Items;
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

namespace Brasatro.Tests.Flour
{
    [Collection("Engine")]
    public sealed class FlourTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own solo session, ended
        /// again in Dispose.
        /// </summary>
        NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        static ShiftManager Shift => ShiftManager.Instance;
        static DeliveryVan Van => Object.FindFirstObjectByType<DeliveryVan>();
        static string Screen => Object.FindFirstObjectByType<OrderTerminal>().GetComponentInChildren<TMP_Text>().text;
        /// <summary>
        /// Single fails the test if the board has no machine, or more than one, with that name.
        /// </summary>
        static string Card(string name) => MachineBoard.All.Single(m => m.Name == name).Detail;
        static int Sacks => Object.FindObjectsByType<FlourBagItem>(FindObjectsSortMode.None).Length;
        static string[] Floating => Object.FindObjectsByType<FloatingText>(FindObjectsSortMode.None)
            .Select(f => f.GetComponentInChildren<TMP_Text>().text).ToArray();

        public void Dispose() => Solo.End();

        /// <summary>The game is closed, the save set to this level, money and upgrades, and started again.</summary>
        void Restart(int level, int money, int upgrades = 0)
        {
            ProgressStore.Save(BakeryProgress.FromState(level, money, 0, upgrades));
            // The save is written before the reset, so the game started next begins from it.
            Engine.Reset();
            Program.Start();
            Program.Execute("click soloButton");
            Program.Wait(0.2f);
            // A new player exists after the restart, so _me is fetched again, and _down is cleared
            // so the next At raises the view by nothing.
            _me = NetworkManager.Singleton.LocalClient.PlayerObject;
            _down = 0f;
        }

        float _down;

        /// <summary>Stands in front of the station, looking down at it.</summary>
        void At(Vector3 station, float down)
        {
            // Raising by the last recorded drop, times ten like every look value here, keeps each
            // At from adding its drop to the previous one.
            Program.Execute("look 0 " + (_down * 10f).ToString(System.Globalization.CultureInfo.InvariantCulture));   // level again first
            Solo.Stand(_me, station + new Vector3(0f, 0f, -1.2f), _down = down);
        }

        /// <summary>Presses E at the terminal and waits for the floating answer to go.</summary>
        string Order(float holdFor = 0f)
        {
            At(FlourScene.TerminalPosition, 20f);
            Program.Execute(holdFor > 0f ? "hold e " + holdFor.ToString(System.Globalization.CultureInfo.InvariantCulture) : "press e");
            Program.Wait(0.3f);
            // Single fails if an earlier answer were still floating; the 1.5 s wait below keeps
            // the next Order clear of this one.
            var said = Floating.Single();
            Program.Wait(1.5f);
            return said;
        }

        [Fact]
        public void FromLevelTwoAnOrderIsPaidAndTheVanUnloadsFourSacksOneRunAtATime()
        {
            At(FlourScene.TerminalPosition, 20f);
            Assert.Equal(Loc.T("Flour orders start at the Big Bakery"), Hands.Hint);

            Restart(2, 250);
            // A sack order costs 120 here: 250 falls to 130.
            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order());
            Assert.Equal(130, Shift.Money.Value);
            Assert.True(Van.Busy);
            // While the van is out a second order is refused as busy and nothing is charged.
            Assert.Equal(FlourOrders.ResultText(OrderResult.Busy), Order());
            Assert.Equal(130, Shift.Money.Value);
            Assert.Matches(@"\n> arrives in 2\d s$", Screen);

            // By 24.5 s the van has arrived with four sacks and is still unloading; 9 s later it
            // has gone.
            Program.Wait(24.5f);
            Assert.Equal(4, Sacks);
            Assert.Equal(Loc.T("unloading the sacks"), Card("Flour delivery"));
            Program.Wait(9f);
            Assert.False(Van.Busy);

            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order());
            Assert.Equal(10, Shift.Money.Value);
            // The second run adds four more, eight in all, and the 10 left cannot pay for a third
            // order.
            Program.Wait(36f);
            Assert.Equal(8, Sacks);
            Assert.Equal(FlourOrders.ResultText(OrderResult.NotEnoughMoney), Order());
            Assert.Equal(10, Shift.Money.Value);
        }

        [Fact]
        public void FromLevelThreeAHeldPressOrdersATankerThatThePumpSpillsOrEmptiesIntoTheSilo()
        {
            Restart(3, 200);
            var silo = Object.FindFirstObjectByType<Silo>();
            float before = silo.Level.Value;
            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order(1.2f));
            Assert.Equal(0, Shift.Money.Value);
            Program.Wait(25f);
            Assert.Equal(Loc.F("tanker {0} portions", 60), Card("Flour delivery"));

            // The hose off the pump, and the pump started with it loose: flour falls on the floor.
            At(FlourScene.PumpPosition, 30f);
            Assert.Equal(PumpRules.TakeHose, Hands.Hint);
            Program.Execute("press e");
            Assert.NotNull(Hands.ActiveItem.GetComponent<HoseEndItem>());
            Assert.Equal(PumpRules.Start, Hands.Hint);
            Program.Execute("press e");
            Program.Wait(18f);
            Assert.Equal(Loc.T("hose not connected!"), Card("Pump"));
            Assert.Contains(Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None), i => i.IsDough && i.Dough.Value == DoughState.Flour);
            // The card reads 'tanker N portions', so the second word is the count still in the
            // tanker; 30 to 39 left means 21 to 30 of the 60 were spilled in 18 s.
            int left = int.Parse(Card("Flour delivery").Split(' ')[1]);
            Assert.InRange(left, 30, 39);

            // Stopped, the hose on the silo's inlet, started again: the silo takes the rest.
            Assert.Equal(PumpRules.Stop, Hands.Hint);
            Program.Execute("press e");
            At(StationsScene.SiloPosition, 10f);
            Assert.Equal(PumpRules.Connect, Hands.Hint);
            Program.Execute("press e");
            At(FlourScene.PumpPosition, 30f);
            Program.Execute("press e");
            Program.Wait(1f);
            Assert.Equal(Loc.T("pumping"), Card("Pump"));
            // Pumping the remaining portions takes left / Rate seconds; the extra half second
            // covers frame timing.
            Program.Wait(left / PumpRules.Rate + 0.5f);
            Assert.Equal(before + left, silo.Level.Value, 2);
            Assert.Equal(Loc.T("leaving"), Card("Flour delivery"));
        }

        [Fact]
        public void ADeliveredSackRefillsTheFlourSackByEightPortions()
        {
            Restart(2, 120);
            Order();
            Program.Wait(26f);
            // Offset from the pallet's top and looking down 42° so that E picks up a sack.
            At(FlourScene.PalletTop + new Vector3(0.25f, -0.15f, 0f), 42f);
            Program.Execute("press e");
            Assert.NotNull(Hands.ActiveItem.GetComponent<FlourBagItem>());

            var sack = Object.FindFirstObjectByType<FlourSack>();
            At(StationsScene.SackPosition, 30f);
            Assert.StartsWith(Loc.T("Empty the sack in here (E)"), Hands.Hint);
            Program.Execute("press e");
            // The flour sack now holds 16 portions, the bag is used up and three sacks stay on the
            // pallet.
            Assert.Equal(16, sack.Portions.Value);
            Assert.Null(Hands.ActiveItem);
            Assert.Equal(3, Sacks);
        }

        [Fact]
        public void AShortPressAtLevelThreeOrdersSacksAndThePalletHoldsNoMoreThanEight()
        {
            // With both upgrades a sack order costs 240 and brings eight sacks within 16 s.
            Restart(3, 480, Upgrades.Bit(UpgradeId.BigOrder) | Upgrades.Bit(UpgradeId.FastDelivery));
            At(FlourScene.TerminalPosition, 20f);
            Assert.Equal(Loc.T("Order sacks (E) · tanker (hold E)"), Hands.Hint);
            // A 0.3 s hold still counts as a short press, so sacks are ordered, not a tanker.
            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order(holdFor: 0.3f));
            Assert.Equal(240, Shift.Money.Value);
            Program.Wait(16f);
            Assert.Equal(8, Sacks);
            Program.Wait(9f);

            // One sack taken off: the next eight find one place.
            Hands.RequestPickUp(Object.FindFirstObjectByType<FlourBagItem>().GetComponent<NetworkItem>());
            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order());
            Program.Wait(16f);
            // The picked-up sack still counts but frees a place, so only one of the next eight
            // fits: 8 + 1 = 9.
            Assert.Equal(9, Sacks);
            Assert.Equal(0, Shift.Money.Value);
        }

        [Fact]
        public void ThePumpRunsDryWithoutATankerKeepsItsHoseInReachAndAnUnpumpedTankerLeavesInTime()
        {
            Restart(3, 200, Upgrades.Bit(UpgradeId.FastPump));
            var silo = Object.FindFirstObjectByType<Silo>();
            At(FlourScene.PumpPosition, 30f);
            // Takes the hose; with no tanker parked, the hint for starting says so.
            Program.Execute("press e");
            Assert.Equal(PumpRules.NoTanker, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(Loc.T("on, no tanker"), Card("Pump"));
            Program.Execute("press e");
            Assert.Equal(Loc.T("pump|off"), Card("Pump"));

            // Carried past the hose's length, the hose end goes back onto the pump.
            _me.GetComponent<PlayerMotor>().TeleportTo(FlourScene.PumpPosition + new Vector3(0f, 0f, 9f), Quaternion.identity);
            Program.Wait(0.1f);
            Assert.Null(Hands.ActiveItem);
            At(FlourScene.PumpPosition, 30f);
            Assert.Equal(PumpRules.TakeHose, Hands.Hint);

            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order(1.2f));
            Program.Wait(25f);
            At(FlourScene.PumpPosition, 30f);
            Program.Execute("press e");
            At(StationsScene.SiloPosition, 10f);
            Program.Execute("press e");
            float before = silo.Level.Value;
            At(FlourScene.PumpPosition, 30f);
            Program.Execute("press e");
            Program.Wait(2f);
            Program.Execute("press e");
            // Two seconds of pumping with the fast pump lift the silo by about 6 portions; the
            // range allows for frame timing.
            Assert.InRange(silo.Level.Value - before, 5.8f, 6.3f);

            // Stopped with flour left, the tanker still goes when its wait is up.
            float level = silo.Level.Value;
            // The tanker is still parked 10 s before its maximum wait; the second wait adds the
            // drive and 10 s more, by then the van has gone. The silo level stays unchanged
            // because the pump stayed off.
            Program.Wait(DeliveryRun.TankerMaxWait - 10f);
            Assert.True(Van.Busy);
            Program.Wait(DeliveryRun.DriveSeconds + 10f);
            Assert.False(Van.Busy);
            Assert.Equal(level, silo.Level.Value);
        }
    }
}
