// Stand-in for the TextMeshPro package (TMPro): texts, the font asset with the characters it has,
// and the input field, holding their data; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public class TMP_FontAsset : UnityEngine.Object
    {
        readonly Func<char, bool> _has;
        public TMP_FontAsset(string name, Func<char, bool> has) { this.name = name; _has = has; }

        /// <summary>Whether the font has every character of the text; those it lacks come back in <paramref name="missingCharacters"/>.</summary>
        public bool HasCharacters(string text, out List<char> missingCharacters)
        {
            missingCharacters = new List<char>();
            foreach (var c in text) if (!_has(c) && !missingCharacters.Contains(c)) missingCharacters.Add(c);
            return missingCharacters.Count == 0;
        }
    }

    public static class TMP_Settings
    {
        /// <summary>The project's default font, Liberation Sans: Latin, Greek and Cyrillic letters and the common punctuation.</summary>
        public static TMP_FontAsset defaultFontAsset { get; } =
            new("LiberationSans SDF", c => c < 0x0530 || (c >= 0x1E00 && c < 0x1F00) || (c >= 0x2000 && c < 0x20C0));
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public int maxVisibleCharacters { get; set; } = 99999;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        string _text = "";

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; } = new();
        public SubmitEvent onEndEdit { get; } = new();

        public TMP_FontAsset fontAsset
        {
            get => textComponent?.font;
            set { if (textComponent != null) textComponent.font = value; if (placeholder is TMP_Text p) p.font = value; }
        }

        /// <summary>Cut to the character limit; the text component shows it, the placeholder only while it is empty.</summary>
        public string text
        {
            get => _text;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == _text) return;
                _text = v;
                if (textComponent != null) textComponent.text = v;
                if (placeholder != null) placeholder.enabled = v.Length == 0;
                onValueChanged.Invoke(v);
            }
        }
    }

    public static class TMP_DefaultControls
    {
        public struct Resources { }

        /// <summary>An input field as the editor's menu makes it: background, text area, placeholder and text.</summary>
        public static GameObject CreateInputField(Resources resources)
        {
            var root = new GameObject("InputField (TMP)", typeof(RectTransform), typeof(Image), typeof(TMP_InputField));
            var area = new GameObject("Text Area", typeof(RectTransform), typeof(RectMask2D));
            area.transform.SetParent(root.transform, false);
            var placeholder = new GameObject("Placeholder", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            placeholder.transform.SetParent(area.transform, false);
            placeholder.text = "Enter text...";
            placeholder.fontStyle = FontStyles.Italic;
            var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            text.transform.SetParent(area.transform, false);
            var f = root.GetComponent<TMP_InputField>();
            f.targetGraphic = root.GetComponent<Image>();
            f.textComponent = text;
            f.placeholder = placeholder;
            return root;
        }
    }
}
