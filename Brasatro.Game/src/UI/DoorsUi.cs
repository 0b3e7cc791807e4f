/*
 * Composes the desktop, its windows and controls from UiFactory primitives, with every image and
 * sprite taken from DoorsArt and every colour, radius and font choice from the theme passed in.
 * Desktop lays down wallpaper, the icon area and the taskbar, then fills the clock once through
 * SetClock; the clock advances only when the caller calls SetClock again with the returned parts.
 * Window stacks the frame, the title bar and the body. Button and Text are reused inside both, so
 * a change to them alters every title bar and taskbar entry. The part classes hand back the pieces
 * that callers still need to fill, wire or update.
 */
using System;
using System.Globalization;
using Brasatro.Core;
using Brasatro.Game.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Builds the retro "Doors" desktop in code, in the style of a <see cref="DoorsTheme"/>: the
    /// desktop with its icons and taskbar, windows, buttons, texts and images. The same parameters
    /// as <see cref="UiFactory"/> (parent, name, anchor, pos, size); images ignore clicks unless the
    /// caller turns them on.
    /// </summary>
    public static class DoorsUi
    {
        /// <summary>
        /// Anchor points in the parent's 0..1 space. Text reads the same vectors to choose its
        /// alignment.
        /// </summary>
        public static readonly Vector2 Center = new Vector2(0.5f, 0.5f);
        public static readonly Vector2 TopLeft = new Vector2(0f, 1f);
        public static readonly Vector2 TopRight = new Vector2(1f, 1f);
        public static readonly Vector2 Left = new Vector2(0f, 0.5f);
        public static readonly Vector2 Right = new Vector2(1f, 0.5f);
        public static readonly Vector2 Bottom = new Vector2(0.5f, 0f);
        public static readonly Vector2 BottomLeft = new Vector2(0f, 0f);
        public static readonly Vector2 BottomRight = new Vector2(1f, 0f);

        /// <summary>
        /// Both the bottom offset of Area and the taskbar's height use this value, so windows
        /// placed in Area end where the bar begins.
        /// </summary>
        private const float TaskbarHeight = 48f;

        /// <summary>A text whose words can be changed after it is built.</summary>
        public sealed class Label
        {
            /// <summary>
            /// Exposed so callers can restyle the text after it is built, as Window does when it
            /// bolds the caption.
            /// </summary>
            public readonly TextMeshProUGUI Tmp;
            public Label(TextMeshProUGUI tmp) { Tmp = tmp; }
            public string Text { get => Tmp.text; set => Tmp.text = value; }
        }

        /// <summary>
        /// Clock is kept so SetClock can rewrite it later without searching the hierarchy.
        /// </summary>
        public sealed class DesktopParts
        {
            public RectTransform Root;
            /// <summary>The desktop above the taskbar, where program windows go.</summary>
            public RectTransform Area;
            public Label Clock;
        }

        public sealed class WindowParts
        {
            public RectTransform Root;
            /// <summary>The client area under the title bar.</summary>
            public RectTransform Body;
            public Button Close;
            public Label Title;
        }

        public sealed class ButtonParts
        {
            public Button Button;
            public Label Label;
        }

        /// <summary>An empty rect filling the parent, <paramref name="margin"/> in from each side.</summary>
        public static RectTransform Fill(RectTransform parent, string name, float margin)
        {
            return UiFactory.Stretch(new GameObject(name, typeof(RectTransform)), parent, margin);
        }

        public static Image Img(Transform parent, string name, Color color, Vector2 anchor, Vector2 pos, Vector2 size, Sprite sprite = null)
        {
            var img = UiFactory.Box(parent, name, color, anchor, pos, size);
            img.raycastTarget = false;
            if (sprite != null)
            {
                img.sprite = sprite;
                // Sliced keeps the 9-slice corners from DoorsArt.Round at their pixel size while
                // the middle stretches to the box. The tint colour multiplies the sprite, so
                // callers pass white to keep the sprite's own colours.
                img.type = Image.Type.Sliced;
            }
            return img;
        }

        /// <summary>A raw image filling nothing yet: the caller places or stretches it.</summary>
        public static RawImage Raw(Transform parent, string name, Texture texture)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(RawImage));
            go.transform.SetParent(parent, false);
            var raw = go.GetComponent<RawImage>();
            raw.texture = texture;
            raw.raycastTarget = false;
            return raw;
        }

        public static RawImage Raw(Transform parent, string name, Texture texture, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            var raw = Raw(parent, name, texture);
            UiFactory.Place(raw.gameObject, parent, anchor, pos, size);
            return raw;
        }

        /// <summary>A text aligned to the side of its anchor (top-left anchor: top-left text).</summary>
        public static Label Text(Transform parent, DoorsTheme theme, string name, string text, float size, Color color,
                                 Vector2 anchor, Vector2 pos, Vector2 box)
        {
            // Anchors above the middle align to the top and anchors below it align to the bottom;
            // x picks the side the same way. For example, (0,1) gives TopLeft, (1,0.5) gives
            // Right, and an anchor of exactly 0.5 on an axis falls to the centre case.
            var align = anchor.y > 0.5f
                ? (anchor.x < 0.5f ? TextAlignmentOptions.TopLeft : anchor.x > 0.5f ? TextAlignmentOptions.TopRight : TextAlignmentOptions.Top)
                : anchor.y < 0.5f
                    ? (anchor.x < 0.5f ? TextAlignmentOptions.BottomLeft : anchor.x > 0.5f ? TextAlignmentOptions.BottomRight : TextAlignmentOptions.Bottom)
                    : (anchor.x < 0.5f ? TextAlignmentOptions.Left : anchor.x > 0.5f ? TextAlignmentOptions.Right : TextAlignmentOptions.Center);
            var tmp = UiFactory.Text(parent, name, text, size, color, anchor, pos, box, align);
            tmp.raycastTarget = false;
            // The oldest style draws bold system text.
            if (theme.Pixel) tmp.fontStyle = FontStyles.Bold;
            return new Label(tmp);
        }

        public static ButtonParts Button(Transform parent, DoorsTheme theme, string name, string label, Vector2 anchor, Vector2 pos,
                                         Vector2 size, float fontSize, bool accent = false)
        {
            var face = accent ? theme.Accent : theme.Face;
            // Round shades from fill at the top to light at the bottom, so Shade(face, 0.92) gives
            // a slightly darker lower edge. The radius is capped at 6 so small buttons keep
            // sensible corners.
            var img = Img(parent, name, Color.white, anchor, pos, size,
                DoorsArt.Round(Mathf.Min(theme.Radius, 6), face, Shade(face, 0.92f), theme.Border, 1));
            // Img turned clicks off, and the button needs them back on to receive presses.
            img.raycastTarget = true;
            var b = img.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            img.gameObject.AddComponent<UiClickSound>();
            // The label takes the whole button box and is centred in it.
            var text = Text(img.transform, theme, "Text", label, fontSize, accent ? theme.AccentText : theme.Text, Center, Vector2.zero, size);
            return new ButtonParts { Button = b, Label = text };
        }

        /// <summary>
        /// A window: frame, title bar with icon, title and close box, and the body below it. A
        /// <paramref name="dialog"/> has only the close box; a program window also shows minimise
        /// and maximise.
        /// </summary>
        public static WindowParts Window(Transform parent, DoorsTheme theme, string name, string title, DoorsArt.Icon icon,
                                         Vector2 anchor, Vector2 pos, Vector2 size, bool dialog)
        {
            // The inset keeps the title bar and body inside the 2-unit frame border, with one
            // extra unit when the corners are rounded.
            float bar = theme.Pixel ? 36f : 40f, inset = theme.Radius > 0 ? 4f : 3f;
            var frame = Img(parent, name, Color.white, anchor, pos, size,
                DoorsArt.Round(theme.Radius, theme.Window, theme.Window, theme.Border, 2));
            // The frame takes the clicks that miss the controls, so nothing behind a window gets them.
            frame.raycastTarget = true;

            var titleBar = Raw(frame.transform, "Bara titlu", DoorsArt.Gradient(true, theme.TitleLeft, theme.TitleRight));
            var tr = titleBar.rectTransform;
            // The anchors stretch the bar across the top. The pivot at the top lets -inset move it
            // down from the top edge, and the negative width trims inset from each side.
            tr.anchorMin = TopLeft; tr.anchorMax = TopRight; tr.pivot = new Vector2(0.5f, 1f);
            tr.anchoredPosition = new Vector2(0f, -inset);
            tr.sizeDelta = new Vector2(-2f * inset, bar);
            // The icon is square and 12 smaller than the bar, leaving 6 above and 6 below it.
            Raw(tr, "Iconita", DoorsArt.IconTex(icon, theme.Style), Left, new Vector2(8f, 0f), new Vector2(bar - 12f, bar - 12f));
            // The caption width is the window width less room for the buttons, with a floor of
            // 400. For example, with width 900 and bar 40 it is 900-120-80 = 700, and with width
            // 500 it would be 300, so the floor makes it 400.
            var caption = Text(tr, theme, "Titlu", title, theme.Pixel ? 24f : 20f, theme.TitleText,
                Left, new Vector2(bar, 0f), new Vector2(Mathf.Max(size.x - 3f * bar - 80f, 400f), bar));
            caption.Tmp.fontStyle |= FontStyles.Bold;

            var close = Button(tr, theme, "Inchide", "×", Right, new Vector2(-4f, 0f), new Vector2(bar - 8f, bar - 8f), bar * 0.6f);
            // The sprite Button built is replaced so the close box uses the theme's close colour.
            close.Button.GetComponent<Image>().sprite = DoorsArt.Round(Mathf.Min(theme.Radius, 4), theme.Close, Shade(theme.Close, 0.9f), theme.Border, 1);
            if (!dialog)
                for (int i = 1; i <= 2; i++)
                {
                    // Each box steps left by bar-4, which is its width of bar-8 plus a 4-unit gap.
                    // With bar 40 the offsets are -40 and -76, and the close box is at -4.
                    var box = Img(tr, i == 1 ? "Maximizeaza" : "Minimizeaza", Color.white, Right, new Vector2(-4f - i * (bar - 4f), 0f),
                        new Vector2(bar - 8f, bar - 8f), DoorsArt.Round(Mathf.Min(theme.Radius, 4), theme.Face, Shade(theme.Face, 0.92f), theme.Border, 1));
                    // A hollow square: the fill matches the face, and only the 2-wide border in
                    // the text colour shows.
                    if (i == 1) Img(box.transform, "Semn", Color.white, Center, Vector2.zero, new Vector2(bar * 0.4f, bar * 0.35f),
                        DoorsArt.Round(0, theme.Face, theme.Face, theme.Text, 2));
                    else Text(box.transform, theme, "Text", "_", bar * 0.5f, theme.Text, Center, Vector2.zero, new Vector2(bar, bar));
                }

            var body = new GameObject("Continut", typeof(RectTransform));
            var br = UiFactory.Stretch(body, frame.transform, inset);
            // The top edge drops by inset+bar+2, so the body starts 2 units below the title bar's
            // bottom.
            br.offsetMax = new Vector2(-inset, -(inset + bar + 2f));
            return new WindowParts { Root = frame.rectTransform, Body = br, Close = close.Button, Title = caption };
        }

        /// <summary>
        /// The desktop filling <paramref name="host"/>: wallpaper, the icons down the left, and the
        /// taskbar with Start, the running program and the clock (Doors 11 adds search and weather).
        /// </summary>
        public static DesktopParts Desktop(RectTransform host, DoorsTheme theme, string programTitle)
        {
            var root = Fill(host, "Desktop", 0f);
            // With horizontal set to false the gradient runs from DesktopTop at the top to
            // DesktopBottom at the bottom.
            UiFactory.Stretch(Raw(root, "Tapet", DoorsArt.Gradient(false, theme.DesktopTop, theme.DesktopBottom)).gameObject, root, 0f);

            var area = Fill(root, "Zona", 0f);
            // Raising the bottom edge by the taskbar height keeps Area clear of the bar.
            area.offsetMin = new Vector2(0f, TaskbarHeight);
            float font = theme.Pixel ? 22f : 18f;
            var icons = new[] { (DoorsArt.Icon.Bakery, "My Bakery"), (DoorsArt.Icon.Bin, "Reject bin"), (DoorsArt.Icon.Text, "Recipes.txt") };
            for (int i = 0; i < icons.Length; i++)
            {
                // The icons sit 120 apart down the left side, at y = -20, -140 and -260.
                var y = -20f - i * 120f;
                Raw(area, "Iconita " + icons[i].Item2, DoorsArt.IconTex(icons[i].Item1, theme.Style), TopLeft, new Vector2(30f, y), new Vector2(64f, 64f));
                // The English text doubles as the catalog key. The label sits 68 below the 64-high
                // icon's position.
                LocText(area, theme, icons[i].Item2, font, Color.white, TopLeft, new Vector2(2f, y - 68f), new Vector2(120f, 40f));
            }

            var bar = Img(root, "Bara de activitati", theme.Taskbar, Bottom, Vector2.zero, Vector2.zero);
            var br = bar.rectTransform;
            // The bar is placed first with zero size. The anchors then stretch it along the bottom
            // edge, where a width delta of 0 means full width.
            br.anchorMin = BottomLeft; br.anchorMax = BottomRight;
            br.sizeDelta = new Vector2(0f, TaskbarHeight);
            // Doors11 groups Start, the program and the search around the screen's centre; the
            // other styles line up from the left.
            bool centred = theme.Style == OsStyle.Doors11;
            // Without a Start label the button shrinks to a 44-wide square.
            var start = Img(br, "Start", theme.Start, centred ? Center : Left, new Vector2(centred ? -120f : 4f, 0f),
                new Vector2(theme.StartLabel.Length > 0 ? 120f : 44f, TaskbarHeight - 8f),
                DoorsArt.Round(Mathf.Min(theme.Radius, 8), theme.Start, Shade(theme.Start, 0.85f), theme.Border, 1));
            Text(start.transform, theme, "Text", theme.StartLabel, font + 2f, theme.Style == OsStyle.Doors98 ? Color.black : Color.white,
                Center, Vector2.zero, start.rectTransform.sizeDelta).Tmp.fontStyle = FontStyles.Bold | FontStyles.Italic;
            // On the left, 140 clears the 120-wide Start button placed at 4.
            var task = Img(br, "Program", Color.white, centred ? Center : Left, new Vector2(centred ? 40f : 140f, 0f), new Vector2(220f, TaskbarHeight - 8f),
                DoorsArt.Round(Mathf.Min(theme.Radius, 6), theme.Face, Shade(theme.Face, 0.9f), theme.Border, 1));
            Raw(task.transform, "Iconita", DoorsArt.IconTex(DoorsArt.Icon.Equipment, theme.Style), Left, new Vector2(6f, 0f), new Vector2(28f, 28f));
            Text(task.transform, theme, "Text", programTitle, font, theme.Text, Left, new Vector2(40f, 0f), new Vector2(176f, TaskbarHeight - 8f));
            if (centred)
            {
                var search = Img(br, "Cautare", Color.white, Center, new Vector2(-290f, 0f), new Vector2(200f, TaskbarHeight - 12f),
                    DoorsArt.Round(6, theme.Face, theme.Face, theme.Border, 1));
                LocText(search.transform, theme, "Search", font, theme.Dim, Center, Vector2.zero, new Vector2(200f, TaskbarHeight - 12f));
                LocText(br, theme, "Weather 22°", font, theme.TaskbarText, Left, new Vector2(12f, 0f), new Vector2(160f, TaskbarHeight));
            }
            // Built empty and filled by SetClock just below.
            var clock = Text(br, theme, "Ceas", "", font, theme.TaskbarText, Right, new Vector2(-12f, 0f), new Vector2(130f, TaskbarHeight));
            var parts = new DesktopParts { Root = root, Area = area, Clock = clock };
            SetClock(parts, theme);
            return parts;
        }

        /// <summary>The taskbar clock: the time, and the date under it from Doors 7 on.</summary>
        public static void SetClock(DesktopParts desk, DoorsTheme theme)
        {
            var now = DateTime.Now;
            // Invariant culture fixes the separators whatever the system locale. The comparison
            // relies on the OsStyle order, so the date shows for Doors7 and every style declared
            // after it.
            desk.Clock.Text = now.ToString(theme.Style >= OsStyle.Doors7 ? "HH:mm\ndd.MM.yyyy" : "HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>The colour darkened for the lower half of a raised face, its alpha kept.</summary>
        private static Color Shade(Color c, float k) => new Color(c.r * k, c.g * k, c.b * k, c.a);

        /// <summary>A text shown from a catalog key, following the language.</summary>
        public static Label LocText(Transform parent, DoorsTheme theme, string key, float size, Color color, Vector2 anchor, Vector2 pos, Vector2 box)
        {
            // Loc.T supplies the current language's text at once. The key also names the object.
            var label = Text(parent, theme, key, Loc.T(key), size, color, anchor, pos, box);
            // The key is attached so the text can be shown again in another language without
            // rebuilding the label.
            UiFactory.Localize(label.Tmp, key);
            return label;
        }
    }
}
