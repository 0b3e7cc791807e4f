/*
 * Tests the baker's hands: picking up, switching slots, placing, throwing, using stations, reject
 * marking, knocking placed items off, one holder per item, trays and the loose dough limit. Each
 * test starts a fresh solo game, then mixes player input sent through Program.Execute with direct
 * server calls such as ServerGive, RequestPickUp and ItemRegistry.ServerSpawnDough that set up
 * items. It asserts on NetworkItem state and on the PlayerHands hint. Bench is a station built by
 * the test that records every ServerUse call, so calls from presses and from holds can be counted.
 */
using System.Collections.Generic;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Brasatro.Host;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Player
{
    /// <summary>
    /// Test classes in the Engine collection run one after another in xUnit, never in parallel,
    /// which matters because they share one running game.
    /// </summary>
    [Collection("Engine")]
    public sealed class HandsTests : System.IDisposable
    {
        readonly NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        /// <summary>
        /// The scene's jug, the first NetworkItem flagged IsJug; First throws if there is none.
        /// </summary>
        static NetworkItem Jug => Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None).First(i => i.IsJug);

        public void Dispose() => Solo.End();

        /// <summary>A station that writes down every ServerUse it gets.</summary>
        sealed class Bench : Station
        {
            /// <summary>
            /// Setting Hold switches WantsHold at run time, so one bench covers both the press-only
            /// path and the every-frame path.
            /// </summary>
            public bool Hold;
            /// <summary>
            /// One entry per ServerUse call, holding its held flag, in call order.
            /// </summary>
            public readonly List<bool> Calls = new List<bool>();
            public override bool WantsHold => Hold;
            public override string Hint(PlayerHands hands, DoughState? held) => "bench";
            public override void ServerUse(PlayerHands hands, bool held, float dt) => Calls.Add(held);
        }

        [Fact]
        public void PicksUpSwitchesSlotsPlacesWithQAndThrows()
        {
            var jug = Jug;
            // The baker stands 0.8 m before the jug and a table-top's height below it, looking 38
            // degrees down, so the jug is in aim.
            Solo.Stand(_me, jug.transform.position + new Vector3(0f, -PlayerScene.TableTop, -0.8f), 38f);
            Program.Execute("press e");
            Assert.Equal(jug, Hands.ActiveItem);
            // The holder id is the local client's, which for the solo host is 0.
            Assert.Equal(NetworkManager.Singleton.LocalClientId, jug.HolderId.Value);

            // Slot 2 is empty, so nothing is active there; scrolling one step brings the jug's
            // slot back.
            Program.Execute("press 2");
            Assert.Null(Hands.ActiveItem);
            Program.Execute("scroll 1");
            Assert.Equal(jug, Hands.ActiveItem);

            // The ghost shows it fits on the table; Q puts it there.
            Program.Wait(0.05f);
            Assert.Equal(PlaceRules.Hint, Hands.Hint);
            Assert.True(GameObject.Find("Fantoma (pus)").activeSelf);
            Program.Execute("press q");
            Assert.True(jug.IsPlaced && !jug.IsHeld);
            // The jug rests within a centimetre of the table top.
            Assert.InRange(jug.transform.position.y, PlayerScene.TableTop - 0.01f, PlayerScene.TableTop + 0.01f);

            // A tap throws nothing; holding longer throws harder.
            Program.Execute("press e");
            Program.Execute("hold f 0.1");
            Assert.Equal(jug, Hands.ActiveItem);
            Program.Execute("hold f 0.4");
            float soft = jug.GetComponent<Rigidbody>().linearVelocity.magnitude;
            Assert.Null(Hands.ActiveItem);
            // After the jug comes to rest it is taken back directly, and a full second of charge
            // must throw it more than 3 units per second faster than the soft throw.
            Program.Wait(2f);
            Hands.RequestPickUp(jug);
            Program.Execute("hold f 1");
            Assert.True(jug.GetComponent<Rigidbody>().linearVelocity.magnitude > soft + 3f);
        }

        [Fact]
        public void AStationShowsItsHintAndGetsOneUsePerPressAndEveryFrameOfAHold()
        {
            // The sink: with the empty jug in hand it offers to fill it, and a press does.
            var jug = Jug;
            Hands.RequestPickUp(jug);
            Solo.Stand(_me, PlayerScene.SinkPosition + new Vector3(0f, 0f, -1f), 30f);
            Assert.Equal(StationHints.FillJug + PlaceRules.HintSuffix, Hands.Hint);
            Program.Execute("press e");
            Assert.True(jug.Water.Value);

            // A bench made at run time needs a NetworkObject to spawn and a collider to be aimed
            // at; it is placed 2 m to the side of the sink.
            var go = new GameObject("Banc", typeof(NetworkObject), typeof(BoxCollider), typeof(Bench));
            go.transform.position = PlayerScene.SinkPosition + new Vector3(2f, 0.5f, 0f);
            go.GetComponent<NetworkObject>().Spawn();
            var bench = go.GetComponent<Bench>();
            // The teleport keeps the earlier 30-degree look, so the bench 1 m ahead is in aim.
            _me.GetComponent<PlayerMotor>().TeleportTo(go.transform.position + new Vector3(0f, -0.5f, -1f), Quaternion.identity);
            Program.Wait(0.05f);
            Assert.Equal("bench", Hands.Hint);

            // While WantsHold is false, a half-second hold still gives a single call, with held
            // false.
            Program.Execute("hold e 0.5");
            Assert.Equal(new[] { false }, bench.Calls);

            bench.Calls.Clear();
            bench.Hold = true;
            Program.Execute("hold e 0.5");
            Assert.False(bench.Calls[0]);
            // With WantsHold on, the press call comes first, followed by held calls; 28 to 31 of
            // them over 0.5 s fits about one call per frame at roughly 60 frames per second.
            Assert.InRange(bench.Calls.Count(h => h), 28, 31);
            Assert.Equal(1, bench.Calls.Count(h => !h));
        }

        [Fact]
        public void BreadOnTheFloorIsARejectAndAHardKnockTakesAPlacedItemOff()
        {
            // One baguette falls to the floor and one onto the table; once they have settled, only
            // the floor one is a reject.
            var floor = ItemRegistry.ServerSpawnDough(DoughState.Baked, new Vector3(0f, 1f, 6f));
            var table = ItemRegistry.ServerSpawnDough(DoughState.Baked, PlayerScene.TablePosition + Vector3.up * 1.3f);
            Program.Wait(1.5f);
            Assert.True(floor.Reject.Value);
            Assert.False(table.Reject.Value);

            // A kneaded piece is placed on the table and a second one is dropped from 2 m onto it;
            // the hit takes the placed piece off.
            var placed = ItemRegistry.ServerSpawnDough(DoughState.Kneaded, Vector3.zero);
            placed.ServerPlace(PlayerScene.TablePosition + new Vector3(0.5f, PlayerScene.TableTop, 0.2f), Quaternion.identity);
            var falling = ItemRegistry.ServerSpawnDough(DoughState.Kneaded, placed.transform.position + Vector3.up * 2f);
            Program.Wait(1f);
            Assert.False(placed.IsPlaced);
        }

        [Fact]
        public void FullHandsTakeNothingOneItemHasOneHolderAndALeaverDropsAll()
        {
            // Fills every slot with flour; once no slot is free, ServerGive returns false and
            // gives nothing.
            for (int i = 0; i < Inventory<NetworkItem>.Slots; i++) Assert.True(Hands.ServerGive(DoughState.Flour));
            Assert.False(Hands.HasFreeSlot);
            Assert.False(Hands.ServerGive(DoughState.Flour));

            // Another baker can't take what this one holds; the host's id 0 isn't "nobody".
            var other = Object.Instantiate(_me);
            other.SpawnAsPlayerObject(5);
            var otherHands = other.GetComponent<PlayerHands>();
            // Slot 1 holds the first flour given above.
            Program.Execute("press 1");
            var mine = Hands.ActiveItem;
            otherHands.RequestPickUp(mine);
            Assert.Null(otherHands.ActiveItem);
            Assert.Equal(0ul, mine.HolderId.Value);

            var jug = Jug;
            Assert.False(jug.IsHeld);
            // The free jug goes to client 5; when that player despawns, the jug is released and
            // client 5 has no hands in the lookup.
            otherHands.RequestPickUp(jug);
            Assert.Equal(5ul, jug.HolderId.Value);
            other.Despawn();
            Assert.False(jug.IsHeld);
            Assert.Null(PlayerHands.ForClient(5));
        }

        [Fact]
        public void ATrayInHandTakesLooseDoughAndScattersItWhenThrown()
        {
            var tray = Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None).First(i => i.IsTray);
            Hands.RequestPickUp(tray);
            var lump = ItemRegistry.ServerSpawnDough(DoughState.Kneaded, new Vector3(0f, 0f, 3f));
            // With the tray active, picking up loose dough puts it in the tray instead of a slot,
            // and the tray stays the active item.
            Hands.RequestPickUp(lump);
            Assert.Equal(1, tray.Contents.Count);
            Assert.Equal(tray, Hands.ActiveItem);

            // Throwing the tray empties it, and afterwards exactly one loose kneaded piece exists.
            Program.Execute("hold f 0.5");
            Program.Wait(0.1f);
            Assert.Equal(0, tray.Contents.Count);
            Assert.Single(Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None), i => i.IsDough && i.Dough.Value == DoughState.Kneaded);
        }

        [Fact]
        public void LooseDoughPastTheLimitIsCulledOldestFirst()
        {
            // The first piece spawns and a second passes before the others, so it is the oldest.
            var first = ItemRegistry.ServerSpawnDough(DoughState.Dough, new Vector3(0f, 0.5f, 8f));
            Program.Wait(1f);
            // Spawns MaxLooseDough more in rows of six starting at z 10, going one over the limit;
            // for example i = 7 gives x = -2, z = 11.
            for (int i = 0; i < ItemLimits.MaxLooseDough; i++)
                ItemRegistry.ServerSpawnDough(DoughState.Dough, new Vector3(i % 6 - 3f, 0.5f, 10f + i / 6));
            Program.Wait(0.1f);
            // Unity's == reports a destroyed object as null, so this shows the oldest was culled
            // while the count stayed at the limit.
            Assert.True(first == null);
            Assert.Equal(ItemLimits.MaxLooseDough, Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None).Count(i => i.IsDough));
        }
    }
}
