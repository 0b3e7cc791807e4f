/*
 * Checks knockdowns in a solo session. A second player object with client id 5 is cloned from the
 * local one and made to swing at or throw a loaf at it. The tests check whether the local ragdoll
 * goes down, how far it is thrown, where it stands up, and how the fights setting, the cooldown
 * and the thrower's identity gate hits.
 */
using Brasatro.Core;
using Brasatro.Game.Combat;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Brasatro.Host;
using Brasatro.Tests.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Body
{
    [Collection("Engine")]
    public sealed class BrawlTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own Solo.Start here
        /// and Solo.End in Dispose.
        /// </summary>
        readonly NetworkObject _me = Solo.Start();
        PlayerRagdoll Ragdoll => _me.GetComponent<PlayerRagdoll>();

        public void Dispose() => Solo.End();

        /// <summary>A second baker, one metre behind the spot on -x, facing +x.</summary>
        NetworkObject Other(Vector3 at)
        {
            var other = Object.Instantiate(_me);
            other.SpawnAsPlayerObject(5);
            other.transform.SetPositionAndRotation(at - Vector3.right, Quaternion.LookRotation(Vector3.right));
            return other;
        }

        /// <summary>
        /// The swing starts 1.65 m above the swinger's feet and heads along +x, so callers place
        /// the target on +x of the swinger.
        /// </summary>
        static void Swing(NetworkObject who, float held) =>
            who.GetComponent<PlayerBrawl>().RequestSwing(who.transform.position + Vector3.up * 1.65f, Vector3.right, held);

        [Fact]
        public void AKnockedBakerFallsLimpAndGetsUpWhereHeLies()
        {
            var start = new Vector3(-15f, 0f, -1.5f);
            _me.GetComponent<PlayerMotor>().TeleportTo(start, Quaternion.identity);
            Assert.True(_me.GetComponent<PlayerHands>().ServerGive(DoughState.Flour));
            var other = Other(start);
            Program.Wait(0.05f);

            // A 0.1 s hold is a slap; it must throw the baker down and empty the hands given flour
            // above.
            Swing(other, 0.1f);
            Assert.True(Ragdoll.IsDown);
            Assert.Equal(RagdollPhase.Down, Ragdoll.Phase);
            Assert.Null(_me.GetComponent<PlayerHands>().ActiveItem);
            // Holding w while down must not get him up, and the root must follow the hips: the
            // hips end more than 3 m along +x, and the root lies within 5 cm of them on the ground
            // plane.
            Program.Execute("hold w 1");
            Assert.True(Ragdoll.IsDown);
            var hips = Ragdoll.Ragdoll.Hips.position;
            Assert.True(hips.x - start.x > 3f);
            Assert.InRange(Vector3.Distance(new Vector3(hips.x, 0f, hips.z), _me.transform.position), 0f, 0.05f);

            // After two seconds he is up, still over 3 m from the start, and walks again: half a
            // second of w must take him more than 1.5 m along +z.
            Program.Wait(2f);
            Assert.False(Ragdoll.IsDown);
            Assert.Equal(RagdollPhase.Animated, Ragdoll.Phase);
            var up = _me.transform.position;
            Assert.True(up.x - start.x > 3f);
            Program.Execute("hold w 0.5");
            Assert.True(_me.transform.position.z - up.z > 1.5f);
        }

        [Fact]
        public void AClickSlapsAHoldPunchesHarderOnlyWithFightsOnAndTheCooldownHolds()
        {
            // The other baker slaps me, then punches me: both throw me down, the punch farther.
            var start = new Vector3(-18f, 0f, -1.5f);
            var other = Other(start);
            // Resets both bakers and returns how far along +x the hit carried the local one; the 4
            // s wait lets him get up before the next run.
            float Flight(float held)
            {
                _me.GetComponent<PlayerMotor>().TeleportTo(start, Quaternion.identity);
                other.transform.position = start - Vector3.right;
                Program.Wait(0.05f);
                Swing(other, held);
                Assert.True(Ragdoll.IsDown);
                Program.Wait(4f);
                Assert.False(Ragdoll.IsDown);
                return _me.transform.position.x - start.x;
            }
            float slap = Flight(0.1f);
            // A hold of TapSeconds already counts as a punch, and it must carry more than half
            // again as far as the slap: a 2 m slap needs a punch past 3 m.
            float punch = Flight(BrawlRules.TapSeconds);
            Assert.True(slap > 1f);
            Assert.True(punch > slap * 1.5f);

            // With fights off, a punch does nothing.
            SettingsStore.Edit(s => s.PlayerFights = false);
            Flightless(other, start);
            SettingsStore.Edit(s => s.PlayerFights = true);

            // My click slaps the cart along; a held click punches it over; right after it, the
            // cooldown holds the next punch back.
            var cart = Object.FindFirstObjectByType<Cart>();
            Solo.Stand(_me, cart.transform.position - new Vector3(0f, 0f, 0.8f), 30f);
            var was = cart.transform.position;
            Program.Execute("press leftButton");
            Program.Wait(1f);
            Assert.True(cart.transform.position.z - was.z > 0.3f);
            Assert.False(cart.Tipped.Value);
            _me.GetComponent<PlayerMotor>().TeleportTo(cart.transform.position - new Vector3(0f, 0f, 0.8f), Quaternion.identity);
            Program.Execute("hold leftButton 0.4");
            Program.Wait(0.1f);
            Assert.True(cart.Tipped.Value);
            _me.GetComponent<PlayerHands>().RequestUse(cart);
            Program.Wait(0.1f);
            Assert.False(cart.Tipped.Value);
            _me.GetComponent<PlayerMotor>().TeleportTo(cart.transform.position - new Vector3(0f, 0f, 0.8f), Quaternion.identity);
            // Only the extra second of waiting separates this hold, which must leave the cart
            // standing, from the one below that tips it again.
            Program.Execute("hold leftButton 0.4");
            Program.Wait(0.1f);
            Assert.False(cart.Tipped.Value);
            Program.Wait(1f);
            Program.Execute("hold leftButton 0.4");
            Program.Wait(0.1f);
            Assert.True(cart.Tipped.Value);
        }

        [Fact]
        public void AThrownItemKnocksByItsSpeedButNotItsThrowerRightAway()
        {
            var at = new Vector3(-15f, 0f, -1.5f);
            _me.GetComponent<PlayerMotor>().TeleportTo(at, Quaternion.identity);
            bool Hit(float speed, ulong thrower)
            {
                // Waiting first lets the baker get up from any earlier knock, so each call judges
                // one throw.
                Program.Wait(4f);
                var loaf = ItemRegistry.ServerSpawnDough(DoughState.Baked, _me.transform.position + new Vector3(-0.55f, 1f, 0f));
                loaf.ServerRelease(Vector3.right * speed, thrower: thrower);
                Program.Wait(0.3f);
                return Ragdoll.IsDown;
            }
            // A throw just under ThrownMinSpeed, and a 6 m/s throw by the local client himself,
            // leave him standing; the same 6 m/s from client 5 knocks him down.
            Assert.False(Hit(BrawlRules.ThrownMinSpeed - 0.5f, 5));
            Assert.False(Hit(6f, NetworkManager.Singleton.LocalClientId));
            Assert.True(Hit(6f, 5));
        }

        void Flightless(NetworkObject other, Vector3 start)
        {
            _me.GetComponent<PlayerMotor>().TeleportTo(start, Quaternion.identity);
            other.transform.position = start - Vector3.right;
            Program.Wait(2f);
            Swing(other, BrawlRules.PunchFullSeconds);
            Program.Wait(0.1f);
            Assert.False(Ragdoll.IsDown);
        }
    }
}
