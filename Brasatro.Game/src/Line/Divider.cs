using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// The divider–rounder: dough comes in off the belt at one end, and rounded
    /// pieces come out at the other, whenever there is room for them.
    /// </summary>
    public sealed class Divider : LineMachine, IProductPort
    {
        /// <summary>
        /// The belt-side mouth, behind the centre in local Z.
        /// </summary>
        public static readonly Vector3 LocalInput = new Vector3(0f, 0.9f, -0.47f);
        // Past the shaft, where the pieces have room to settle.
        public static readonly Vector3 LocalOutput = new Vector3(0f, 0.9f, 0.72f);

        [SerializeField] private Transform press;
        private Vector3 _press0;
        private float _pressT;

        public Vector3 InputPoint => transform.TransformPoint(LocalInput);

        protected override void Awake()
        {
            base.Awake();

            if (press != null)
            {
                _press0 = press.localPosition;
            }
        }

        public readonly NetworkVariable<int> Left = new NetworkVariable<int>(
            0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        private readonly DividerRules _rules = new DividerRules();

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            ProductPorts.Register(this);

            // Each change restarts the 0.5 s press stroke on every peer.
            Left.OnValueChanged += (_, _) => _pressT = 0.5f;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            ProductPorts.Unregister(this);
        }

        public bool ServerTryAccept(NetworkItem item)
        {
            // A machine that does not work turns the belt away.
            if (!Works || item == null || !item.IsDough || !_rules.Accept(item.Dough.Value))
            {
                return false;
            }

            // Despawned before Left is read, so the item is gone once its dough is counted in.
            item.NetworkObject.Despawn(true);
            Left.Value = _rules.Left;
            return true;
        }

        protected override void ServerWork(float dt)
        {
            Vector3 at = transform.TransformPoint(LocalOutput);
            // A piece is only produced when the output spot is clear, so the rules hold it back
            // rather than stacking pieces there.
            if (_rules.Tick(dt, LineOutput.SpotFree(at)))
            {
                LineOutput.ServerSpawnAt(DoughState.Kneaded, at, transform.rotation);
            }

            if (Left.Value != _rules.Left)
            {
                Left.Value = _rules.Left;
            }
        }

        protected override MachineState BoardState()
        {
            // Idle only when the rules are idle and nothing is left to divide.
            return _rules.State != MachineState.Working && Left.Value <= 0 ? MachineState.Idle : MachineState.Working;
        }

        protected override string BoardDetail()
        {
            return Left.Value <= 0 ? Loc.T("Waiting for dough") : Loc.F("{0} pieces", Left.Value);
        }

        protected override void Update()
        {
            base.Update();
            _pressT = Mathf.Max(0f, _pressT - Time.deltaTime);

            if (press != null)
            {
                // Down and back up with each cut.
                press.localPosition =
                    _press0
                    + press.parent.InverseTransformDirection(Vector3.down)
                    * (0.12f * Mathf.Sin(_pressT / 0.5f * Mathf.PI));
            }
        }
    }
}
