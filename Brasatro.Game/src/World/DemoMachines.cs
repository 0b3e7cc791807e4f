using System.Collections.Generic;
using UnityEngine;
using Brasatro.Core;

namespace Brasatro.Game.World
{
    /// <summary>
    /// Throwaway. Stands in for the machine system until that does it for real.
    /// </summary>
    public sealed class DemoMachines : MonoBehaviour
    {
        private readonly List<MachineStatus> _mine = new List<MachineStatus>();

        private void OnEnable() => Fill();

        private void OnDisable()
        {
            // The list is static; leaving dummies behind would poison the next scene.
            foreach (var m in _mine) MachineBoard.Unregister(m);
            _mine.Clear();
        }

        /// <summary>Idempotent — a second call adds nothing.</summary>
        public void Fill()
        {
            // OnEnable calls this, and OnDisable empties the list, so a re-enabled object fills
            // again without doubling the entries.
            if (_mine.Count > 0) return;

            // Enough to look like a bakery running, not so many that the panel stops being legible.
            Add("Conveyor oven", 1, MachineState.Working,            0.62f, "220 °C");
            Add("Conveyor oven", 2, MachineState.TooHot,             0.90f, "265 °C");
            Add("Line mixer",    1, MachineState.Working,            0.35f, "");
            Add("Line mixer",    2, MachineState.Idle,               0f,    "");
            Add("Divider",       0, MachineState.Broken,             0f,    LineTexts.FaultName(MachineState.Broken));
            Add("Large silo",    1, MachineState.Working,            0.64f, SiloTank.Detail(0.64f));
            Add("Large silo",    2, MachineState.NoFlour,            0.03f, SiloTank.Detail(0.03f));
            Add("Proofer",       0, MachineState.Done,               1f,    "");
            Add("Packer",        0, MachineState.TooCold,            0.20f, "12 °C");
        }

        /// <summary>
        /// Registers on the shared board and keeps the entry, so OnDisable can remove exactly these
        /// entries and nothing else.
        /// </summary>
        private void Add(string name, int number, MachineState s, float p, string detail)
        {
            var m = MachineBoard.Register(name, number);
            m.State = s; m.Progress = p; m.Detail = detail;
            _mine.Add(m);
        }

        private void Update()
        {
            // Working entries advance 0.05 per second and wrap at 1, so a bar loops every 20 s.
            // Other states keep the progress they were given.
            foreach (var m in _mine)
                if (m.State == MachineState.Working) m.Progress = Mathf.Repeat(m.Progress + Time.deltaTime * 0.05f, 1f);
        }
    }
}
