using Brasatro.Core;

using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Cuptorul cu banda ca utilaj al liniei: nu are munca lui (<see cref="BeltOven"/> de pe acelasi
    /// obiect incalzeste si cara), dar merge cu consola, se strica si se repara ca celelalte.
    /// </summary>
    [RequireComponent(typeof(BeltOven))]
    public sealed class LineOven : LineMachine
    {
        BeltOven _oven;

        protected override void Awake()
        {
            base.Awake();
            _oven = GetComponent<BeltOven>();
        }

        protected override void ServerWork(float dt) { }

        protected override MachineState BoardState() => !_oven.Power.Value ? MachineState.Idle : _oven.Verdict;

        protected override string BoardDetail() => _oven.SetTemp.Value + " °C · " + BeltBake.SpeedName(_oven.Speed.Value);

        protected override float BoardProgress() => Mathf.InverseLerp(20f, 260f, _oven.Actual.Value);
    }
}
