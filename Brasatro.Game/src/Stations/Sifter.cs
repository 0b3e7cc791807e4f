/*
 * Runs the flour station on the server. A held use registers each cranking player, Update advances
 * SifterRules at a rate scaled by how many are cranking, and a plain use either loads flour or
 * hands out sifted flour. SifterRules holds the real state. After each change, Sync copies its
 * state and 0..1 progress into the two network variables, which clients read for hints and
 * animation.
 */
using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>The flour station. Put flour in, hold to crank, take the sifted flour.</summary>
    public sealed class Sifter : Station
    {
        /// <summary>Client-side wave animation reads these (SifterAnim).</summary>
        public readonly NetworkVariable<int> State = new NetworkVariable<int>((int)SifterState.Empty);
        public readonly NetworkVariable<float> Progress = new NetworkVariable<float>(0f);

        private readonly SifterRules _rules = new SifterRules();

        // More players cranking raise the rate. Cleared after a quiet spell or when sifting stops,
        // so leaving the crank resets to 1x.
        private readonly System.Collections.Generic.Dictionary<ulong, float> _crankers = new System.Collections.Generic.Dictionary<ulong, float>();
        /// <summary>
        /// Collects expired client ids each tick, because entries can't be removed from the
        /// dictionary while it is being enumerated.
        /// </summary>
        private readonly System.Collections.Generic.List<ulong> _stale = new System.Collections.Generic.List<ulong>();

        public override bool WantsHold => true;
        public SifterState Current => (SifterState)State.Value;

        // Prompts are pure reads of the synced state.
        public override string Hint(PlayerHands hands, DoughState? held) => HintFor(Current, held);

        public static string Load => Loc.T("Put the flour in the sifter (E)");
        public static string Crank => Loc.T("Sift (Hold E)");
        public static string TakeSifted => Loc.T("Take the sifted flour (E)");

        public static string HintFor(SifterState state, DoughState? held)
        {
            switch (state)
            {
                case SifterState.Loaded: return Crank;
                case SifterState.Empty: return held == DoughState.Flour ? Load : null;
                // Covers Done: sifted flour goes only into an empty active hand, so holding
                // anything shows the free-hand prompt.
                default: return held == null ? TakeSifted : StationHints.FreeHand;
            }
        }

        private void Update()
        {
            // Ticks only while someone is registered. Once every cranker times out, progress stops
            // until the next hold.
            if (IsSpawned && IsServer && _crankers.Count > 0) ServerTick(Time.deltaTime);
        }

        public void ServerTick(float dt)
        {
            _stale.Clear();
            // Drops crankers whose last hold is older than KneadProgress.HoldTimeout. With three
            // crankers and one stale, the rate falls from Speed(3) to Speed(2).
            foreach (var kv in _crankers)
                if (Time.time - kv.Value > KneadProgress.HoldTimeout) _stale.Add(kv.Key);
            foreach (ulong id in _stale) _crankers.Remove(id);
            if (_crankers.Count == 0) return;
            _rules.Sift(dt * KneadProgress.Speed(_crankers.Count));
            if (_rules.State != SifterState.Loaded) _crankers.Clear();
            Sync();
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held)
            {
                // A hold only stamps the time, and ServerTick does the sifting. Repeated holds
                // from one player therefore keep one entry rather than adding progress.
                if (_rules.State == SifterState.Loaded) _crankers[hands.OwnerClientId] = Time.time;
                return;
            }
            if (_rules.State == SifterState.Done)
            {
                // The flour is given before the sifter is emptied, so a failed give leaves the
                // sifted flour in place.
                if (hands.ServerActiveItem == null && hands.ServerGive(DoughState.SiftedFlour, false))
                    _rules.TryTake();
            }
            else if (_rules.State == SifterState.Empty)
            {
                var item = hands.ServerActiveItem;
                if (item != null && item.IsDough && item.Dough.Value == DoughState.Flour
                    && _rules.TryLoad(DoughState.Flour))
                    hands.ServerDestroyActive();
            }
            Sync();
        }

        private void Sync()
        {
            // Writes only on a change, so an unchanged value doesn't mark the network variable
            // dirty.
            if (State.Value != (int)_rules.State) State.Value = (int)_rules.State;
            if (!Mathf.Approximately(Progress.Value, _rules.Progress01)) Progress.Value = _rules.Progress01;
        }
    }
}
