/*
 * Tests the shop: baguettes put on the ShopShelf are bought by customers who walk in from the
 * street, sent by the CustomerSpawner. Stock gives the baker a baguette, puts it on the shelf and
 * moves the baker aside; the tests then wait in game time and check Customer.All, the shelf slots,
 * and the ShiftManager's delivered count and money. A sale counts like a delivery at the counter.
 */
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Customers;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Brasatro.Host;
using Brasatro.Tests.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Shift
{
    /// <summary>
    /// The Engine collection keeps these tests serial with the other engine tests.
    /// </summary>
    [Collection("Engine")]
    public sealed class ShopTests : System.IDisposable
    {
        readonly NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        static ShiftManager Shift => ShiftManager.Instance;
        static ShopShelf Shelf => Object.FindFirstObjectByType<ShopShelf>();

        public void Dispose() => Solo.End();

        /// <summary>Puts a baguette up for sale, then steps out of the customers' way.</summary>
        void Stock()
        {
            Hands.ServerGive(DoughState.Baked);
            Solo.Stand(_me, ShiftScene.ShelfPosition + new Vector3(0f, 0f, -1.2f), 30f);
            Assert.Equal(Loc.T("Put up for sale (E)"), Hands.Hint);
            Program.Execute("press e");
            Program.Execute("look 0 300");   // level again, for the next Stand
            // Standing at z -6, the baker is out of the customers' path.
            _me.GetComponent<PlayerMotor>().TeleportTo(new Vector3(0f, 0f, -6f), Quaternion.identity);
        }

        [Fact]
        public void ACustomerFromTheStreetBuysBreadOffTheShelfAndOneHitHardFallsAndGetsUp()
        {
            Stock();
            Assert.Equal(1, Shelf.Slots.Count);
            // No customer yet 19.5 s after stocking; within one more second one appears, more than
            // 15 m out along -z.
            Program.Wait(19.5f);
            Assert.Empty(Customer.All);
            Program.Wait(1f);
            var customer = Assert.Single(Customer.All);
            Assert.True(customer.transform.position.z < -15f);

            // 6.5 s later it has bought: the shelf is empty, one baguette counts as delivered and
            // 100 is paid; 7 s more and it has gone.
            Program.Wait(6.5f);
            Assert.True(customer.Bought && customer.HasBread.Value);
            Assert.Equal((0, 1, 100), (Shelf.Slots.Count, Shift.Delivered.Value, Shift.Money.Value));
            Program.Wait(7f);
            Assert.Empty(Customer.All);

            // The next one stops in front of a baker in its way; a loaf dropped on its head knocks it over.
            Stock();
            // The baker stands 4 m beyond the path's first point, turned to face back along it,
            // blocking the customer's way.
            _me.GetComponent<PlayerMotor>().TeleportTo(ShiftScene.Path[0] + new Vector3(0f, 0f, 4f), Quaternion.Euler(0f, 180f, 0f));
            Program.Wait(23f);
            customer = Assert.Single(Customer.All);
            // The customer stops 0.4 to 0.6 m from the baker.
            Assert.InRange(Vector3.Distance(customer.transform.position, _me.transform.position), 0.4f, 0.6f);
            // A kneaded piece dropped from 3.8 m above the customer knocks it down; once the baker
            // steps away, it is up within 2.5 s and still buys.
            ItemRegistry.ServerSpawnDough(DoughState.Kneaded, customer.transform.position + Vector3.up * 3.8f);
            Program.Wait(1f);
            Assert.True(customer.IsDown);
            _me.GetComponent<PlayerMotor>().TeleportTo(new Vector3(0f, 0f, -6f), Quaternion.identity);
            Program.Wait(2.5f);
            Assert.False(customer.IsDown);
            Program.Wait(5f);
            Assert.True(customer.Bought);
            Assert.Equal(2, Shift.Delivered.Value);
        }

        [Fact]
        public void NobodyIsSentToEmptyShelvesAtMostThreeComeAndBreadTheOrderNoLongerWantsStays()
        {
            var spawner = CustomerSpawner.Instance;
            // With an empty shelf, ServerSend sends nobody and returns false; with four on the
            // shelf, only the first three sends succeed.
            Assert.False(spawner.ServerSend());
            for (int i = 0; i < 4; i++) Shelf.Slots.ServerPut(DoughState.Baked, false);
            Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(_ => spawner.ServerSend()).ToArray());

            // The first two fill the order; the third leaves with nothing.
            Program.Wait(15f);
            Assert.Empty(Customer.All);
            Assert.Equal((ShiftResult.Won, 2, 250), (Shift.Result.Value, Shift.Delivered.Value, Shift.Money.Value));
            Assert.Equal(2, Shelf.Slots.Count);
        }
    }
}
