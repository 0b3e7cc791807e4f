using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// The mixer's bowl: sifted flour and water (from a jug, or sprayed from the hose) go in and
    /// mix; kneading is a hold, faster with two kneaders and with the Faster mixer; the kneaded
    /// dough comes out into an empty hand.
    /// </summary>
    public sealed class KneadTable : Station
    {
        private readonly NetworkVariable<BowlState> _bowl = new NetworkVariable<BowlState>();
        /// <summary>The hose water in the bowl, 0..1, for the fill hint.</summary>
        private readonly NetworkVariable<float> _water = new NetworkVariable<float>();

        private readonly KneadProgress _knead = new KneadProgress();
        private readonly MixerWaterFill _fill = new MixerWaterFill();
        // Who kneads and when they last did; a hold that stops being reported times out.
        private readonly Dictionary<ulong, float> _kneaders = new Dictionary<ulong, float>();
        private readonly List<ulong> _stale = new List<ulong>();

        public BowlState Bowl => _bowl.Value;
        public override bool WantsHold => true;

        private static bool TakesWater(BowlState b) => b == BowlState.Empty || b == BowlState.Flour;

        public override string Hint(PlayerHands hands, DoughState? held)
        {
            var active = hands.ActiveItem;
            if (active != null && WaterHose.Of(active) != null && (TakesWater(Bowl) || Bowl == BowlState.Water))
                return !WaterSupply.Flowing ? HoseRules.NoWater : TakesWater(Bowl) ? HoseRules.Fill(_water.Value) : HoseRules.BowlEnough;
            bool? jug = active != null && active.IsJug ? active.Water.Value : (bool?)null;
            return StationHints.Mixer(Bowl, held, jug, active == null);
        }

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            if (held)
            {
                if (Bowl == BowlState.Mix) _kneaders[hands.OwnerClientId] = Time.time;
                return;
            }
            var item = hands.ServerActiveItem;
            if (Bowl == BowlState.Kneaded)
            {
                if (item == null && hands.ServerGive(DoughState.Kneaded, false))
                {
                    _knead.Reset();
                    _fill.Reset();
                    _water.Value = 0f;
                    _bowl.Value = BowlState.Empty;
                }
                return;
            }
            if (item == null) return;
            if (item.IsDough && item.Dough.Value == DoughState.SiftedFlour && (Bowl == BowlState.Empty || Bowl == BowlState.Water))
            {
                hands.ServerDestroyActive();
                _bowl.Value = Bowl == BowlState.Empty ? BowlState.Flour : BowlState.Mix;
            }
            else if (item.IsJug && item.Water.Value && TakesWater(Bowl))
            {
                item.Water.Value = false;
                _bowl.Value = Bowl == BowlState.Empty ? BowlState.Water : BowlState.Mix;
            }
        }

        /// <summary>Server: hose water into the bowl; once it is full the water is in.</summary>
        public void ServerPourWater(float amount)
        {
            bool takes = TakesWater(Bowl);
            _fill.Pour(amount, takes, out bool filled);
            if (filled) _bowl.Value = Bowl == BowlState.Empty ? BowlState.Water : BowlState.Mix;
            if (takes) _water.Value = _fill.Fill01;
        }

        private void Update()
        {
            if (!IsSpawned || !IsServer || _kneaders.Count == 0) return;
            _stale.Clear();
            foreach (var kv in _kneaders)
                if (Time.time - kv.Value > KneadProgress.HoldTimeout) _stale.Add(kv.Key);
            foreach (ulong id in _stale) _kneaders.Remove(id);
            if (_kneaders.Count == 0) return;
            var shift = ShiftManager.Instance;
            float speed = KneadProgress.Speed(_kneaders.Count) * Upgrades.KneadMultiplier(shift != null ? shift.OwnedUpgrades.Value : 0);
            if (!_knead.Tick(Time.deltaTime * speed)) return;
            _bowl.Value = BowlState.Kneaded;
            _kneaders.Clear();
        }
    }
}
