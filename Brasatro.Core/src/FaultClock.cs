using System;
using UnityEngine;

namespace Brasatro.Core
{
    /// <summary>
    /// Defectele la un utilaj: cât timp merge până se strică (sau se înfundă) și progresul reparației. Nu știe de utilaje, de scenă: primește timpul și spune când.
    /// </summary>
    public sealed class FaultClock
    {
        /// <summary>
        /// Each planned interval is drawn uniformly between half and one and a half times the mean.
        /// At 90 s that gives 45 to 135 s, and with the kit's 180 s it gives 90 to 270 s.
        /// </summary>
        public const float MeanSeconds = 90f;
        public const float RepairSeconds = 3f;

        // Cu kit de mentenanță: se strică mai rar și se repară mai iute.
        public const float KitMeanSeconds = 180f;
        public const float KitRepairSeconds = 2f;

        readonly System.Random _rng;
        float _until;
        float _repair;

        public bool IsFaulty => Fault == MachineState.Broken || Fault == MachineState.Clogged;

        /// <summary>0..1 – progresul reparației (pentru un cerculeț).</summary>
        public float Repair01(float repairSeconds) =>
            IsFaulty ? Mathf.Clamp01(_repair / repairSeconds) : 0f;

        /// <summary>
        /// While a fault is active this reads zero or negative, because the countdown is only
        /// replanned when a repair finishes.
        /// </summary>
        public float SecondsToNextFault => _until;

        public MachineState Fault { get; private set; } = MachineState.Working;

        /// <summary>Timpul mediu până la pană pentru utilajul ăsta: cu kitul de mentenanță se strică mai rar.</summary>
        public static float Mean(int upgradeMask) =>
            Upgrades.Has(upgradeMask, UpgradeId.MaintenanceKit) ? KitMeanSeconds : MeanSeconds;

        public static float RepairTime(int upgradeMask) =>
            Upgrades.Has(upgradeMask, UpgradeId.MaintenanceKit) ? KitRepairSeconds : RepairSeconds;

        /// <summary>
        /// The same seed gives the same sequence of intervals and fault kinds.
        /// </summary>
        public FaultClock(int seed, float mean = MeanSeconds)
        {
            _rng = new System.Random(seed);
            Plan(mean);
        }

        void Plan(float mean)
        {
            _mean = mean;
            _until = mean * (0.5f + (float)_rng.NextDouble());
        }

        float _mean = MeanSeconds;

        /// <summary>True când apare pana: se strică ori se înfundă.</summary>
        public bool Tick(float dt, bool running, float mean = MeanSeconds)
        {
            // A stopped or faulty machine keeps its remaining time instead of using it up.
            if (IsFaulty || !running) return false;
            _until -= dt;
            if (_until > 0f) return false;

            // Breaking and jamming are equally likely.
            Fault = _rng.NextDouble() < 0.5 ? MachineState.Broken : MachineState.Clogged;
            _repair = 0f;
            // This mean is only used when the next interval is planned after the repair, not for
            // the countdown that just ran out.
            _mean = mean; // cu kitul pe lângă, pane mai rare
            return true;
        }

        public void Break(MachineState kind)
        {
            // Any kind other than Clogged is recorded as Broken.
            Fault = kind == MachineState.Clogged ? MachineState.Clogged : MachineState.Broken;
            _repair = 0f;
        }

        /// <summary>True când s-a reparat.</summary>
        public bool Repair(float dt, float repairSeconds = RepairSeconds)
        {
            if (!IsFaulty) return false;
            _repair += dt;
            // Progress builds up across calls and is not lost between them. Repair01 must be given
            // the same repairSeconds for its circle to match.
            if (_repair < repairSeconds) return false;

            Fault = MachineState.Working;
            _repair = 0f;
            Plan(_mean);
            return true;
        }
    }
}
