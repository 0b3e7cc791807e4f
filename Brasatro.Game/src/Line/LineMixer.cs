using System;

using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;

using Unity.Netcode;

using UnityEngine;

using Random = UnityEngine.Random;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Mixerul liniei: primeste faina (din mana sau din sacul de langa), amesteca si scoate aluat pe banda.
    /// </summary>
    public sealed class LineMixer : LineMachine
    {
        [SerializeField] Transform bowl;
        [SerializeField] Transform hook;

        /// <summary>Dozajul mixerului, copiat pe retea.</summary>
        public readonly NetworkVariable<int> Flour = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        public readonly NetworkVariable<bool> Mixing = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        readonly LineMixerRules _rules = new();

        Quaternion _bowl0, _hook0;
        float _spin;

        public static readonly Vector3 LocalOutput = new Vector3(0f, 0.9f, 0.65f);   // de unde iese aluatul pe banda
        public const float FlourReach = 30f;                                          // raza in care cauta sacul de faina

        protected override void Awake()
        {
            base.Awake();
            if (bowl)
                _bowl0 = Quaternion.Inverse(transform.rotation) * bowl.rotation;
            if (hook)
                _hook0 = Quaternion.Inverse(transform.rotation) * hook.rotation;
        }
        // Adauga faina pe server.
        public int ServerAddFlour(int units)
        {
            // The rules report how many units were actually taken, which may be fewer than asked
            // for.
            int n = _rules.AddFlour(units);
            Sync();
            return n;
        }

        // ---- interactiune ----

        protected override string MachineHint(PlayerHands hands, DoughState? held)
        {
            if (held == DoughState.Flour || held == DoughState.SiftedFlour)
                return Flour.Value < LineMixerRules.MaxFlour ? LineTexts.AddFlour : LineTexts.MixerFull;
            return null;
        }

        protected override void MachineUse(PlayerHands hands)
        {
            var item = hands.ServerActiveItem;
            if (item == null || !item.IsDough) return;

            var state = item.Dough.Value;
            if (state == DoughState.Flour || state == DoughState.SiftedFlour)
                if (_rules.AddFlour(1) == 1) hands.ServerDestroyActive();
            Sync();
        }

        // ---- munca pe banda ----

        protected override void ServerWork(float dt)
        {
            // Gol si oprit: ia o unitate de faina din sacul cel mai apropiat.
            if (_rules.Flour == 0 && !_rules.Mixing && !_rules.Ready)
                if (FlourSources.Nearest(transform.position, FlourReach, 1)?.ServerTryDraw(1) == true) _rules.AddFlour(1);

            // Fara apa mixerul nu mixeaza.
            if (!WaterSupply.Flowing) { Sync(); return; }

            // Ticking happens only while water flows, so without water mixing stalls but flour can
            // still be drawn.
            _rules.Tick(dt);

            // Aluatul gata iese pe banda, daca locul e liber.
            if (_rules.Ready && LineOutput.ServerSpawnAt(DoughState.Kneaded, transform.TransformPoint(LocalOutput), transform.rotation) != null)
                _rules.TryTake();

            Sync();
        }

        void Sync()
        {
            // Copia spre retea doar cand se schimba.
            if (Flour.Value != _rules.Flour) Flour.Value = _rules.Flour;
            if (Mixing.Value != _rules.Mixing) Mixing.Value = _rules.Mixing;
        }

        // ---- tabela ----

        protected override MachineState BoardState()
        {
            // Gol si in asteptare e o asteptare.
            if (_rules.State != MachineState.NoFlour || Flour.Value != 0 || Mixing.Value) return Mixing.Value ? MachineState.Working : MachineState.Idle;
            return MachineState.NoFlour;
        }

        protected override string BoardDetail() => Loc.F("Flour: {0}", Flour.Value);
        /// <summary>
        /// Example: 3 units of flour shows a half-full bar on the board.
        /// </summary>
        protected override float BoardProgress() => Flour.Value / (float)LineMixerRules.MaxFlour;

        // ---- ce se vede ----

        protected override void Update()
        {
            base.Update();
            // Each client animates from the replicated Mixing value, so animation needs the object
            // to be spawned.
            if (!IsSpawned) return;

            // Carligul se invarte repede, bolul mai incet.
            if (Mixing.Value && Works) _spin = Mathf.Repeat(_spin + 400f * Time.deltaTime, 360f);

            // The local rest rotations taken in Awake keep each part's authored tilt; the bowl
            // turns at -0.3 times the hook's angle.
            if (bowl) bowl.rotation = transform.rotation * (Quaternion.AngleAxis(-_spin * 0.3f, Vector3.up) * _bowl0);
            if (hook) hook.rotation = transform.rotation * (Quaternion.AngleAxis(_spin, Vector3.up) * _hook0);
        }
    }
}
