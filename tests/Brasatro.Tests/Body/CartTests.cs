/*
 * Checks the cart in a solo session: the local baker grabs it, walks it along in its hold pose,
 * loads it from his hands, lets go and pushes it, tips it by crashing or by a hard sprinting turn,
 * and rights it with a use. A second player with client id 5 checks that only one baker holds it
 * at a time.
 */
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Brasatro.Host;
using Brasatro.Tests.Player;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Brasatro.Tests.Body
{
    [Collection("Engine")]
    public sealed class CartTests : System.IDisposable
    {
        readonly NetworkObject _me = Solo.Start();
        /// <summary>
        /// Field initializers run in declaration order, so this lookup happens after Solo.Start
        /// above.
        /// </summary>
        readonly Cart _cart = Object.FindFirstObjectByType<Cart>();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();

        public void Dispose() => Solo.End();

        [Fact]
        public void GrabPushAndLoadTheCartACrashTipsItAndItStandsUpAgain()
        {
            Solo.Stand(_me, CartScene.CartPosition - new Vector3(0f, 0f, 0.8f), 45f);
            Assert.Equal(CartRules.GrabHint, Hands.Hint);
            Program.Execute("press g");
            Assert.Equal(NetworkManager.Singleton.LocalClientId, _cart.Holder.Value);
            Assert.Equal(CartRules.ReleaseHint, Hands.Hint);

            // Walked with the baker, in front of him.
            Program.Execute("hold w 1");
            Program.Wait(0.2f);
            // HoldPose gives where the cart belongs relative to the baker; after 0.2 s more of
            // walking, the cart must be within 10 cm of it and over 2 m along +z from its start.
            var (want, _) = Cart.HoldPose(_me.transform, 0.31f);
            Assert.InRange(Vector3.Distance(want, _cart.transform.position), 0f, 0.1f);
            Assert.True(_cart.transform.position.z - CartScene.CartPosition.z > 2f);

            // Loaded from the hands, then let go and pushed away.
            Assert.True(Hands.ServerGive(DoughState.Baked));
            Program.Execute("press e");
            Assert.Equal(1, _cart.Slots.Count);
            Program.Execute("press g");
            Assert.False(_cart.IsHeld);
            var was = _cart.transform.position;
            Program.Execute("press rightButton");
            Program.Wait(1f);
            Assert.True(_cart.transform.position.z - was.z > 0.3f);
            Assert.False(_cart.Tipped.Value);

            // Run into the table with it: it tips and is let go; E stands it up.
            _me.GetComponent<PlayerMotor>().TeleportTo(PlayerScene.TablePosition + new Vector3(0f, 0f, 3.5f), Quaternion.Euler(0f, 180f, 0f));
            _cart.transform.SetPositionAndRotation(Cart.HoldPose(_me.transform, 0.31f).position, _me.transform.rotation);
            _me.GetComponent<StationCarrier>().RequestGrabCart(_cart);
            Program.Wait(0.1f);
            Assert.True(_cart.IsHeld);
            // Shift is set straight on the keyboard around the hold so that the walk into the
            // table is a sprint.
            Keyboard.current["leftShift"].Set(true);
            Program.Execute("hold w 1");
            Keyboard.current["leftShift"].Set(false);
            Program.Wait(0.1f);
            Assert.True(_cart.Tipped.Value);
            Assert.False(_cart.IsHeld);
            // The load survives the crash: the cart still has one slot after it is righted.
            Assert.Equal(CartRules.RightIt, _cart.Hint(Hands, null));
            Hands.RequestUse(_cart);
            Program.Wait(0.1f);
            Assert.False(_cart.Tipped.Value);
            Assert.Equal(1, _cart.Slots.Count);
        }

        [Fact]
        public void OneHolderAtATimeLetGoWhenHeFallsATippedCartStaysAndAHardTurnTipsIt()
        {
            var other = Object.Instantiate(_me);
            other.SpawnAsPlayerObject(5);
            other.transform.position = CartScene.CartPosition + new Vector3(1f, 0f, 0f);
            var carrier = _me.GetComponent<StationCarrier>();
            _me.GetComponent<PlayerMotor>().TeleportTo(CartScene.CartPosition - new Vector3(0f, 0f, 0.8f), Quaternion.identity);
            carrier.RequestGrabCart(_cart);
            // While the local baker holds it, client 5's grab fails, no cart counts as held by 5,
            // and client 5 is shown BusyHint.
            Assert.False(other.GetComponent<StationCarrier>().ServerGrabCart(_cart));
            Assert.Null(Cart.HeldBy(5));
            Assert.Equal(CartRules.BusyHint, _cart.Hint(other.GetComponent<PlayerHands>(), null));

            // A fall lets go of the cart within 0.1 s; the 2 s wait lets him get up before the
            // next grab.
            _me.GetComponent<PlayerRagdoll>().Fall(Vector3.zero, 1f);
            Program.Wait(0.1f);
            Assert.False(_cart.IsHeld);
            Program.Wait(2f);

            // Sprinting with it and turning hard tips it; tipped, nobody grabs or pushes it.
            _me.GetComponent<PlayerMotor>().TeleportTo(_cart.transform.position - new Vector3(0f, 0f, 0.8f), Quaternion.identity);
            carrier.RequestGrabCart(_cart);
            Program.Wait(1.5f);
            // w and shift stay pressed through the look command, so the large turn happens
            // mid-sprint.
            Keyboard.current["leftShift"].Set(true);
            Keyboard.current["w"].Set(true);
            Program.Wait(0.5f);
            Program.Execute("look 900 0");
            Program.Wait(0.1f);
            Keyboard.current["w"].Set(false);
            Keyboard.current["leftShift"].Set(false);
            Program.Wait(0.1f);
            Assert.True(_cart.Tipped.Value);
            // The push is checked as moving the tipped cart less than 1 cm in half a second.
            Assert.False(carrier.ServerGrabCart(_cart));
            var was = _cart.transform.position;
            Hands.RequestPushCart(_cart, Vector3.forward);
            Program.Wait(0.5f);
            Assert.InRange(Vector3.Distance(was, _cart.transform.position), 0f, 0.01f);
        }
    }
}
