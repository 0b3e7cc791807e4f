/*
 * Exercises each hand station of the bakery scene as a player would: flour sack and silo, sifter,
 * sink, mixer (KneadTable), proofer, oven, bin and water hose. Each test starts a solo game, puts
 * dough in hand with Give, stands before a station with Face, and presses or holds E through
 * Program.Execute; then it checks the station's networked state, the held dough and the hint.
 * Bakery sets the level and owned upgrades through ServerUseProgress, which is how tests reach
 * rules that depend on level or on upgrades. WaterSupply.Set cuts the water, and Dispose clears
 * any cut before ending the game.
 */
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Brasatro.Host;
using Brasatro.Tests.Player;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Stations
{
    /// <summary>The hand stations of the Bakery scene, used as a player uses them: stand in front,
    /// press or hold E.</summary>
    [Collection("Engine")]
    public sealed class HandStationsTests : System.IDisposable
    {
        readonly NetworkObject _me = Solo.Start();
        PlayerHands Hands => _me.GetComponent<PlayerHands>();
        /// <summary>
        /// The dough state of the active item, or null when nothing is held or the item is not
        /// dough, such as the jug.
        /// </summary>
        DoughState? Held => Hands.ActiveItem != null && Hands.ActiveItem.IsDough ? Hands.ActiveItem.Dough.Value : null;
        /// <summary>
        /// The first object of this type in the scene, or null if there is none.
        /// </summary>
        static T At<T>() where T : Object => Object.FindFirstObjectByType<T>();
        static NetworkItem Jug => Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None).First(i => i.IsJug);

        public void Dispose()
        {
            // Lifts any water cut a test made, before the game goes.
            WaterSupply.Clear();
            Solo.End();
        }

        /// <summary>
        /// Stand sends a relative look command (30 degrees is -300, and Deliver's "look 0 300"
        /// undoes it), so only the first Face tilts 35 degrees down and later calls add 0.
        /// </summary>
        bool _looking;

        /// <summary>Stands a step in front of the station, looking down at it.</summary>
        void Face(Vector3 station)
        {
            // 1.2 m before the station on -z, facing +z toward it.
            Solo.Stand(_me, station + new Vector3(0f, 0f, -1.2f), _looking ? 0f : 35f);
            _looking = true;
        }

        /// <summary>A new piece of this dough in hand, as the hint shows it a frame later.</summary>
        void Give(DoughState state)
        {
            Hands.ServerGive(state);
            Program.Wait(0.05f);
        }

        /// <summary>The bakery at this level, owning these upgrades.</summary>
        static void Bakery(int level, params UpgradeId[] owned)
        {
            var progress = new BakeryProgress { level = level };
            // Upgrades are stored by their enum names.
            foreach (var id in owned) progress.upgrades.Add(id.ToString());
            // Applied to the running manager, so the stations change straight away.
            ShiftManager.Instance.ServerUseProgress(progress);
            Program.Wait(0.05f);
        }

        [Fact]
        public void FlourFromTheSackUnlimitedThenCountedAndRefilledAndFromTheSilo()
        {
            var sack = At<FlourSack>();
            Face(StationsScene.SackPosition);
            Assert.Equal(StationHints.TakeFlour, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.Flour, Held);
            // At level 1 a draw does not use up portions: the sack stays at StartPortions.
            Assert.Equal(FlourStock.StartPortions, sack.Portions.Value);

            // From level 2 the sack counts its portions: one draw leaves 7.
            Bakery(2);
            // Slot 2 is free for the second flour, since slot 1 still holds the first.
            Program.Execute("press 2");
            Program.Execute("press e");
            Assert.Equal(DoughState.Flour, Held);
            Assert.Equal(7, sack.Portions.Value);

            // Drawn empty it gives nothing; a delivered sack empties into it.
            sack.Portions.Value = 0;
            Program.Execute("press 3");
            Assert.Equal(FlourStock.Empty, Hands.Hint);
            Program.Execute("press e");
            Assert.Null(Hands.ActiveItem);
            // A delivered sack built at run time from a NetworkItem and a FlourBagItem; carried to
            // the sack, E refills it to StartPortions and the bag is destroyed, which Unity's ==
            // shows as null.
            var bag = new GameObject("Sac livrat", typeof(NetworkObject), typeof(Rigidbody), typeof(BoxCollider), typeof(NetworkItem), typeof(FlourBagItem));
            bag.GetComponent<NetworkObject>().Spawn();
            Hands.RequestPickUp(bag.GetComponent<NetworkItem>());
            Program.Wait(0.05f);
            Assert.StartsWith(FlourStock.Refill, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(FlourStock.StartPortions, sack.Portions.Value);
            Assert.True(bag == null);

            var silo = At<Silo>();
            // Half a metre further back than the other stations; after one draw the silo level
            // reads 19.
            Face(StationsScene.SiloPosition + new Vector3(0f, 0f, -0.5f));
            Program.Execute("press e");
            Assert.Equal(DoughState.Flour, Held);
            Assert.Equal(19f, silo.Level.Value);
        }

        [Fact]
        public void FlourIsSiftedByHoldingAndTheBowlRefusesItUnsifted()
        {
            // Unsifted flour at the mixer: the hint says to sift first and E leaves the bowl
            // empty.
            Give(DoughState.Flour);
            Face(StationsScene.MixerPosition);
            Assert.StartsWith(StationHints.SiftFirst, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(BowlState.Empty, At<KneadTable>().Bowl);

            var sifter = At<Sifter>();
            Face(StationsScene.SifterPosition);
            Assert.StartsWith(Sifter.Load, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(SifterState.Loaded, sifter.Current);
            Assert.Null(Hands.ActiveItem);
            // 3.2 s of holding, just over the 3 s the recipe gives, finishes the sifting; taking
            // the flour out resets the state and the progress to 0.
            Program.Execute("hold e 3.2");
            Assert.Equal(SifterState.Done, sifter.Current);
            Assert.Equal(Sifter.TakeSifted, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.SiftedFlour, Held);
            Assert.Equal(SifterState.Empty, sifter.Current);
            Assert.Equal(0f, sifter.Progress.Value);
        }

        [Fact]
        public void ASiftingHoldThatStopsStopsTheCrankAndOnlyFlourGoesIn()
        {
            var sifter = At<Sifter>();
            // The sifter refuses kneaded dough and stays empty.
            Give(DoughState.Kneaded);
            Face(StationsScene.SifterPosition);
            Program.Execute("press e");
            Assert.Equal(SifterState.Empty, sifter.Current);
            Program.Execute("press 2");
            Give(DoughState.Flour);
            Program.Execute("press e");
            // 1.5 s of cranking, then HoldTimeout for the sifter to notice the hold has stopped:
            // progress is 0.5 to 0.6, and two more idle seconds leave it as it was.
            Program.Execute("hold e 1.5");
            Program.Wait(KneadProgress.HoldTimeout);
            float half = sifter.Progress.Value;
            Assert.InRange(half, 0.5f, 0.6f);
            Program.Wait(2f);
            Assert.Equal(half, sifter.Progress.Value);
            // A second flour doesn't go into a loaded sifter.
            Program.Execute("press 3");
            Give(DoughState.Flour);
            // Progress was kept, so 1.7 s of holding finishes the rest.
            Program.Execute("hold e 1.7");
            Assert.Equal(SifterState.Done, sifter.Current);
            Assert.Equal(DoughState.Flour, Held);
        }

        [Fact]
        public void TheSinkFillsAJugOnlyWhileTheWaterFlows()
        {
            var jug = Jug;
            Hands.RequestPickUp(jug);
            Face(PlayerScene.SinkPosition);
            // Set(this, true) cuts the water: the sink shows its no-water hint and E leaves the
            // jug empty; once the cut is lifted, the next press fills it.
            WaterSupply.Set(this, true);
            Program.Wait(0.05f);
            Assert.StartsWith(WaterSupply.NoWaterHint, Hands.Hint);
            Program.Execute("press e");
            Assert.False(jug.Water.Value);
            WaterSupply.Set(this, false);
            Program.Execute("press e");
            Assert.True(jug.Water.Value);
        }

        [Fact]
        public void SiftedFlourAndJugWaterMixAndAreKneadedByHolding()
        {
            var mixer = At<KneadTable>();
            Give(DoughState.SiftedFlour);
            Face(StationsScene.MixerPosition);
            Assert.StartsWith(StationHints.PourFlour, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(BowlState.Flour, mixer.Bowl);

            var jug = Jug;
            // The jug's water is set directly rather than filled at the sink.
            jug.Water.Value = true;
            Program.Execute("press 2");
            Hands.RequestPickUp(jug);
            Program.Wait(0.05f);
            Assert.StartsWith(StationHints.PourWater, Hands.Hint);
            // Pouring turns the bowl to Mix and empties the jug.
            Program.Execute("press e");
            Assert.Equal(BowlState.Mix, mixer.Bowl);
            Assert.False(jug.Water.Value);

            // 3.2 s of holding kneads, just over the 3 s the recipe gives.
            Program.Execute("hold e 3.2");
            Assert.Equal(BowlState.Kneaded, mixer.Bowl);
            // The dough comes out only into an empty hand.
            Program.Execute("press e");
            Assert.Equal(jug, Hands.ActiveItem);
            // Slot 1 is free again, since its sifted flour was poured out.
            Program.Execute("press 1");
            Assert.Equal(StationHints.TakeDough, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.Kneaded, Held);
            Assert.Equal(BowlState.Empty, mixer.Bowl);
        }

        [Fact]
        public void KneadingStopsWhenLetGoAndTheFasterMixerKneadsInTwoSeconds()
        {
            var mixer = At<KneadTable>();
            var jug = Jug;
            Face(StationsScene.MixerPosition);
            Give(DoughState.SiftedFlour);
            Program.Execute("press e");
            Hands.RequestPickUp(jug);
            jug.Water.Value = true;
            Program.Execute("press e");
            // 1.8 s of kneading, then 3 s idle, leaves the bowl at Mix; progress is kept, so 1.2 s
            // more makes up the 3 s.
            Program.Execute("hold e 1.8");
            Program.Wait(3f);
            Assert.Equal(BowlState.Mix, mixer.Bowl);
            Program.Execute("hold e 1.2");
            Assert.Equal(BowlState.Kneaded, mixer.Bowl);
            // Slot 2 takes the kneaded dough, which is then destroyed; the jug stays in slot 1 for
            // the next round.
            Program.Execute("press 2");
            Program.Execute("press e");
            Hands.ServerDestroyActive();

            // With FastMixer, 2.1 s of holding is enough; pouring water comes from slot 1's jug,
            // set full by hand.
            Bakery(1, UpgradeId.FastMixer);
            Give(DoughState.SiftedFlour);
            Program.Execute("press e");
            Program.Execute("press 1");
            jug.Water.Value = true;
            Program.Execute("press e");
            Program.Execute("hold e 2.1");
            Assert.Equal(BowlState.Kneaded, mixer.Bowl);
        }

        [Fact]
        public void DoughProofsInTheProoferAndOverProofsWhenLeftTooLong()
        {
            // At level 2, kneaded dough in the proofer is ready after 10.1 s and comes out
            // Proofed.
            Bakery(2);
            var proofer = At<Proofer>();
            Face(StationsScene.ProoferPosition);
            Give(DoughState.Kneaded);
            Assert.StartsWith(Proofer.Put, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(1, proofer.Count.Value);
            Program.Wait(10.1f);
            Assert.Equal(1, proofer.ReadyCount.Value);
            Assert.Equal(Proofer.Take, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.Proofed, Held);

            Program.Execute("press 2");
            Give(DoughState.Kneaded);
            Program.Execute("press e");
            // Left 25.1 s, the dough over-proofs; taken into free slot 3 it is OverProofed and the
            // proofer is empty.
            Program.Wait(25.1f);
            Assert.True(proofer.Over.Value);
            Program.Execute("press 3");
            Program.Execute("press e");
            Assert.Equal(DoughState.OverProofed, Held);
            Assert.Equal(0, proofer.Count.Value);
        }

        [Fact]
        public void TheProoferHoldsFourOrEightWithTheBiggerProoferAndOnlyProofableDough()
        {
            var proofer = At<Proofer>();
            Face(StationsScene.ProoferPosition);
            // Baked bread is refused and the proofer stays empty.
            Give(DoughState.Baked);
            Program.Execute("press e");
            Assert.Equal(0, proofer.Count.Value);
            Hands.ServerDestroyActive();
            // One pass without upgrades (capacity 4) and one with SecondProofer (capacity 8), each
            // offering one piece more than fits, alternating kneaded and raw croissant dough.
            foreach (var (owned, cap) in new[] { (new UpgradeId[0], 4), (new[] { UpgradeId.SecondProofer }, 8) })
            {
                Bakery(2, owned);
                Assert.Equal(cap, proofer.Capacity);
                // Counting starts from what is already inside, so on the second pass the 4 kept
                // from the first stay in and 5 more are offered for the 4 free places.
                for (int i = proofer.Count.Value; i < cap + 1; i++)
                {
                    Give(i % 2 == 0 ? DoughState.Kneaded : DoughState.CroissantRaw);
                    Program.Execute("press e");
                }
                Assert.Equal(cap, proofer.Count.Value);
                Assert.Equal(Proofer.Full, Hands.Hint);
                Hands.ServerDestroyActive();
            }
        }

        [Fact]
        public void TheOvenBakesBurnsCatchesFireAndBakesUnproofedDoughHardFromLevelTwo()
        {
            var oven = At<Oven>();
            Face(StationsScene.OvenPosition);
            Give(DoughState.Kneaded);
            Assert.StartsWith(StationHints.OvenIn, Hands.Hint);
            Program.Execute("press e");
            Assert.True(oven.Hot.Value);
            // Kneaded dough at level 1 is still Kneaded at 7.9 s and Baked by 8.1 s, the 8 s of
            // the recipe; the oven is hot while baking and cool once emptied.
            Program.Wait(7.9f);
            Assert.Equal(DoughState.Kneaded, oven.Inside.Value);
            Program.Wait(0.2f);
            Assert.Equal(DoughState.Baked, oven.Inside.Value);
            Program.Execute("press e");
            Assert.Equal(DoughState.Baked, Held);
            Assert.False(oven.Hot.Value);

            Program.Execute("press 2");
            Give(DoughState.Kneaded);
            Program.Execute("press e");
            // Left 16 s, the dough is Burnt; 8 s more and the oven is on fire.
            Program.Wait(16f);
            Assert.Equal(DoughState.Burnt, oven.Inside.Value);
            Assert.False(oven.OnFire.Value);
            Program.Wait(8f);
            Assert.True(oven.OnFire.Value);
            // Busy: more dough stays in hand; a full hand takes nothing out.
            Program.Execute("press 1");
            Assert.Equal(MoveRules.LookHint(StationHints.FreeHand, false), Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.Baked, Held);
            Program.Execute("press 3");
            Program.Execute("press e");
            Assert.Equal(DoughState.Burnt, Held);
            Assert.False(oven.OnFire.Value);

            Hands.ServerDestroyActive();
            // At level 2, kneaded dough that was not proofed comes out Hard after 8.1 s.
            Bakery(2);
            Give(DoughState.Kneaded);
            Program.Execute("press e");
            Program.Wait(8.1f);
            Program.Execute("press e");
            Assert.Equal(DoughState.Hard, Held);
        }

        [Fact]
        public void RuinedAndRejectBreadGoesInTheBinGoodBreadDoesNot()
        {
            Face(StationsScene.BinPosition);
            Give(DoughState.Baked);
            // Good baked bread gets no bin hint and stays in hand; once marked a reject it shows
            // the bin hint and E throws it away.
            Assert.Null(Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.Baked, Held);
            Hands.ActiveItem.Reject.Value = true;
            Program.Wait(0.05f);
            Assert.Equal(Rejects.BinHint, Hands.Hint);
            Program.Execute("press e");
            Assert.Null(Hands.ActiveItem);
            // Burnt and Hard pieces go in the bin too.
            foreach (var ruined in new[] { DoughState.Burnt, DoughState.Hard })
            {
                Give(ruined);
                Program.Execute("press e");
                Assert.Null(Hands.ActiveItem);
            }
            // Dropped in through the lid.
            var dropped = ItemRegistry.ServerSpawnDough(DoughState.OverProofed, StationsScene.BinPosition + Vector3.up * 1.6f);
            Program.Wait(1f);
            Assert.True(dropped == null);
        }

        [Fact]
        public void TheHoseComesWithTheUpgradeFillsTheBowlAndRipsPulledTooFar()
        {
            var hose = At<WaterHose>();
            Face(StationsScene.HosePosition);
            // Before the upgrade the hose has no nozzle and offers nothing; buying WaterHose
            // through Bakery creates the nozzle, which E takes.
            Assert.Null(hose.NozzleItem);
            Assert.Null(Hands.Hint);
            Bakery(1, UpgradeId.WaterHose);
            var nozzle = hose.NozzleItem;
            Assert.NotNull(nozzle);
            Assert.Equal(HoseRules.TakeHose, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(nozzle, Hands.ActiveItem);

            var mixer = At<KneadTable>();
            Face(StationsScene.MixerPosition);
            // Fill(0) is the hint at the start, with the bowl still empty.
            Assert.Equal(HoseRules.Fill(0f), Hands.Hint);
            // Dry while the supply is clogged: only air.
            WaterSupply.Set(this, true);
            Program.Execute("hold e 1");
            // With the water cut, a one-second hold only leaves the hose dry and the bowl empty.
            Assert.True(hose.Dry.Value);
            Assert.Equal(BowlState.Empty, mixer.Bowl);
            WaterSupply.Set(this, false);
            Program.Execute("hold e 1");
            Assert.True(hose.Spraying.Value);
            // After 1 s of spraying, the hint's text before '·' matches Fill(0.5); 1.1 s more, 2.1
            // s in all, fills the bowl to Water.
            Assert.StartsWith(HoseRules.Fill(0.5f).Split('·')[0], Hands.Hint);
            Program.Execute("hold e 1.1");
            Assert.Equal(BowlState.Water, mixer.Bowl);
            Assert.Equal(HoseRules.BowlEnough, Hands.Hint);
            Program.Wait(0.3f);
            // Spraying stops within 0.3 s of letting go.
            Assert.False(hose.Spraying.Value);

            // Past its length it pulls the baker back; past the rip length it tears away.
            var reel = StationsScene.HosePosition;
            _me.GetComponent<PlayerMotor>().TeleportTo(reel + new Vector3(10f, 0f, 0f), Quaternion.identity);
            Program.Wait(0.5f);
            Assert.InRange(Vector3.Distance(_me.transform.position, reel), 8.9f, 9.5f);
            Assert.Equal(nozzle, Hands.ActiveItem);
            _me.GetComponent<PlayerMotor>().TeleportTo(reel + new Vector3(11.5f, 0f, 0f), Quaternion.identity);
            Program.Wait(0.1f);
            Assert.False(nozzle.IsHeld);
            Assert.Null(Hands.ActiveItem);
            Assert.True(Vector3.Distance(nozzle.transform.position, reel) < 1.5f);
        }
    }
}
