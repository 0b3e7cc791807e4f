/*
 * Drives a solo host session through typed input to check moving a station: a long enough G hold
 * picks the scene's oven up, scrolling turns it, G puts it down only where it fits, and the
 * placement survives an engine reset. The second test calls the server methods directly, with a
 * second spawned player, to check one carrier at a time, placement near the carrier, drops on a
 * fall or a despawn, and a single saved entry. Each test gets a fresh session from the _me
 * initialiser and ends it in Dispose. The Engine collection keeps these tests from running in
 * parallel with others in it.
 */
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Brasatro.Host;
using Brasatro.Tests.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Body
{
    [Collection("Engine")]
    public sealed class MoveTests : System.IDisposable
    {
        /// <summary>
        /// Reference point for standing the player: tests place him 1.5 units short of the oven
        /// along z.
        /// </summary>
        static readonly Vector3 OvenAt = StationsScene.OvenPosition;
        /// <summary>Open floor to walk a machine to.</summary>
        static readonly Vector3 Clear = new Vector3(0f, 0f, 8f);
        /// <summary>
        /// xUnit builds a new instance per test, so every test starts its own solo session here and
        /// owns its player object until Dispose.
        /// </summary>
        readonly NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        StationCarrier Carrier => _me.GetComponent<StationCarrier>();

        /// <summary>
        /// Ends the session started by the _me initialiser, so the next test's Solo.Start finds no
        /// session still running.
        /// </summary>
        public void Dispose() => Solo.End();

        /// <summary>The scene's oven, the machine the game makes movable.</summary>
        static MovableStation Oven() => Object.FindFirstObjectByType<Oven>().GetComponent<MovableStation>();

        [Fact]
        public void HoldGToPickAMachineUpTurnItPutItDownWhereItFitsAndItStaysAfterARestart()
        {
            var oven = Oven();
            // Stands the player next to the oven before any input, which is what makes the hand
            // hint offer the move prompt checked two lines down.
            Solo.Stand(_me, OvenAt - new Vector3(0f, 0f, 1.5f), 35f);
            Assert.False(Carrier.IsCarrying);
            Assert.Equal(Loc.T("Move the machine (hold G)"), Hands.Hint);

            // A 0.3 s hold must not grab; the 0.6 s hold that follows must, so a short tap of G is
            // never taken as a move.
            Program.Execute("hold g 0.3");
            Assert.False(oven.IsCarried);
            Program.Execute("hold g 0.6");
            // The carrier is stored as a network client id; the host's local id is the value
            // expected.
            Assert.Equal(NetworkManager.Singleton.LocalClientId, oven.Carrier.Value);
            Assert.Equal(MoveRules.PlaceHint, Hands.Hint);
            // While carrying, one scroll step turns the machine to 15 degrees and leaves the
            // active slot at 0 instead of changing slots.
            Program.Execute("scroll 1");
            Assert.Equal((15f, 0), (oven.CarryYaw, Hands.ActiveSlot.Value));

            // Up against the table it doesn't fit, and G leaves it carried.
            _me.GetComponent<PlayerMotor>().TeleportTo(PlayerScene.TablePosition - new Vector3(0f, 0f, 1.4f), Quaternion.identity);
            // The short wait lets the carrier recompute its target and the hint after the
            // teleport.
            Program.Wait(0.05f);
            Assert.Equal(MoveRules.BlockedHint, Hands.Hint);
            Program.Execute("press g");
            Assert.True(oven.IsCarried);

            _me.GetComponent<PlayerMotor>().TeleportTo(Clear, Quaternion.identity);
            // Walking forward for a second moves the target with the player; the check on z below
            // expects it more than 2 units past Clear.
            Program.Execute("hold w 1");
            var (target, yaw, fits) = Carrier.Target;
            Assert.True(fits);
            Program.Execute("press g");
            Assert.False(oven.IsCarried);
            // The machine lands on the predicted target within 0.01, on the floor (y 0) and
            // keeping the 15 degree turn.
            Assert.InRange(Vector3.Distance(target, oven.transform.position), 0f, 0.01f);
            Assert.True(oven.transform.position.z - Clear.z > 2f);
            Assert.Equal(0f, oven.transform.position.y, 3);
            Assert.Equal(15f, oven.transform.eulerAngles.y, 1);
            // The shift saves the bakery's progress after the move, and the move stays in it.
            Assert.True(ShiftManager.Instance.ServerTrySpend(0));

            // Resetting the engine and clicking solo again rebuilds the scene from saved progress;
            // the 0.2 s wait lets it load before the oven is looked up anew.
            Engine.Reset();
            Program.Start();
            Program.Execute("click soloButton");
            Program.Wait(0.2f);
            var again = Oven();
            Assert.InRange(Vector3.Distance(target, again.transform.position), 0f, 0.01f);
            Assert.Equal(15f, again.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void OneCarrierAtATimePutDownOnlyNearHimDroppedWhenHeFallsOrLeavesAndSavedOnce()
        {
            var oven = Oven();
            // Clones the player object and spawns it as client 5's player, giving a second
            // possible carrier.
            var other = Object.Instantiate(_me);
            other.SpawnAsPlayerObject(5);
            Solo.Stand(_me, OvenAt - new Vector3(0f, 0f, 1.5f), 35f);

            // Hands full: no grab.
            Assert.True(Hands.ServerGive(DoughState.Flour));
            // With flour in the active hand the grab is refused; pressing 2 selects another slot,
            // after which the same grab is accepted.
            Assert.False(Carrier.ServerGrab(oven, 0f));
            Program.Execute("press 2");
            Assert.True(Carrier.ServerGrab(oven, 0f));
            // A second player cannot take a machine that is already carried.
            Assert.False(other.GetComponent<StationCarrier>().ServerGrab(oven, 0f));
            // Placement is refused for a client id that isn't the carrier, and for the carrier
            // when the spot is 8 units ahead of him.
            Assert.False(oven.ServerTryPlace(5, OvenAt, OvenAt, 0f));
            Assert.False(oven.ServerTryPlace(0, _me.transform.position, _me.transform.position + Vector3.forward * 8f, 0f));
            Assert.True(oven.IsCarried);

            // Knocked down with it, he lets it down where it rides.
            Program.Wait(0.1f);
            // After a short wait the oven rides with the player; its position here is where it
            // should be let down.
            var rides = oven.transform.position;
            _me.GetComponent<PlayerRagdoll>().Fall(Vector3.zero, 1f);
            Program.Wait(0.1f);
            Assert.False(oven.IsCarried);
            Assert.Equal(0f, oven.transform.position.y, 3);
            // On a fall the oven drops straight down: same x and z as while riding, y at floor
            // level.
            Assert.InRange(Vector3.Distance(new Vector3(rides.x, 0f, rides.z), oven.transform.position), 0f, 0.01f);

            // Carried off by a baker who leaves, it stays where he left it; the save holds its last place, once.
            Assert.True(oven.ServerGrab(5, 0f));
            other.transform.position = new Vector3(-1f, 0f, 10f);
            Program.Wait(0.1f);
            other.Despawn();
            Program.Wait(0.1f);
            Assert.False(oven.IsCarried);
            Assert.True(oven.transform.position.z > 10.5f);
            // Reads the save back: only one moved-station entry, with the name "Cuptor", whose z
            // matches the final position.
            var saved = ProgressStore.Load().movedStations;
            Assert.Single(saved);
            Assert.True(StationLayout.TryGet(saved, "Cuptor", out _, out _, out var z, out _));
            Assert.Equal(oven.transform.position.z, z, 3);
        }
    }
}
