using Brasatro.Core;
using Brasatro.Game.UI;
using TMPro;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>The terminal's idle life, client-side only: the prompt types recipe search
    /// terms and erases them; the screen breathes green with the odd CRT flicker; the red button
    /// blinks; the cable sways. No NetworkBehaviour, no network cost - each
    /// client animates its own copy of the same cosmetic show.</summary>
    public sealed class RecipeTerminalAnim : MonoBehaviour
    {
        private static readonly int Emission = Shader.PropertyToID("_EmissionColor");
        private static readonly int Base = Shader.PropertyToID("_BaseColor");
        private static readonly string[] Terms = { "baguette", "bread", "pretzel", "oven" };
        private static readonly Color ScreenGlow = new Color(0.25f, 1f, 0.3f) * 1.1f;
        private const float CharTime = 0.14f, HoldTime = 1.6f, EraseTime = 0.06f, BlinkPeriod = 1.6f;

        private TMP_Text _label;
        private Renderer _screen, _redButton;
        private Transform _cable, _buttonT;
        private Vector3 _buttonBase;
        private MaterialPropertyBlock _screenBlock, _buttonBlock;
        private float _flash;               // spikes to 1 when the player opens the screen, then decays

        private static Transform Find(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        private void Awake()
        {
            _label = transform.Find("Ecran text")?.GetComponent<TMP_Text>();
            _screen = Find(transform, "Screen")?.GetComponent<Renderer>();
            _buttonT = Find(transform, "anim_redbutton");
            if (_buttonT != null)
            {
                _redButton = _buttonT.GetComponent<Renderer>();
                // Blink offsets from this base every frame, so the offset never accumulates.
                _buttonBase = _buttonT.localPosition;   // captured before anything moves it
            }
            _cable = Find(transform, "anim_cable");
            _screenBlock = new MaterialPropertyBlock();
            _buttonBlock = new MaterialPropertyBlock();
        }

        private void OnEnable()  { RecipeScreen.Opened += OnOpened; }
        private void OnDisable() { RecipeScreen.Opened -= OnOpened; }
        private void OnOpened()  { _flash = 1f; }

        private float _t;
        private int _term;
        private string _lastText;

        private void Update()
        {
            _t += Time.deltaTime;
            // The open flash fades from 1 to 0 in 0.4 s.
            _flash = Mathf.MoveTowards(_flash, 0f, Time.deltaTime * 2.5f);
            Type();
            Glow();
            Blink();
            Sway();
        }

        /// <summary>Type the current search term, pause on it, erase it letter by letter, move on.</summary>
        private void Type()
        {
            if (_label == null) return;
            // Modulo keeps the index in range while _term keeps counting up.
            string term = Loc.T(Terms[_term % Terms.Length]);   // localized search term
            float typeT = term.Length * CharTime, holdEnd = typeT + HoldTime,
                  eraseEnd = holdEnd + term.Length * EraseTime;
            // Example with a 5-letter term: typing takes 0.7 s, the hold runs until 2.3 s, and
            // erasing ends at 2.6 s, when the next term starts.
            int shown = _t < typeT ? Mathf.FloorToInt(_t / CharTime)
                      : _t < holdEnd ? term.Length
                      : Mathf.Max(0, term.Length - Mathf.FloorToInt((_t - holdEnd) / EraseTime));
            // Resetting here means the frame that finishes erasing shows an empty prompt rather
            // than a leftover letter.
            if (_t >= eraseEnd) { _t = 0f; _term++; shown = 0; }
            shown = Mathf.Min(shown, term.Length);
            // The cursor toggles every half second, independent of the typing clock.
            bool cursor = (int)(Time.time * 2f) % 2 == 0;
            string text = Loc.T("> RECIPES\nsearch: ") + term.Substring(0, shown) + (cursor ? "_" : " ") + Loc.T("\n[E] open");
            // Writing only changed text avoids making TextMeshPro rebuild its mesh every frame.
            if (text == _lastText) return;
            _lastText = text;
            _label.text = text;
        }

        /// <summary>Brightness breathes gently; a rare dip is a CRT refresh flicker. Opening the
        /// screen flashes it bright.</summary>
        private void Glow()
        {
            if (_screen == null) return;
            float breathe = 0.88f + 0.12f * Mathf.PerlinNoise(Time.time * 25f, 1.3f);
            // Slow perlin instead of Random.value: independent of framerate and never touches the
            // global RNG. The 0.1 branch is rare enough to read as flicker, frequent enough to occur.
            if (Mathf.PerlinNoise(Time.time * 1.3f, 5.5f) > 0.9f) breathe *= 0.6f;
            // Property blocks recolor this renderer without creating a material instance.
            _screen.GetPropertyBlock(_screenBlock);
            _screenBlock.SetColor(Emission, ScreenGlow * breathe + Color.white * _flash * 2f);
            _screenBlock.SetColor(Base, Color.Lerp(new Color(0.1f, 0.55f, 0.18f), new Color(0.8f, 1f, 0.8f), _flash));
            _screen.SetPropertyBlock(_screenBlock);
        }

        private void Blink()
        {
            if (_redButton == null) return;
            // With BlinkPeriod at 1.6 the button is lit for 0.8 s and dark for 0.8 s.
            bool litPhase = Time.time % BlinkPeriod < 0.8f;
            _redButton.GetPropertyBlock(_buttonBlock);
            _buttonBlock.SetColor(Base, litPhase ? new Color(1f, 0.35f, 0.25f) : new Color(0.55f, 0.18f, 0.12f));
            _buttonBlock.SetColor(Emission, litPhase ? new Color(1f, 0.15f, 0.05f) * 1.2f : Color.black);
            _redButton.SetPropertyBlock(_buttonBlock);
            // A tiny press-in while dark - the dim-to-lit swap reads as the button being hit.
            _buttonT.localPosition = _buttonBase + new Vector3(0f, -0.381f, 0.925f) * (litPhase ? 0f : 0.008f);
        }

        private void Sway()
        {
            if (_cable == null) return;
            // Two unrelated frequencies keep the sway from repeating visibly.
            _cable.localRotation = Quaternion.Euler(
                Mathf.Sin(Time.time * 1.7f) * 4f,
                0f,
                Mathf.Sin(Time.time * 1.1f + 1f) * 3f);
        }
    }
}
