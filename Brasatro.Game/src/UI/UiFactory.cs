/*
 * Builds UGUI elements in code with a shared set of terminal colors. Canvas and EventSystem set up
 * a scaled overlay canvas and its input, Place and Stretch position a RectTransform under a
 * parent, and Box, Text, LocText, Button, Slider and Input create elements on top of them.
 * Localized text keeps its catalog key in a LocalizedText component. Button assembles a dark box,
 * a click sound, a green outline, a label and TerminalButtonFx in a set order, and Slider wires
 * its fill and handle rects into the Slider component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using TMPro;
using Brasatro.Core;
using Brasatro.Game.Audio;
using Slider = UnityEngine.UI.Slider;
using Image = UnityEngine.UI.Image;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Procedural UI: scenes are built in code, without prefabs, with TextMeshPro for text.
    /// </summary>
    public static class UiFactory
    {
        public static readonly Color Green = new Color32(92, 240, 90, 255);
        public static readonly Color Orange = new Color32(255, 154, 46, 255);
        public static readonly Color Panel = new Color32(40, 40, 40, 208);
        public static readonly Color Background = new Color32(21, 23, 22, 255);

        public static Canvas Canvas(string name, int sortOrder = 0)
        {
            var go = new GameObject(name, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            var c = go.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = sortOrder;
            var s = go.GetComponent<CanvasScaler>();
            // Against 1920x1080 with match 0.5, the scale is the square root of the width ratio
            // times the height ratio. At 3840x2160 one unit is 2 pixels, and at 2560x1080 the
            // scale is √(4/3) ≈ 1.15.
            s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            s.referenceResolution = new Vector2(1920, 1080);
            s.matchWidthOrHeight = 0.5f;
            return c;
        }

        public static void EventSystem()
        {
            // The new Input System UI module
            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
        }

        /// <summary>Anchored element into a parent (anchors and pivot all at the same point).</summary>
        public static RectTransform Place(GameObject go, Transform parent,
                                          Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var rt = go.GetComponent<RectTransform>();
            if (rt == null) rt = go.AddComponent<RectTransform>();
            // With worldPositionStays false, the local layout values set below apply directly
            // under the new parent.
            rt.SetParent(parent, false);
            // With anchors and pivot at one point, pos offsets that point of the element from the
            // same point of the parent. For example, anchor (1,1) with pos (-20,-20) puts the
            // element's top-right corner 20 units in from the parent's top-right corner.
            rt.anchorMin = rt.anchorMax = rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text,
                                           float size, Color color,
                                           Vector2 anchor, Vector2 pos, Vector2 box,
                                           TextAlignmentOptions align = TextAlignmentOptions.Center)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
            Place(go, parent, anchor, pos, box);
            var tmp = go.GetComponent<TextMeshProUGUI>();
            tmp.font = TMP_Settings.defaultFontAsset;
            tmp.text = text;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = align;
            return tmp;
        }

        /// <summary>Text with localization: the catalog key is kept in LocalizedText, updating on language change.</summary>
        public static TextMeshProUGUI LocText(Transform parent, string name, string key,
                                              float size, Color color,
                                              Vector2 anchor, Vector2 pos, Vector2 box,
                                              TextAlignmentOptions align = TextAlignmentOptions.Center)
        {
            // The text is first filled with the current translation of the key, then Localize
            // attaches the key to it.
            var t = Text(parent, name, Loc.T(key), size, color, anchor, pos, box, align);
            Localize(t, key);
            return t;
        }

        /// <summary>Makes an existing text element localized (e.g., one built with font size auto).</summary>
        public static void Localize(TMP_Text text, string key)
        {
            var localized = text.GetComponent<LocalizedText>();
            // An existing LocalizedText is reused, so calling this twice only replaces its key.
            if (localized == null) localized = text.gameObject.AddComponent<LocalizedText>();
            localized.Key = key;
        }

        public static Image Box(Transform parent, string name, Color color,
                                Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            Place(go, parent, anchor, pos, size);
            var img = go.GetComponent<Image>();
            img.color = color;
            return img;
        }
        public static Button Button(Transform parent, string name, string label,
                                    Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var img = Box(parent, name, new Color32(6, 16, 7, 255), anchor, pos, size);
            var b = img.gameObject.AddComponent<Button>();
            // With transitions off, the button's own color tinting never fights the colors that
            // TerminalButtonFx blends.
            b.transition = Selectable.Transition.None; // the effect is TerminalButtonFx: full green on hover/press
            img.gameObject.AddComponent<UiClickSound>();
            // Signature terminal border, phosphor glow
            var outline = img.gameObject.AddComponent<Outline>();
            outline.effectColor = Green;
            outline.effectDistance = new Vector2(2, -2);

            // A non-empty label is always treated as a catalog key, never as literal text.
            if (string.IsNullOrEmpty(label)) // no localization key
                Text(img.transform, "Text", label, 34, Green, new Vector2(0.5f, 0.5f), Vector2.zero, size);
            else
                LocText(img.transform, "Text", label, 34, Green, new Vector2(0.5f, 0.5f), Vector2.zero, size);
            // Added after the label, so its Awake finds the label to darken.
            img.gameObject.AddComponent<TerminalButtonFx>();
            return b;
        }

        public static RectTransform Stretch(GameObject go, Transform parent, float margin = 0f)
        {
            var rt = go.GetComponent<RectTransform>();
            if (rt == null) rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            // margin insets every edge, so a margin of 10 on a 200x100 parent gives a 180x80 rect.
            rt.offsetMin = new Vector2(margin, margin);
            rt.offsetMax = new Vector2(-margin, -margin);
            return rt;
        }
        /// <summary>Slider with Fill Area/Handle Area, and its Inspector fields already wired.</summary>
        public static Slider Slider(Transform parent, string name,
                                    Vector2 anchor, Vector2 pos, Vector2 size,
                                    float min, float max)
        {
            // The track is 40% of the requested height and the handle 60%, so the handle overhangs
            // it: a size.y of 50 gives a 20-high track and a 30-high handle.
            var root = Box(parent, name, new Color(0.34f, 0.34f, 0.34f), anchor, pos, new Vector2(size.x, size.y * 0.4f));

            var fillArea = new GameObject("Fill Area", typeof(RectTransform));
            Stretch(fillArea, root.transform);
            // The zero anchor and size from Box are replaced right away by Stretch. The Slider
            // then moves fillRect's anchors to match its value.
            var fill = Box(fillArea.transform, "Fill", Green, Vector2.zero, Vector2.zero, Vector2.zero);
            Stretch(fill.gameObject, fillArea.transform);

            var handleArea = new GameObject("Handle Area", typeof(RectTransform));
            var har = Stretch(handleArea, root.transform);
            // The handle area is inset 12 units on each side, half of the 24-wide handle, so at
            // both ends the handle stays within the track.
            har.offsetMin = new Vector2(12f, 0f); har.offsetMax = new Vector2(-12f, 0f);
            var handle = Box(handleArea.transform, "Handle", Color.white,
                             new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
            handle.rectTransform.sizeDelta = new Vector2(24f, size.y * 0.6f);

            var sl = root.gameObject.AddComponent<Slider>();
            sl.fillRect = fill.rectTransform;
            sl.handleRect = handle.rectTransform;
            // The handle is the target graphic, so the Slider's transitions act on it.
            sl.targetGraphic = handle;
            sl.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
            sl.minValue = min; sl.maxValue = max;
            return sl;
        }
        public static TextMeshProUGUI Label(Button b)
        {
            // Returns the first TextMeshProUGUI under the button, which for buttons built by
            // Button is the label; the result is null if there is none.
            return b.GetComponentInChildren<TextMeshProUGUI>();
        }

        /// <summary>TMP input field in plain terminal style (built from TMP's default controls).</summary>
        public static TMP_InputField Input(Transform parent, string name, string placeholder,
                                           Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var go = TMP_DefaultControls.CreateInputField(new TMP_DefaultControls.Resources());
            go.name = name;
            Place(go, parent, anchor, pos, size);
            go.GetComponent<Image>().color = new Color(0.12f, 0.12f, 0.12f, 1f);
            var f = go.GetComponent<TMP_InputField>();
            // Inactive children are included, so the placeholder and the typed text get the same
            // font, size and color.
            foreach (var t in go.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                t.font = TMP_Settings.defaultFontAsset;
                t.fontSize = 34;
                t.alignment = TextAlignmentOptions.Center;
                t.color = Green;
            }
            // The placeholder argument is a catalog key, not literal text. The cast requires the
            // placeholder graphic to be a TextMeshProUGUI.
            Localize((TextMeshProUGUI)f.placeholder, placeholder);
            f.placeholder.color = new Color(0.36f, 0.94f, 0.35f, 0.4f);
            // At most a player name's length can be typed.
            f.characterLimit = PlayerNames.MaxLength;
            f.fontAsset = TMP_Settings.defaultFontAsset;
            return f;
        }
    }
}
