/*
 * Drives the line in a solo game through the player's own actions: Face teleports the baker and
 * aims the view with look commands, Press and StartLine aim and press E, and WaitFor runs frames
 * in quarter-second steps until a condition holds. Results are read from hints, machine board
 * cards, the console's lamps and screen, the oven display and the dough in the line's floor area.
 * Server calls set progress, break machines or spawn pieces directly. LineMachine.RandomFaults is
 * static and shared, so tests that switch it off restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Line;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Host;
using Brasatro.Tests.Player;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Brasatro.Tests.Line
{
    /// <summary>The production line in the Bakery scene, played solo: the console, the line from flour to
    /// boxes, the conveyor oven's panel, faults and repairs, the rotary oven and a box at the counter.</summary>
    [Collection("Engine")]
    public sealed class LineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets a fresh solo game, ended in
        /// Dispose.
        /// </summary>
        public LineTests() => Solo.Start();
        static NetworkObject Me => NetworkManager.Singleton.LocalClient.PlayerObject;
        static PlayerHands Hands => Me.GetComponent<PlayerHands>();
        static ShiftManager Shift => ShiftManager.Instance;
        static LineController Console => LineController.Instance;
        static T Machine<T>() where T : Component => Object.FindFirstObjectByType<T>();
        static BeltOven Oven => Machine<BeltOven>();
        static string OvenDisplay => Oven.transform.Find("Panou/Ecran").GetComponent<TMP_Text>().text;
        /// <summary>
        /// The text of the object named Comanda; the tests look in it for the reject count.
        /// </summary>
        static string Board => GameObject.Find("Comanda").GetComponent<TMP_Text>().text;

        public void Dispose() => Solo.End();

        /// <summary>Stands the baker at <paramref name="stand"/> looking at <paramref name="target"/>.</summary>
        void Face(Vector3 stand, Vector3 target)
        {
            // Only the horizontal direction sets the body's rotation, so the baker stays upright
            // whatever the target's height.
            var flat = target - stand;
            flat.y = 0f;
            Me.GetComponent<PlayerMotor>().TeleportTo(stand, Quaternion.LookRotation(flat));
            // Degrees to look down: the drop from 1.65 above the standing point to the target,
            // over the flat distance. On the floor 1.2 from a target 0.8 high this gives
            // atan2(0.85, 1.2) ≈ 35.3°.
            float down = Mathf.Atan2(stand.y + 1.65f - target.y, flat.magnitude) * Mathf.Rad2Deg;
            Program.Execute("look 0 2000");   // as far up as the head goes (85°), then down to the target
            // From the top limit it turns down 85 plus that angle, ending that angle below level;
            // 35.3° gives -1203.
            Program.Execute("look 0 " + (-(85f + down) * 10f).ToString(CultureInfo.InvariantCulture));
            // A few frames pass so the new pose is in place before callers read hints.
            Program.Wait(0.05f);
        }

        /// <summary>In front of a line machine, on its local +x side, looking at its body.</summary>
        void Face(LineMachine m) => Face(m.transform.TransformPoint(new Vector3(1.6f, 0f, 0f)), m.transform.TransformPoint(new Vector3(0f, 0.2f, 0f)));

        /// <summary>In front of a panel's button (the panel faces its oven's local +x).</summary>
        void Face(OvenControl c)
        {
            // 1.1 out along the panel parent's right axis, then dropped to floor height.
            var stand = c.transform.position + c.transform.parent.right * 1.1f;
            stand.y = 0f;
            Face(stand, c.transform.position);
        }

        /// <summary>
        /// First fails the test if the oven has no control of that kind.
        /// </summary>
        static OvenControl Control(Component oven, OvenControlKind kind) =>
            oven.GetComponentsInChildren<OvenControl>().First(c => c.Kind == kind);

        void Press(OvenControl c, int times = 1)
        {
            Face(c);
            for (int i = 0; i < times; i++) Program.Execute("press e");
        }

        /// <summary>
        /// The console press toggles, so the same call stops a running line, as the first test
        /// uses.
        /// </summary>
        void StartLine()
        {
            Face(new Vector3(-13f, 0f, -15.3f), LineScene.ConsolePosition + Vector3.up * 0.8f);
            Program.Execute("press e");
        }

        /// <summary>Runs frames until the condition holds, for at most that long.</summary>
        static bool WaitFor(Func<bool> done, float seconds)
        {
            // Polls every 0.25 s and checks once more after the loop, so a condition reached on
            // the last step still counts; a 10 s limit allows at most 40 waits.
            for (float t = 0f; t < seconds && !done(); t += 0.25f) Program.Wait(0.25f);
            return done();
        }

        static MachineStatus Card(string name) => MachineBoard.All.First(s => s.Name == name);

        static Lamp Lamp(string name) => Console.transform.Find(name).GetComponent<Lamp>();

        /// <summary>The pieces lying or riding on the line's floor area.</summary>
        static NetworkItem[] LineItems => Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.InstanceID)
            .Where(i => i.transform.position.x < -4f && i.transform.position.z < -3f && i.IsDough).ToArray();

        [Fact]
        public void TheConsoleStartsAndStopsTheLineAndItsLampsAndScreenShowRunningStoppedAndFaults()
        {
            var screen = Console.GetComponentInChildren<TMP_Text>();
            var mixer = Machine<LineMixer>();
            var hook = mixer.transform.Find("Carlig");
            var slat = Machine<Conveyor>().transform.Find("Lamela 1");
            // Seven seconds in, the stopped line has drawn no flour and put no dough on the floor.
            Program.Wait(7f);
            Assert.Equal(Loc.T("THE LINE IS STOPPED\nPress E to start"), screen.text);
            // The lamps are read in the order Bec verde, Bec galben, Bec rosu; stopped, only the
            // middle one is lit.
            Assert.Equal((false, true, false), (Lamp("Bec verde").Lit, Lamp("Bec galben").Lit, Lamp("Bec rosu").Lit));
            Assert.Equal((0, false), (mixer.Flour.Value, mixer.Mixing.Value));
            Assert.Empty(LineItems);

            Face(new Vector3(-13f, 0f, -15.3f), LineScene.ConsolePosition + Vector3.up * 0.8f);
            Assert.Equal(LineTexts.LineStart, Hands.Hint);
            Program.Execute("press e");
            Assert.True(Console.Running.Value);
            Assert.Equal(LineTexts.LineStop, Hands.Hint);
            Assert.Equal(Loc.T("THE LINE IS RUNNING\nAll machines OK"), screen.text);
            Assert.Equal((true, false, false), (Lamp("Bec verde").Lit, Lamp("Bec galben").Lit, Lamp("Bec rosu").Lit));
            Assert.True(WaitFor(() => LineItems.Length > 0, 10f));

            // A broken divider: the screen counts it, green goes out and red blinks.
            Machine<Divider>().ServerBreak(MachineState.Broken);
            Program.Wait(0.05f);
            Assert.Equal(Loc.F("FAULTS: {0}\nRun and repair!", 1), screen.text);
            var red = new HashSet<bool>();
            // Ten samples 0.1 s apart must see the red lamp both lit and dark, so the set holds
            // two values.
            for (int i = 0; i < 10; i++) { Program.Wait(0.1f); red.Add(Lamp("Bec rosu").Lit); }
            Assert.Equal(2, red.Count);
            Assert.False(Lamp("Bec verde").Lit);

            // Stopped, nothing moves: not the dough on the belt, the mixer's hook, the belt's slats or
            // the conveyor oven's belt, which follows the console too.
            Press(Control(Oven, OvenControlKind.Power));
            // With the oven switched on and the line running, its belt moves.
            Assert.True(Oven.CurrentBeltSpeed > 0f);
            // The console press now stops the running line, and the oven's belt drops to zero with
            // it.
            StartLine();
            Assert.Equal(Loc.T("THE LINE IS STOPPED\nPress E to start"), screen.text);
            Assert.True(Lamp("Bec galben").Lit);
            Assert.Equal(0f, Oven.CurrentBeltSpeed);
            // A snapshot of piece positions, the Carlig rotation, the Lamela 1 position and the
            // mixer's flour. LineItems are sorted by instance ID, so equal strings 3 s apart mean
            // nothing moved.
            string Still() => string.Join(" ", LineItems.Select(i => i.transform.position)) + hook.rotation + slat.localPosition + mixer.Flour.Value;
            var before = Still();
            Program.Wait(3f);
            Assert.Equal(before, Still());
        }

        [Fact]
        public void TheLineTurnsFlourIntoProofedPiecesBakedLoavesAndABoxOfSixWithBigBoxes()
        {
            // Random faults off so that no break interrupts the run.
            LineMachine.RandomFaults = false;
            try
            {
                // Level 2 with big boxes, so a box closes at six loaves.
                Shift.ServerUseProgress(BakeryProgress.FromState(2, 0, 0, Upgrades.Bit(UpgradeId.BigBoxes)));
                var sack = Object.FindObjectsByType<Brasatro.Game.Stations.FlourSack>(FindObjectsSortMode.None)
                    .First(s => s.transform.position == LineScene.SackPosition);
                Press(Control(Oven, OvenControlKind.Power));
                // One step up from 200 gives the 210 °C checked on the oven's card.
                Press(Control(Oven, OvenControlKind.TempUp));
                StartLine();

                // The mixer's dough is kneaded, so the divider takes it (S3); every state on the way is seen.
                var seen = new HashSet<DoughState>();
                Assert.True(WaitFor(() =>
                {
                    foreach (var i in LineItems) seen.Add(i.Dough.Value);
                    return Object.FindFirstObjectByType<PackedBox>() != null;
                }, 120f));
                // Sorted by enum value; no burnt, hard or other state may appear on the line's
                // floor before the first box.
                Assert.Equal(new[] { DoughState.Kneaded, DoughState.Baked, DoughState.Proofed }, seen.OrderBy(s => s));
                Assert.Equal(6, Object.FindFirstObjectByType<PackedBox>().Loaves.Value);
                Assert.True(sack.Portions.Value <= 6);

                // The packer's count is read live, since it may have moved on past the first box;
                // six is the big-box size and one box is ready.
                Assert.Equal(Loc.F("Box {0}/{1} · {2} ready", Machine<Packer>().InBox.Value, 6, 1), Card("Packer").Detail);
                Assert.Equal((MachineState.Working, "210 °C · " + Loc.T("Fast")), (Card("Conveyor oven").State, Card("Conveyor oven").Detail));
                Assert.Equal(Loc.F("Flour: {0}", Machine<LineMixer>().Flour.Value), Card("Line mixer").Detail);
                Assert.Equal((MachineState.Working, Loc.T("Running")), (Card("The line").State, Card("The line").Detail));
            }
            finally { LineMachine.RandomFaults = true; }
        }

        [Fact]
        public void TheOvenPanelSwitchesStepsTheTemperatureCyclesTheSpeedAndTooColdLeavesRawTooHotBurns()
        {
            Machine<LineMixer>().ServerBreak(MachineState.Broken);   // only hand-fed pieces ride
            StartLine();
            var power = Control(Oven, OvenControlKind.Power);
            Face(power);
            Assert.Equal(LineTexts.OvenPower, Hands.Hint);
            Program.Execute("press e");
            Assert.True(Oven.Power.Value);
            Program.Wait(0.05f);
            // Switched on, the oven shows a set point of 200 and the Fast belt.
            Assert.EndsWith("°C  →200\n" + Loc.T("Fast"), OvenDisplay);

            // Seven steps of 10 from 200 would reach 270; the set point stops at 260.
            Press(Control(Oven, OvenControlKind.TempUp), 7);
            Assert.Equal(260, Oven.SetTemp.Value);
            var down = Control(Oven, OvenControlKind.TempDown);
            Face(down);
            Assert.Equal(LineTexts.TempDown + "  ·  260 °C", Hands.Hint);
            // Eleven steps down from 260 would reach 150; it stops at 160, so the range is 160 to
            // 260.
            Press(down, 11);
            Assert.Equal(160, Oven.SetTemp.Value);
            var speed = Control(Oven, OvenControlKind.Speed);
            var speeds = new List<BeltSpeed>();
            // From Fast each press moves on: Slow, Normal, then Fast again.
            for (int i = 0; i < 3; i++) { Press(speed); speeds.Add(Oven.Speed.Value); }
            Assert.Equal(new[] { BeltSpeed.Slow, BeltSpeed.Normal, BeltSpeed.Fast }, speeds);

            // With the thermostat the display judges the setting.
            Assert.DoesNotContain(Loc.T("Too cold"), OvenDisplay);
            // Progress with the thermostat upgrade turns on the display's judgement, and 160 °C on
            // Fast reads as too cold.
            Shift.ServerUseProgress(BakeryProgress.FromState(1, 0, 0, Upgrades.Bit(UpgradeId.Thermostat)));
            Program.Wait(0.05f);
            Assert.EndsWith(Loc.T("Fast") + "  " + Loc.T("Too cold"), OvenDisplay);

            // Too cold: a piece comes through raw, and the packer swallows it as a reject.
            Program.Wait(7f);
            Hands.ServerGive(DoughState.Kneaded);
            // Kept to follow the piece after it leaves the hands.
            var raw = Hands.ActiveItem;
            var intake = Control(Oven, OvenControlKind.Intake);
            Face(intake);
            Assert.Equal(LineTexts.OnBelt, Hands.Hint);
            Program.Execute("press e");
            Assert.Null(Hands.ActiveItem);
            // Past local z 1 the piece has left the oven, still kneaded and so unbaked.
            Assert.True(WaitFor(() => Oven.transform.InverseTransformPoint(raw.transform.position).z > 1f, 12f));
            Assert.Equal(DoughState.Kneaded, raw.Dough.Value);
            // Unity's == reports a destroyed object as null, so this waits for the packer to
            // swallow the piece.
            Assert.True(WaitFor(() => raw == null, 5f));
            Assert.Contains("Rejects: 1", Board);

            // Too hot: at 260 °C on the slow belt a piece burns.
            Press(Control(Oven, OvenControlKind.TempUp), 10);
            // The speed was Fast, so one press gives Slow.
            Press(speed);
            Assert.EndsWith(Loc.T("Slow") + "  " + Loc.T("Too hot"), OvenDisplay);
            Program.Wait(5f);
            Hands.ServerGive(DoughState.Kneaded);
            var hot = Hands.ActiveItem;
            Press(intake);
            Program.Wait(10f);
            Assert.Equal(DoughState.Burnt, hot.Dough.Value);

            // Six steps down to 200 and one press on to the Normal belt, which the display calls
            // just right.
            Press(down, 6);
            Press(speed);
            Assert.EndsWith(Loc.T("belt|Normal") + "  " + Loc.T("Just right"), OvenDisplay);
            Press(power);
            Assert.False(Oven.Power.Value);
        }

        [Fact]
        public void ATrayOfDoughBakesInTheConveyorOvenAndAgainOnceEmptiedAndRefilled()
        {
            var tray = Object.FindObjectsByType<NetworkItem>(FindObjectsSortMode.None).First(i => i.IsTray);
            for (int pass = 0; pass < 2; pass++)
            {
                // Each pass puts kneaded dough on the tray and gives it the baguette's baked dose
                // at once; the second pass shows an emptied tray bakes again.
                tray.Contents.ServerPut(DoughState.Kneaded, false);
                BeltOven.ServerHeat(tray, BakeProfiles.Baguette.BakedAt);
                Assert.True(tray.Contents.ServerTake(out var baked, out _));
                Assert.Equal(DoughState.Baked, baked);
            }
        }

        [Fact]
        public void AMachineThatBreaksOrJamsStopsAndIsRepairedByHoldingE()
        {
            StartLine();
            LineMachine broken = null;
            // Random faults are on here, so up to 136 s are allowed for any machine to break or
            // jam.
            Assert.True(WaitFor(() => (broken = LineMachine.All.FirstOrDefault(m => m.IsFaulty)) != null, 136f));
            Assert.False(broken.Works);
            Assert.Equal(LineTexts.FaultName(broken.Fault.Value) + "! " + LineTexts.Repair, broken.Hint(Hands, null));
            Assert.Equal(broken.Fault.Value, Card(broken.BoardName).State);

            Face(broken);
            Program.Execute("hold e 2.5");
            Assert.True(broken.IsFaulty);
            // A 2.5 s hold leaves the repair 75 to 90 % done; 0.6 s more, 3.1 s in all, finishes
            // it and clears the progress.
            Assert.InRange(Card(broken.BoardName).Progress, 0.75f, 0.9f);
            Program.Execute("hold e 0.6");
            Assert.False(broken.IsFaulty);
            Assert.Equal(0f, broken.Repair01.Value);

            // A jam (Clogged) is a fault too (S4): the divider shakes, turns dough away and is mended
            // in 2 s with the maintenance kit.
            var divider = Machine<Divider>();
            // A random fault may have hit the divider too; it is mended first with the same 3.1 s
            // hold, so the jam below starts from a working machine.
            if (divider.IsFaulty) { Face(divider); Program.Execute("hold e 3.1"); }
            Shift.ServerUseProgress(BakeryProgress.FromState(1, 0, 0, Upgrades.Bit(UpgradeId.MaintenanceKit)));
            divider.ServerBreak(MachineState.Clogged);
            Program.Wait(0.1f);
            Assert.True(divider.IsFaulty);
            Assert.Equal((MachineState.Clogged, LineTexts.FaultName(MachineState.Clogged)), (Card("Divider").State, Card("Divider").Detail));
            // Jammed, the Model child is moved off zero while the Fum child stays off.
            Assert.NotEqual(Vector3.zero, divider.transform.Find("Model").localPosition);
            Assert.False(divider.transform.Find("Fum").gameObject.activeSelf);
            // A jammed divider refuses a fresh kneaded piece.
            Assert.False(divider.ServerTryAccept(ItemRegistry.ServerSpawnDough(DoughState.Kneaded, new Vector3(-10f, 1f, -5f))));
            Face(divider);
            Assert.Equal(LineTexts.FaultName(MachineState.Clogged) + "! " + LineTexts.Repair, Hands.Hint);
            // 2.1 s is just over the two seconds the kit allows, well short of the 3.1 s used
            // without it.
            Program.Execute("hold e 2.1");
            Assert.False(divider.IsFaulty);
            Assert.Equal(Vector3.zero, divider.transform.Find("Model").localPosition);
        }

        [Fact]
        public void ThePackerKeepsALoafOnTheBeltWhileAFullBoxWaitsAndSwallowsABurntOneAsAReject()
        {
            LineMachine.RandomFaults = false;
            try
            {
                // The broken mixer feeds no pieces of its own, so only the laid loaves reach the
                // packer.
                Machine<LineMixer>().ServerBreak(MachineState.Broken);
                StartLine();
                Press(Control(Oven, OvenControlKind.Power));
                var packer = Machine<Packer>();
                // Loaves laid on the oven's belt past its chamber ride into the packer.
                NetworkItem Lay(DoughState s)
                {
                    // Spawned above the oven's belt and set down on it at local z 1.1.
                    var loaf = ItemRegistry.ServerSpawnDough(s, Oven.transform.TransformPoint(new Vector3(0f, 1.2f, 1.1f)));
                    loaf.ServerPlace(Oven.transform.TransformPoint(new Vector3(0f, 0.9f, 1.1f)), Oven.transform.rotation);
                    Program.Wait(2f);
                    return loaf;
                }
                // Eight loaves make two boxes here: one comes out and the second, closed, waits
                // inside the packer.
                for (int i = 0; i < 8; i++) Lay(DoughState.Baked);
                Program.Wait(1f);
                var first = Assert.Single(Object.FindObjectsByType<PackedBox>(FindObjectsSortMode.None));
                Assert.Equal(MachineState.Done, Card("Packer").State);

                // A full box waits behind the first: a good loaf is kept on the belt, not lost.
                var kept = Lay(DoughState.Baked);
                var burnt = Lay(DoughState.Burnt);
                Program.Wait(2f);
                Assert.True(kept != null && kept.IsSpawned);
                // The kept loaf is still spawned and the packer's count is zero, so nothing was
                // packed while the full box waits.
                Assert.Equal(0, packer.InBox.Value);

                // The first box taken away, the second comes out and the line goes on.
                Face(new Vector3(first.transform.position.x, 0f, -10.2f), first.transform.position + Vector3.up * 0.1f);
                // Standing at z -10.2 in front of the box and looking just above it, E picks it
                // up.
                Program.Execute("press e");
                Assert.Equal(first.GetComponent<NetworkItem>(), Hands.ActiveItem);
                Program.Wait(3f);
                // With the first box gone, the waiting one comes out, the kept loaf starts the
                // next box and the burnt one is swallowed as the reject.
                Assert.Equal(2, packer.Boxes.Value);
                Assert.True(kept == null && burnt == null);
                Assert.Equal(1, packer.InBox.Value);
                Assert.Contains("Rejects: 1", Board);
            }
            finally { LineMachine.RandomFaults = true; }
        }

        [Fact]
        public void TheBoughtRotaryOvenTakesEightPiecesBakesThemAndGivesThemBackInOrder()
        {
            Shift.ServerUseProgress(BakeryProgress.FromState(3, 0, 0, Upgrades.Bit(UpgradeId.RotaryOven)));
            var oven = Machine<RotaryOven>();
            Assert.Equal(OfficeScene.RotaryOvenPosition, oven.transform.position);
            var temp = Control(oven, OvenControlKind.TempUp);
            Face(temp);
            Assert.Equal(Loc.F("Temperature: {0} °C  ·  +10 (E)", 200), Hands.Hint);
            Press(temp, 6);
            Assert.Equal(260, oven.SetTemp.Value);
            // Unlike the conveyor oven's panel, one step past 260 wraps round to 160; four more
            // steps return to 200.
            Press(temp);
            Assert.Equal(160, oven.SetTemp.Value);
            Press(temp, 4);

            var body = oven.transform.TransformPoint(new Vector3(-0.3f, 0f, -1.8f));
            for (int i = 0; i < 9; i++)
            {
                Hands.ServerGive(DoughState.Proofed);
                Face(body, oven.transform.TransformPoint(new Vector3(-0.3f, 0.8f, -0.6f)));
                // The first eight pieces fit; the ninth finds the rack full and stays in the
                // hands.
                Assert.StartsWith(i < 8 ? LineTexts.RackIn : LineTexts.RackFull, Hands.Hint);
                Program.Execute("press e");
                // Only the first piece gets a 10 s head start, so it alone is baked when Worst
                // first reads Baked.
                if (i == 0) Program.Wait(10f);
            }
            Assert.Equal(8, oven.Count.Value);
            Assert.NotNull(Hands.ActiveItem);
            Program.Execute("press 2");

            Assert.True(WaitFor(() => oven.Worst.Value == DoughState.Baked, 30f));
            // 200 °C reached and set, eight pieces in eight places.
            Assert.Equal("200°C →200\n8/8", oven.DisplayText);
            Assert.StartsWith(LineTexts.RackOut, Hands.Hint);
            Program.Execute("press e");
            Assert.Equal(DoughState.Baked, Hands.ActiveItem.Dough.Value);
            Program.Execute("press 3");
            Program.Execute("press e");
            // Pieces come out in the order they went in: the first is baked, the second still
            // proofed, leaving six.
            Assert.Equal(DoughState.Proofed, Hands.ActiveItem.Dough.Value);
            Assert.Equal(6, oven.Count.Value);
        }

        [Fact]
        public void APackedBoxHandedInAtTheCounterCountsTowardALevelFourOrder()
        {
            var target = LevelTarget.For(3);
            // Level 3 with exactly the money and shifts its target asks for lets the shift move on
            // to level 4.
            Shift.ServerUseProgress(new BakeryProgress { level = 3, money = target.Money, shiftsWon = target.Shifts });
            Assert.True(Shift.ServerTryMoveOn());
            Program.Wait(3f);
            Assert.Equal(4, Shift.Level.Value);
            Assert.True(Shift.WantsBox);

            StartLine();
            var intake = Control(Oven, OvenControlKind.Intake);
            Press(Control(Oven, OvenControlKind.Power));
            Press(Control(Oven, OvenControlKind.TempDown));   // baked loaves pass through without burning
            // Four baked pieces sent through the intake 2 s apart make a box of four.
            for (int i = 0; i < 4; i++)
            {
                Hands.ServerGive(DoughState.Baked);
                Press(intake);
                Program.Wait(2f);
            }
            PackedBox box = null;
            Assert.True(WaitFor(() => (box = Object.FindFirstObjectByType<PackedBox>()) != null, 20f));
            Assert.Equal(4, box.Loaves.Value);
            Program.Wait(0.5f);

            Face(new Vector3(box.transform.position.x, 0f, -10.2f), box.transform.position + Vector3.up * 0.1f);
            Program.Execute("press e");
            Assert.Equal(box.GetComponent<NetworkItem>(), Hands.ActiveItem);
            Face(ShiftScene.CounterPosition + new Vector3(0f, 0f, -1.2f), ShiftScene.CounterPosition + Vector3.up * 0.8f);
            Assert.Equal(StationHints.Deliver, Hands.Hint);
            int before = Shift.Delivered.Value;
            Program.Execute("press e");
            Assert.Null(Hands.ActiveItem);
            // Handing the box in at the counter adds one to the delivered count.
            Assert.Equal(before + 1, Shift.Delivered.Value);
        }
    }
}
