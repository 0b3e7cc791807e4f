/*
 * Tests player movement in a solo game: walking, sprinting, crouching and jumping on the bound
 * keys, rebinding a key, respawning after a fall out of the world, climbing ladders and swimming.
 * WalkFor measures the distance covered along z while W is held, and can hold a modifier key on
 * the simulated keyboard for the whole walk. Ladders and pools are built inside the test from a
 * trigger box collider plus a Ladder or WaterVolume component.
 */
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.UI;
using Brasatro.Game.World;
using Brasatro.Host;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Brasatro.Tests.Player
{
    /// <summary>
    /// The Engine collection keeps these tests serial with the other engine tests.
    /// </summary>
    [Collection("Engine")]
    public sealed class MotorTests : System.IDisposable
    {
        readonly NetworkObject _me = Solo.Start();

        public void Dispose() => Solo.End();

        /// <summary>
        /// Returns how far the baker moved along z while W was held; the optional key is pressed
        /// before the walk and released after, and the position is read 0.05 s after release.
        /// </summary>
        float WalkFor(float seconds, string withKey = null)
        {
            // Keyboard.current looks the key up by its control name, such as "leftShift".
            var key = withKey == null ? null : Keyboard.current[withKey];
            key?.Set(true);
            var from = _me.transform.position;
            Program.Execute("hold w " + seconds);
            key?.Set(false);
            Program.Wait(0.05f);
            return _me.transform.position.z - from.z;
        }

        [Fact]
        public void WalksSprintsCrouchesAndJumpsWithTheBoundKeys()
        {
            // On a spawn pad after "Play solo".
            Assert.True(Vector3.Distance(_me.transform.position, SpawnPoints.Get(0).position) < 0.1f);
            // In one second the baker walks 3.5 to 4.2 m, sprints 5.8 to 6.8 m with left shift,
            // and covers 1.7 to 2.4 m crouched with C.
            Assert.InRange(WalkFor(1f), 3.5f, 4.2f);
            Assert.InRange(WalkFor(1f, "leftShift"), 5.8f, 6.8f);
            Assert.InRange(WalkFor(1f, "c"), 1.7f, 2.4f);

            // A jump is above 0.4 m after 0.2 s and back under 0.01 m by 1.7 s.
            Program.Execute("press space");
            Program.Wait(0.2f);
            Assert.True(_me.transform.position.y > 0.4f);
            Program.Wait(1.5f);
            Assert.True(_me.transform.position.y < 0.01f);

            // Jump rebound to J: J jumps, space no longer does.
            SettingsStore.Edit(s => s.SetBinding(KeyBindings.Jump, "<Keyboard>/j"));
            Program.Execute("press space");
            Program.Wait(0.2f);
            Assert.True(_me.transform.position.y < 0.01f);
            Program.Execute("press j");
            Program.Wait(0.2f);
            Assert.True(_me.transform.position.y > 0.4f);
        }

        [Fact]
        public void FallingOffTheWorldRespawnsClimbsLaddersAndSwims()
        {
            var motor = _me.GetComponent<PlayerMotor>();
            // 50 m out along both x and z, the baker falls, and within two seconds it is back on
            // spawn pad 0.
            motor.TeleportTo(new Vector3(50f, 0f, 50f), Quaternion.identity);
            Program.Wait(2f);
            Assert.True(Vector3.Distance(_me.transform.position, SpawnPoints.Get(0).position) < 0.5f);

            // A ladder in front: forward climbs at the climb speed.
            var ladder = new GameObject("Scara");
            ladder.transform.position = new Vector3(0f, 2f, 0.5f);
            ladder.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 0.6f);
            ladder.GetComponent<BoxCollider>().isTrigger = true;
            ladder.AddComponent<Ladder>();
            motor.TeleportTo(new Vector3(0f, 0f, 0.3f), Quaternion.identity);
            float y = _me.transform.position.y;
            Program.Execute("hold w 0.5");
            Assert.True(motor.Climbing);
            // Half a second of forward raises the baker 0.9 to 1.2 m, about 2 m per second.
            Assert.InRange(_me.transform.position.y - y, 0.9f, 1.2f);
            // The ladder is removed so it cannot catch the baker during the swim part.
            Object.Destroy(ladder);

            // In water the baker sinks slowly and space swims up, by SwimRules.
            var pool = new GameObject("Bazin");
            pool.transform.position = new Vector3(30f, -3f, 10f);
            pool.AddComponent<BoxCollider>().size = new Vector3(6f, 6f, 6f);
            pool.GetComponent<BoxCollider>().isTrigger = true;
            pool.AddComponent<WaterVolume>();
            motor.TeleportTo(new Vector3(30f, -2f, 10f), Quaternion.identity);
            Program.Wait(1f);
            Assert.True(motor.Swimming);
            // How far the baker sank below its start in one second: between 0.5 and 1.6 m.
            float sunk = -2f - _me.transform.position.y;
            Assert.InRange(sunk, 0.5f, 1.6f);
            y = _me.transform.position.y;
            // Holding space raises the baker in the water.
            Program.Execute("hold space 0.5");
            Assert.True(_me.transform.position.y > y);
        }
    }
}
