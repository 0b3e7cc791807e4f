// Stand-in for the Input System package (UnityEngine.InputSystem): the keyboard and mouse as devices
// of named controls. The host sets a control's next state; every frame (Engine.FrameStarted) the
// devices take those states, so "pressed this frame" compares with the last.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        internal abstract void Update();
        internal abstract bool Actuated { get; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    /// <summary>A key or mouse button: down or up.</summary>
    public class ButtonControl : InputControl<float>
    {
        bool _next, _now, _before;

        public bool wasPressedThisFrame => _now && !_before;
        public override float ReadValue() => _now ? 1f : 0f;
        internal override bool Actuated => _now;

        /// <summary>The host's side: the state the control takes at the next frame.</summary>
        public void Set(bool down) => _next = down;

        internal override void Update() { _before = _now; _now = _next; }
    }

    public sealed class KeyControl : ButtonControl { }

    /// <summary>A two-axis value: a position (kept) or a per-frame motion (delta, scroll: zero again next frame).</summary>
    public sealed class Vector2Control : InputControl<Vector2>
    {
        readonly bool _perFrame;
        Vector2 _next, _now;

        internal Vector2Control(bool perFrame) { _perFrame = perFrame; }

        public override Vector2 ReadValue() => _now;
        internal override bool Actuated => _now != Vector2.zero;

        /// <summary>The host's side: a motion adds up until the next frame; a position is replaced.</summary>
        public void Set(Vector2 v) => _next = _perFrame ? _next + v : v;

        internal override void Update()
        {
            _now = _next;
            if (_perFrame) _next = Vector2.zero;
        }
    }

    public abstract class InputDevice
    {
        static readonly List<InputDevice> _devices = new();
        readonly Dictionary<string, InputControl> _controls = new(StringComparer.OrdinalIgnoreCase);

        static InputDevice() { Engine.FrameStarted += () => { foreach (var d in _devices) d.Update(); }; }

        protected InputDevice(string name) { this.name = name; _devices.Add(this); }

        public string name { get; }
        public string layout => name;
        public IEnumerable<InputControl> allControls => _controls.Values;

        protected T Add<T>(string control, T c) where T : InputControl
        {
            c.name = control; c.device = this;
            _controls[control] = c;
            return c;
        }

        /// <summary>A control by name ("e", "leftButton"), or null.</summary>
        public InputControl TryGetChildControl(string control) => _controls.TryGetValue(control, out var c) ? c : null;

        internal static InputControl Resolve(string path)
        {
            // "<Keyboard>/e": the device's layout in angle brackets, then the control.
            int cut = path?.IndexOf('/') ?? -1;
            if (cut < 0) return null;
            var layout = path.Substring(0, cut).Trim('<', '>', '/');
            var d = _devices.FirstOrDefault(x => string.Equals(x.name, layout, StringComparison.OrdinalIgnoreCase));
            return d?.TryGetChildControl(path.Substring(cut + 1));
        }

        void Update() { foreach (var c in _controls.Values) c.Update(); }
    }

    public sealed class Keyboard : InputDevice
    {
        static readonly string[] KeyNames =
            "abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString())
            .Concat(Enumerable.Range(0, 10).Select(i => i.ToString()))
            .Concat(Enumerable.Range(1, 12).Select(i => "f" + i))
            .Concat(new[]
            {
                "space", "enter", "numpadEnter", "escape", "tab", "backspace", "delete", "insert", "home", "end",
                "pageUp", "pageDown", "upArrow", "downArrow", "leftArrow", "rightArrow",
                "leftShift", "rightShift", "leftCtrl", "rightCtrl", "leftAlt", "rightAlt", "capsLock",
                "backquote", "minus", "equals", "leftBracket", "rightBracket", "semicolon", "quote",
                "backslash", "comma", "period", "slash",
            }).ToArray();

        Keyboard() : base("Keyboard") { foreach (var k in KeyNames) Add(k, new KeyControl()); }

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[string key] => TryGetChildControl(key) as KeyControl;
    }

    public class Pointer : InputDevice
    {
        protected Pointer(string name) : base(name) { position = Add("position", new Vector2Control(false)); }

        public Vector2Control position { get; }
    }

    public sealed class Mouse : Pointer
    {
        Mouse() : base("Mouse")
        {
            delta = Add("delta", new Vector2Control(true));
            scroll = Add("scroll", new Vector2Control(true));
            leftButton = Add("leftButton", new ButtonControl());
            rightButton = Add("rightButton", new ButtonControl());
            middleButton = Add("middleButton", new ButtonControl());
        }

        public static Mouse current { get; } = new Mouse();

        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
    }
}
