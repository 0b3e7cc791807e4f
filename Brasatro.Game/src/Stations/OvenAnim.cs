using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>Oven look: the door swings open (-85deg) for a moment whenever the oven flips hot or
    /// cold, the dial turns with Hot, and glow and fire follow the oven's state.
    ///
    /// Animates the `anim_door` / `anim_dial` transforms when they exist. The loaf inside is shown
    /// while hot, with its material swapped by doneness.</summary>
    public sealed class OvenAnim : MonoBehaviour
    {
        public const float OpenAngle = -85f;
        public const float OpenSeconds = 1.1f;

        [SerializeField] private Renderer loaf;
        [SerializeField] private Material doughMat;
        [SerializeField] private Material bakedMat;
        [SerializeField] private Material burntMat;

        private Oven _oven;
        private Transform _door;
        private Transform _dial;
        private GameObject _glow;   // emissive dial/glow renderer group
        private GameObject _fire;   // shown while the oven is on fire
        private Quaternion _door0;
        private Quaternion _dial0;
        private float _doorAngle;       // eased
        private float _dialAngle;  // dial spins with Hot
        private float _openLeft;     // holds the door open briefly after a flip

        private void Awake()
        {
            _door = Find("anim_door");
            _dial = Find("anim_dial");
            _glow = Find("fx_glow")?.gameObject;
            _fire = Find("fx_fire")?.gameObject;
            if (_door != null) _door0 = _door.localRotation;
            if (_dial != null) _dial0 = _dial.localRotation;
        }

        private Transform Find(string n)
        {
            // Includes inactive children, so parts hidden at start are still found; the first name
            // match wins.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == n) return t;
            return null;
        }

        // Server owns Hot; on clients it arrives through the network variable, so there is
        // nothing else to wire here except turning the door on a flip.
        private void OnEnable()
        {
            // Looked up in OnEnable rather than Awake so the handler is attached once per enable
            // and detached in OnDisable.
            _oven = GetComponentInParent<Oven>();
            if (_oven != null) _oven.Hot.OnValueChanged += OnHot;
        }
        private void OnDisable()
        {
            if (_oven != null) _oven.Hot.OnValueChanged -= OnHot;
        }
        private void OnHot(bool was, bool now)
        {
            _openLeft = OpenSeconds;   // show the door opening on every flip
        }

        private void Update()
        {
            if (_oven == null) return;
            float dt = Time.deltaTime;
            bool hot = _oven.Hot.Value;
            // Clamped at zero so the door test below stays a simple "> 0"; every Hot flip refills
            // it to OpenSeconds.
            _openLeft = Mathf.Max(0f, _openLeft - dt);

            // The door eases at 320 deg/s, so a full swing to -85 takes about 0.27 s of the 1.1 s
            // hold before it starts closing.
            _doorAngle = Mathf.MoveTowards(_doorAngle, _openLeft > 0f ? OpenAngle : 0f, 320f * dt);
            // Reaches 150 degrees in 0.75 s at 200 deg/s and returns to 0 as soon as the oven
            // cools.
            _dialAngle = Mathf.MoveTowards(_dialAngle, hot ? 150f : 0f, 200f * dt);
            Pose(_doorAngle, _dialAngle);

            if (_glow != null && _glow.activeSelf != hot) _glow.SetActive(hot);
            if (_fire != null && _fire.activeSelf != _oven.OnFire.Value) _fire.SetActive(_oven.OnFire.Value);

            if (loaf != null)
            {
                // The loaf renderer is hidden whenever the oven is cold, and its material is left
                // as it was.
                loaf.enabled = hot;
                if (hot)
                {
                    DoughState s = _oven.Inside.Value;
                    // Ruined is tested first, so a state that is both ruined and good shows the
                    // burnt material.
                    loaf.sharedMaterial = Products.IsRuined(s) ? burntMat : Products.IsGood(s) ? bakedMat : doughMat;
                }
            }
        }

        public void Pose(float doorDeg, float dialDeg)
        {
            if (_door != null) _door.localRotation = _door0 * Quaternion.Euler(doorDeg, 0f, 0f);
            // The dial turns about its own forward axis applied before the base rotation; the door
            // instead applies its tilt after the base, in local space.
            if (_dial != null) _dial.localRotation = Quaternion.AngleAxis(dialDeg, Vector3.forward) * _dial0;
        }
    }
}
