// Stand-in for the Input System package (UnityEngine.InputSystem.InputAction): an action reads the
// controls its binding paths name (eg "<Keyboard>/e", "<Mouse>/leftButton") while it is enabled.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction : System.IDisposable
    {
        readonly List<string> _paths = new();

        /// <summary>
        /// The constructor keeps only the binding, and AddBinding keeps only the path; names,
        /// types, interactions, groups and processors are dropped, whereas the Input System stores
        /// and applies them.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
                           string interactions = null, string processors = null, string expectedControlType = null)
        {
            if (!string.IsNullOrEmpty(binding)) _paths.Add(binding);
        }

        public bool enabled { get; private set; }

        public void AddBinding(string path, string interactions = null, string groups = null, string processors = null) => _paths.Add(path);

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public void Dispose() { enabled = false; _paths.Clear(); }

        IEnumerable<InputControl> Controls => enabled
            ? _paths.Select(InputDevice.Resolve).Where(c => c != null)
            : Enumerable.Empty<InputControl>();

        public bool IsPressed() => Controls.Any(c => c.Actuated);
        public bool WasPressedThisFrame() => Controls.OfType<ButtonControl>().Any(b => b.wasPressedThisFrame);
    }
}
