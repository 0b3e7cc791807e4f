/*
 * Gives an oven panel button or slot a press animation, and forwards player use of it to the panel
 * found among its parents. Awake finds that panel and records where the button rests. A non-held
 * server use passes this control's kind to the panel, then tells every client to animate the
 * press. On each client, Update pushes the button in while the press timer runs.
 */
using Brasatro.Game.Stations;
using Brasatro.Game.Audio;
using Brasatro.Core;
using Brasatro.Game.Player;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>Un buton, un slot sau temperatura pe panoul cuptorului. Player-ul o priveste ca
    /// o statie oarecare (are collider + layer Station); toata logica sta in panou, server-side.</summary>
    public sealed class OvenControl : Brasatro.Game.Stations.Station
    {
        [SerializeField] private OvenControlKind kind;
        [Tooltip("Directia de apasare, in coordonatele locale ale piesei")]
        [SerializeField] private Vector3 pressAxis = Vector3.forward;
        [Tooltip("Piesa care se apasa (anim_btn_*); poate lipsi")]
        [SerializeField] private Transform button;
        [SerializeField] private float pressDepth = 0.008f;

        /// <summary>
        /// When no panel is found in the parents, Hint returns null and ServerUse does nothing.
        /// </summary>
        private IOvenPanel _panel;
        private Vector3 _rest;
        private float _pressed;

        public OvenControlKind Kind => kind;

        void Awake()
        {
            _panel = GetComponentInParent<IOvenPanel>();
            // The rest position is captured only here, so Update always offsets from the button's
            // position at Awake.
            if (button != null) _rest = button.localPosition;
        }

        public void Configure(OvenControlKind k, Transform b, Vector3 axis)
        {
            kind = k;
            button = b;
            pressAxis = axis;
        }

        public override string Hint(PlayerHands hands, DoughState? held) => _panel?.ControlHint(kind, hands, held);

        public override void ServerUse(PlayerHands hands, bool held, float dt)
        {
            // Calls with held set return here, so only calls with held false reach the panel.
            if (held || _panel == null) return;
            _panel.ServerControl(kind, hands);
            // Intake controls get neither the click nor the press animation.
            if (kind != OvenControlKind.Intake) PressRpc();
        }

        [Rpc(SendTo.Everyone)]
        void PressRpc()
        {
            // Seconds the button stays pushed in; Update counts this down to zero.
            _pressed = 0.18f;
            Sfx.Play(SfxId.Click, transform.position, 0.6f, 0.08f);
        }

        void Update()
        {
            if (button == null) return;
            _pressed = Mathf.Max(0, _pressed - Time.deltaTime);
            // The axis is normalized, so only pressDepth sets the travel: 0.008 units while the
            // timer is above zero, then the button snaps back.
            button.localPosition = _rest + pressAxis.normalized * (_pressed > 0 ? pressDepth : 0);
        }
    }
}
