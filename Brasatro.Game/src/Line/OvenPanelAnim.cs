/*
 * Animates an oven's panel on each client from the oven state found among its parents. Each frame,
 * Update eases the angles of the power knob, temperature knob and needle toward targets taken from
 * the oven's power, set temperature and actual temperature. Pose then turns each part about the
 * panel normal, measured from the rest rotation that Awake records relative to the oven root.
 * Update also switches glows, lights, the hum loop and the lamp from temperature or power, and
 * rewrites the display text only when it changes.
 */
using Brasatro.Core;
using Brasatro.Game.Audio;
using TMPro;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>Panoul cuptorului animat: comutatorul de pornire si cel de temperatura se rotesc,
    /// acul termometrului urmeaza temperatura reala, iar luminile se aprind cand cuptorul e cald.
    /// Ruleaza local, pe fiecare client, din starea cuptorului parinte.</summary>
    public sealed class OvenPanelAnim : MonoBehaviour
    {
        /// <summary>Unghiul comutatorului de pornire cand cuptorul e pornit.</summary>
        public const float PowerOnDegrees = 90f;
        /// <summary>
        /// Degrees of knob and needle travel for the whole scale; TempAngle maps the temperature
        /// scale onto 0 to 270.
        /// </summary>
        public const float TempSweep = 270f;
        [Tooltip("Normala panoului, in coordonatele radacinii cuptorului (iese din panou spre jucator)")]
        [SerializeField] private Vector3 panelNormal = Vector3.right;
        [SerializeField] private Transform powerKnob, tempKnob, needle;
        [SerializeField] private TMP_Text display;
        [SerializeField] private GameObject[] glows;
        [SerializeField] private Light[] lights;
        [SerializeField] private SfxLoop hum;
        [SerializeField] private Lamp lamp;
        [SerializeField] private float lightMax = 2.2f;
        [Tooltip("Unde arata butonul de temperatura in repaus fata de minim (grade): 0 = repausul e minimul (ora 7:30)")]
        [SerializeField] private float tempZero;

        private IOvenState _oven;
        private Transform _root;
        /// <summary>
        /// Rest rotations are kept in the root's local frame, so turning the whole oven doesn't
        /// disturb the offsets.
        /// </summary>
        private Quaternion _power0, _temp0, _needle0;
        /// <summary>
        /// Angles currently shown, which move gradually toward their targets instead of jumping.
        /// </summary>
        private float _powerDeg, _tempDeg, _needleDeg;
        /// <summary>
        /// Last text written to the display; the comparison avoids assigning the same text every
        /// frame.
        /// </summary>
        private string _shown;

        public void Configure(Vector3 normal, Transform power, Transform temp, Transform needleT,
            TMP_Text text, GameObject[] glow, Light[] light, SfxLoop loop, Lamp onLamp, float zero = 0)
        {
            tempZero = zero;
            panelNormal = normal;
            powerKnob = power; tempKnob = temp; needle = needleT; display = text;
            glows = glow; lights = light; hum = loop; lamp = onLamp;
        }

        void Awake()
        {
            _oven = GetComponentInParent<IOvenState>();
            // When no oven state is found, or it isn't a Component, the panel's own transform is
            // used as the root.
            _root = (_oven as Component)?.transform ?? transform;   // panoul e copil al cuptorului
            _power0 = Rest(powerKnob);
            _temp0 = Rest(tempKnob);
            _needle0 = Rest(needle);
        }

        Quaternion Rest(Transform t) =>
            t == null ? Quaternion.identity : Quaternion.Inverse(_root.rotation) * t.rotation;

        void Turn(Transform t, Quaternion rest, float degrees)
        {
            // The turn about panelNormal is applied in root space and then placed in the world by
            // the root's rotation, so the angle counts from rest in the oven's frame.
            if (t != null) t.rotation = _root.rotation * (Quaternion.AngleAxis(degrees, panelNormal) * rest);
        }

        /// <summary>160°C e la inceputul scalei, 260°C la capatul ei</summary>
        public static float TempAngle(float temp) => Mathf.Clamp01((temp - BeltBake.MinTemp) / (BeltBake.MaxTemp - BeltBake.MinTemp)) * TempSweep;

        void Update()
        {
            if (_oven == null) return;
            float dt = Time.deltaTime;
            // The rates are degrees per second; for example, the power knob reaches 90 degrees in
            // 0.225 s, and the needle is the slowest part.
            _powerDeg = Mathf.MoveTowards(_powerDeg, _oven.PowerOn ? PowerOnDegrees : 0f, 400f * dt);
            _tempDeg = Mathf.MoveTowards(_tempDeg, TempAngle(_oven.SetTemperature), 500f * dt);
            // TempAngle clamps, so the needle stays at 0 below the scale minimum and at 270 above
            // its maximum.
            _needleDeg = Mathf.MoveTowards(_needleDeg, TempAngle(_oven.ActualTemperature), 300f * dt);
            Pose(_powerDeg, _tempDeg, _needleDeg);

            // lumina: de la 100°C in sus, tot mai puternica pana la 260°C, cu o usoara pulsatie
            float heat = Mathf.InverseLerp(100f, 260f, _oven.ActualTemperature);
            // InverseLerp clamps, so heat is 0 at or below 100°C, and both glows and lights are
            // off there.
            bool on = heat > 0f;
            if (glows != null)
                foreach (var g in glows)
                    if (g != null && g.activeSelf != on) g.SetActive(on);
            if (lights != null)
                foreach (var light in lights)
                    if (light != null)
                    {
                        light.enabled = on;
                        // At 180°C, heat is 0.5, so intensity is 2.2 × (0.35 + 0.325) ≈ 1.49,
                        // varied by up to ±6% at a rate of 7 rad/s.
                        light.intensity = lightMax * (0.35f + 0.65f * heat)
                                          * (1f + 0.06f * Mathf.Sin(Time.time * 7f));
                    }
            if (hum != null) hum.SetPlaying(_oven.PowerOn);
            if (lamp != null) lamp.Set(_oven.PowerOn);
            if (display != null)
            {
                string t = _oven.DisplayText;
                // The display is assigned only when the oven's text differs from the last text
                // shown.
                if (t != _shown) { _shown = t; display.text = t; }
            }
        }

        /// <summary>Pune piesele direct la unghiurile date, si cand cuptorul nu ruleaza</summary>
        public void Pose(float powerDeg, float tempDeg, float needleDeg)
        {
            // A null root means Awake hasn't run yet, so calling it here records the rest poses
            // from the current rotations before any turn.
            if (_root == null) Awake();
            Turn(powerKnob, _power0, powerDeg);
            // tempZero shifts both the temperature knob and the needle, which moves where the
            // scale minimum sits relative to rest; the power knob is unaffected.
            Turn(tempKnob, _temp0, tempDeg + tempZero);
            Turn(needle, _needle0, needleDeg + tempZero);
        }
    }
}
