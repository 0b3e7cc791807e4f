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
        NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        static ShiftManager Shift => ShiftManager.Instance;
        static DeliveryVan Van => Object.FindFirstObjectByType<DeliveryVan>();
        static TankerPump Pump => Object.FindFirstObjectByType<TankerPump>();
        static string Screen => Object.FindFirstObjectByType<OrderTerminal>().GetComponentInChildren<TMP_Text>().text;
        static string Card(string name) => MachineBoard.All.Single(m => m.Name == name).Detail;
        static int Sacks => Object.FindObjectsByType<FlourBagItem>(FindObjectsSortMode.None).Length;
        static string[] Floating => Object.FindObjectsByType<FloatingText>(FindObjectsSortMode.None)
            .Select(f => f.GetComponentInChildren<TMP_Text>().text).ToArray();

        public void Dispose() => Solo.End();

        /// <summary>The game is closed, the save set to this level, money and upgrades, and started again.</summary>
        void Restart(int level, int money, int upgrades = 0)
        {
            ProgressStore.Save(BakeryProgress.FromState(level, money, 0, upgrades));
            Engine.Reset();
            Program.Start();
            Program.Execute("click soloButton");
            Program.Wait(0.2f);
            _me = NetworkManager.Singleton.LocalClient.PlayerObject;
            _down = 0f;
        }

        float _down;

        /// <summary>Stands in front of the station, looking down at it.</summary>
        void At(Vector3 station, float down)
        {
            Program.Execute("look 0 " + (_down * 10f).ToString(System.Globalization.CultureInfo.InvariantCulture));   // level again first
            Solo.Stand(_me, station + new Vector3(0f, 0f, -1.2f), _down = down);
        }

        /// <summary>Presses E at the terminal and waits for the floating answer to go.</summary>
        string Order(float holdFor = 0f)
        {
            At(FlourScene.TerminalPosition, 20f);
            Program.Execute(holdFor > 0f ? "hold e " + holdFor.ToString(System.Globalization.CultureInfo.InvariantCulture) : "press e");
            Program.Wait(0.3f);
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
            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order());
            Assert.Equal(130, Shift.Money.Value);
            Assert.True(Van.Busy);
            Assert.Equal(FlourOrders.ResultText(OrderResult.Busy), Order());
            Assert.Equal(130, Shift.Money.Value);
            Assert.Matches(@"\n> arrives in 2\d s$", Screen);

            Program.Wait(24.5f);
            Assert.Equal(4, Sacks);
            Assert.Equal(Loc.T("unloading the sacks"), Card("Flour delivery"));
            Program.Wait(9f);
            Assert.False(Van.Busy);

            Assert.Equal(FlourOrders.ResultText(OrderResult.Ok), Order());
            Assert.Equal(10, Shift.Money.Value);
            Program.Wait(36f);
            Assert.Equal(8, Sacks);
            Assert.Equal(FlourOrders.ResultText(OrderResult.NotEnoughMoney), Order());
            Assert.Equal(10, Shift.Money.Value);
        }
    }
}
