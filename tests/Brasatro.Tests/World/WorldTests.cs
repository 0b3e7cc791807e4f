using System;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Customers;
using Brasatro.Game.Stations;
using Brasatro.Game.World;
using Brasatro.Host;
using Brasatro.Tests.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.World
{
    /// <summary>The street door, the sash window and the wall clock of the host's Bakery scene.</summary>
    [Collection("Engine")]
    public sealed class WorldTests : IDisposable
    {
        readonly NetworkObject _me = Solo.Start();

        public void Dispose() => Solo.End();

        static ProximityDoor Door => UnityEngine.Object.FindFirstObjectByType<ProximityDoor>();
        static Collider Panel => GameObject.Find("Canat").GetComponent<Collider>();
        static float Yaw(string name) => Mathf.DeltaAngle(0f, GameObject.Find(name).transform.localRotation.eulerAngles.y);

        [Fact]
        public void TheStreetDoorOpensForABakerWalkingThroughAndForACustomerAndShutsBehindThem()
        {
            Assert.Equal(0f, Door.Open01);
            Assert.True(Panel.enabled);

            // Walking at the shut door from the shop: it opens in time and the baker walks out onto the street.
            _me.GetComponent<Brasatro.Game.Player.PlayerMotor>().TeleportTo(WorldScene.DoorPosition + new Vector3(0f, 0f, 4f), Quaternion.Euler(0f, 180f, 0f));
            Program.Execute("hold w 1");
            Assert.True(Door.Open01 > 0.8f);
            Assert.False(Panel.enabled);
            Assert.InRange(Yaw("anim_door"), -95f, -75f);
            Program.Execute("hold w 0.6");
            Assert.True(_me.transform.position.z < WorldScene.DoorPosition.z - 1.5f);

            // Gone: it swings shut and blocks the way again.
            _me.GetComponent<Brasatro.Game.Player.PlayerMotor>().TeleportTo(Vector3.zero, Quaternion.identity);
            Program.Wait(1.5f);
            Assert.True(Door.Open01 < 0.02f);
            Assert.True(Panel.enabled);
            Assert.InRange(Yaw("anim_door"), -2f, 0.01f);

            // A customer coming in from the street opens it, and it shuts once the customer is in the shop.
            UnityEngine.Object.FindFirstObjectByType<ShopShelf>().Slots.ServerPut(DoughState.Baked, false);
            Assert.True(CustomerSpawner.Instance.ServerSend());
            Program.Wait(0.6f);
            Assert.True(Door.Open01 > 0.8f);
            Program.Wait(3f);
            Assert.True(Customer.All.Single().transform.position.z > WorldScene.DoorPosition.z + 2.5f);
            Assert.True(Door.Open01 < 0.1f);
        }

        [Fact]
        public void TheWallClockShowsTheMachinesTimeAndTheWindowOpensAndShutsWithE()
        {
            var now = DateTime.Now;
            Program.Wait(0.05f);
            float min = now.Minute + now.Second / 60f;
            Assert.InRange(Mathf.DeltaAngle(min * 6f, GameObject.Find("anim_minute").transform.localRotation.eulerAngles.z), -0.5f, 0.5f);
            Assert.InRange(Mathf.DeltaAngle((now.Hour % 12 + min / 60f) * 30f, GameObject.Find("anim_hour").transform.localRotation.eulerAngles.z), -0.1f, 0.1f);
            Assert.InRange(Mathf.DeltaAngle((now.Second + now.Millisecond / 1000f) * 6f, GameObject.Find("anim_second").transform.localRotation.eulerAngles.z), -0.01f, 6f);

            // At the window, E opens both sashes outward, and E again shuts them.
            Solo.Stand(_me, new Vector3(WorldScene.WindowPosition.x, 0f, WorldScene.WindowPosition.z - 1.2f), 0f);
            var window = UnityEngine.Object.FindFirstObjectByType<WindowSash>();
            Program.Execute("press e");
            Assert.True(window.IsOpen);
            Program.Wait(1.2f);
            Assert.InRange(Yaw("anim_sashL"), 68f, 70.01f);
            Assert.InRange(Yaw("anim_sashR"), -70.01f, -68f);
            Program.Execute("press e");
            Assert.False(window.IsOpen);
            Program.Wait(1.2f);
            Assert.InRange(Yaw("anim_sashL"), -0.01f, 2f);
            Assert.InRange(Yaw("anim_sashR"), -2f, 0.01f);
        }
    }
}
