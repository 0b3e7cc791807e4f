/*
 * Builds terminal-style visual effects for procedurally made UI. AddScanlines stretches an object
 * over a canvas and attaches TerminalScanOverlay, whose Awake tiles a shared scanline sprite and
 * adds a faint band that TerminalScanBar moves down the screen. Frame draws a border with bright
 * corner brackets out of UiFactory boxes. TerminalButtonFx fades a button to green while it is
 * hovered or selected, and TerminalTypeOn reveals TMP text character by character. The animated
 * effects use unscaled time, so they keep running when the time scale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Brasatro.Core;
using Brasatro.Game.Audio;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The terminal visual effects: scanlines overlay opened with AddScanlines,
    /// click and hover on a button, scanning frame.
    /// </summary>
    public static class Terminal
    {
        public static void AddScanlines(Transform canvas)
        {
            // The object is parented and stretched before TerminalScanOverlay is added, so the
            // overlay's Awake builds its children inside a full-canvas rect.
            var go = new GameObject("Efect scanare", typeof(RectTransform));
            UiFactory.Stretch(go, canvas);
            go.AddComponent<TerminalScanOverlay>();
        }

        /// <summary>
        /// Signature frame around the panel center: solid corner and flat border lines,
        /// generated as UI boxes.
        /// </summary>
        public static void Frame(Transform parent, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            // Box places each line with its pivot at the anchor, and the pivot is then reset to
            // the middle, so every line is centred on pos + p. Raycasts are off so the frame never
            // blocks clicks.
            void Line(string n, Color c, Vector2 p, Vector2 s)
            {
                var img = UiFactory.Box(parent, n, c, anchor, pos + p, s);
                img.raycastTarget = false;
                img.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            }
            var bright = new Color(UiFactory.Green.r, UiFactory.Green.g, UiFactory.Green.b, 0.9f);
            var dim = new Color(UiFactory.Green.r, UiFactory.Green.g, UiFactory.Green.b, 0.35f);
            float w = size.x, h = size.y;
            // Border
            Line("Cadru sus", dim, new Vector2(0, h / 2f), new Vector2(w, 2f));
            Line("Cadru jos", dim, new Vector2(0, -h / 2f), new Vector2(w, 2f));
            Line("Cadru stanga", dim, new Vector2(-w / 2f, 0), new Vector2(2f, h));
            Line("Cadru dreapta", dim, new Vector2(w / 2f, 0), new Vector2(2f, h));
            // Corners
            foreach (int sx in new[] { -1, 1 })
                foreach (int sy in new[] { -1, 1 })
                {
                    // For a 400x300 frame, the top-right horizontal piece sits at (180, 150) and
                    // is 40 wide, so it spans x 160..200 and ends at the corner. The vertical
                    // piece at (200, 130) spans y 110..150.
                    Line("Colt h", bright, new Vector2(sx * (w / 2f - 20f), sy * h / 2f), new Vector2(40f, 4f));
                    Line("Colt v", bright, new Vector2(sx * w / 2f, sy * (h / 2f - 20f)), new Vector2(4f, 40f));
                }
        }
    }

    /// <summary>Interactive button feedback: luminous green on hover and click.</summary>
    public sealed class TerminalButtonFx : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler,
        UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.ISelectHandler,
        UnityEngine.EventSystems.IDeselectHandler
    {
        Image _bg;
        TMP_Text _label;
        Selectable _sel;
        /// <summary>
        /// These are the unhighlighted colors that the highlight blends from.
        /// </summary>
        Color _bgBase, _labelBase;
        bool _hot;
        /// <summary>
        /// _t is the highlight blend, from 0 (base colors) to 1 (full green).
        /// </summary>
        float _t;

        void Awake()
        {
            _bg = GetComponent<Image>();
            _label = GetComponentInChildren<TMP_Text>();
            _sel = GetComponent<Selectable>();
            _bgBase = _bg.color;
            if (_label != null) _labelBase = _label.color;
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e) => _hot = true;
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e) => _hot = false;
        public void OnSelect(UnityEngine.EventSystems.BaseEventData e) => _hot = true;
        public void OnDeselect(UnityEngine.EventSystems.BaseEventData e) => _hot = false;

        void OnDisable()
        {
            _hot = false;
            // Base colors are restored only if a blend was in progress, so a button disabled
            // mid-hover does not stay green when it is enabled again. With _t at 0, Apply then
            // leaves the colors alone.
            if (_t > 0f)
            {
                if (_bg != null) _bg.color = _bgBase;
                if (_label != null) _label.color = _labelBase;
            }
            _t = 0f;
            Apply();
        }

        void Update()
        {
            // A button that is not interactable is treated as not hovered and fades back.
            bool target = _hot && (_sel == null || _sel.interactable);
            // While the button is fully idle, the base colors are resampled, so color changes made
            // by other code become the new base.
            if (_t <= 0f && !target)
            {
                _bgBase = _bg.color;
                if (_label != null) _labelBase = _label.color;
            }
            // At a rate of 8 per second, a full fade in or out takes 0.125 s.
            _t = Mathf.MoveTowards(_t, target ? 1f : 0f, Time.unscaledDeltaTime * 8f);
            Apply();
        }

        void Apply()
        {
            if (_bg == null) return;
            // At 0 the colors are not touched, so other code can set them freely.
            if (_t <= 0f) return;
            _bg.color = Color.Lerp(_bgBase, new Color(UiFactory.Green.r, UiFactory.Green.g,
                UiFactory.Green.b, 0.95f), _t);
            if (_label != null)
                _label.color = Color.Lerp(_labelBase, new Color(0.04f, 0.07f, 0.04f, 1f), _t);
        }
    }

    /// <summary>A bright scanning band that runs down the screen, on top of the panels.</summary>
    public sealed class TerminalScanBar : MonoBehaviour
    {
        RectTransform _bar;
        float _y;

        void Awake() => _bar = GetComponent<RectTransform>();

        void Update()
        {
            // The band moves down 140 units per second. Below -1300 it jumps back to 300, so one
            // pass takes (300 + 1300) / 140 ≈ 11.4 s.
            _y -= Time.unscaledDeltaTime * 140f;
            if (_y < -1300f) _y = 300f;
            _bar.anchoredPosition = new Vector2(0, _y);
        }
    }

    /// <summary>Fullscreen overlay: fine dark scanlines and a bright moving band.</summary>
    public sealed class TerminalScanOverlay : MonoBehaviour
    {
        /// <summary>
        /// Shared by every overlay; it is created once, by the first Awake that finds it null.
        /// </summary>
        static Sprite _lines;

        void Awake()
        {
            if (_lines == null)
            {
                // Pattern 1x4: three transparent lines and one dark line
                var t = new Texture2D(1, 4, TextureFormat.RGBA32, false)
                {
                    filterMode = FilterMode.Point,
                    wrapMode = TextureWrapMode.Repeat
                };
                // Point filtering and repeat wrap keep the lines sharp when tiled; 100 pixels per
                // unit, the canvas's own, give a line every 4 units.
                t.SetPixels(new[] { Color.clear, Color.clear, new Color(0f, 0f, 0f, 0.14f), Color.clear });
                t.Apply();
                _lines = Sprite.Create(t, new Rect(0, 0, 1, 4), new Vector2(0.5f, 0.5f), 100f);
            }

            var overlay = new GameObject("Linii scanare", typeof(RectTransform), typeof(Image));
            UiFactory.Stretch(overlay, transform);
            var img = overlay.GetComponent<Image>();
            img.sprite = _lines;
            // Tiled mode repeats the 1x4 sprite across the whole overlay.
            img.type = Image.Type.Tiled;
            img.raycastTarget = false;

            // The band is anchored to the top center. It is 4000 units wide so it spans any
            // screen, and it is nearly transparent.
            var bar = UiFactory.Box(transform, "Banda scanare",
                new Color(UiFactory.Green.r, UiFactory.Green.g, UiFactory.Green.b, 0.04f),
                new Vector2(0.5f, 1f), Vector2.zero, new Vector2(4000f, 140f));
            bar.raycastTarget = false;
            bar.gameObject.AddComponent<TerminalScanBar>();
        }
    }

    /// <summary>
    /// Terminal typing text effect: TMP set to maxVisibleCharacters, characters
    /// shown at a fixed rate, with a blinking cursor at the end.
    /// </summary>
    public sealed class TerminalTypeOn : MonoBehaviour
    {
        public float charsPerSecond = 28f;
        public bool blinkCursor;

        TMP_Text _text;
        /// <summary>
        /// _full holds the complete text; the TMP text may also carry the cursor suffix.
        /// </summary>
        string _full;
        float _elapsed;

        void Awake()
        {
            _text = GetComponent<TMP_Text>();
            _full = _text.text;
        }

        public void SetText(string text)
        {
            // The component is fetched on demand, so SetText works even if it is called before
            // Awake.
            if (_text == null) _text = GetComponent<TMP_Text>();
            _full = text;
            _text.text = text;
        }

        void OnEnable()
        {
            // Each enable restarts the reveal from zero visible characters.
            _elapsed = 0f;
            if (_text != null)
            {
                _text.text = _full;
                _text.maxVisibleCharacters = 0;
            }
        }

        void Update()
        {
            _elapsed += Time.unscaledDeltaTime;
            // At 28 characters per second, 0.5 s shows 14 characters, and a 40-character line is
            // complete after about 1.43 s.
            int visible = Mathf.FloorToInt(_elapsed * charsPerSecond);
            if (visible < _full.Length)
            {
                _text.maxVisibleCharacters = visible;
                return;
            }
            // int.MaxValue lifts the limit, so the cursor appended below is also visible.
            _text.maxVisibleCharacters = int.MaxValue;
            // The cursor toggles every half second: it is shown while the count of elapsed half
            // seconds is even.
            if (blinkCursor) _text.text = ((int)(_elapsed * 2f) % 2 == 0) ? _full + "_" : _full;
        }
    }
}
