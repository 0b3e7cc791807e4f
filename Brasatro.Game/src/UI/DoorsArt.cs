using System;
using System.Collections.Generic;
using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The desktop's art, drawn in code: cursors, the busy ring, rounded boxes, gradients and icons.
    /// Each texture is made once and cached, since the cursors are asked for every frame.
    /// </summary>
    public static class DoorsArt
    {
        public enum Icon { Error, Bakery, Bin, Text, Equipment }

        private static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

        // Rows top to bottom: X outline, . white, o the ink colour.
        private static readonly string[] ArrowRows =
        {
            "X          ", "XX         ", "X.X        ", "X..X       ", "X...X      ", "X....X     ", "X.....X    ",
            "X......X   ", "X.......X  ", "X........X ", "X.....XXXXX", "X..X..X    ", "X.X X..X   ", "XX  X..X   ",
            "X    X..X  ", "     X..X  ", "      X..X ", "      X..X ", "       XX  ",
        };
        private static readonly string[] HourglassRows =
        {
            "XXXXXXXXXXX", "X.........X", " X.......X ", " X.ooooo.X ", "  X.ooo.X  ", "   X.o.X   ", "    X.X    ",
            "   X...X   ", "  X..o..X  ", " X..ooo..X ", " X.ooooo.X ", "X.........X", "XXXXXXXXXXX",
        };

        public static Texture2D Arrow() => Cached("arrow", () => FromRows(ArrowRows, Color.black));

        public static Texture2D Hourglass() => Cached("hourglass", () => FromRows(HourglassRows, new Color(0.85f, 0.7f, 0.3f)));

        /// <summary>The busy ring of the newer styles: a ring in the accent colour fading round to its tail.</summary>
        public static Texture2D Spinner(OsStyle style) => Cached("spinner" + style, () =>
        {
            var accent = DoorsTheme.For(style).Accent;
            return Draw(32, 32, (x, y) =>
            {
                float dx = x - 15.5f, dy = y - 15.5f, r = Mathf.Sqrt(dx * dx + dy * dy);
                if (r < 10f || r > 15f) return Color.clear;
                float turn = (Mathf.Atan2(dy, dx) / (2f * Mathf.PI) + 1f) % 1f;
                return new Color(accent.r, accent.g, accent.b, turn);
            });
        });

        /// <summary>A smooth gradient through the stops, left to right or top to bottom.</summary>
        public static Texture2D Gradient(bool horizontal, params Color[] stops) =>
            Cached("gradient" + horizontal + string.Join("/", stops), () =>
            {
                const int n = 64;
                Color At(float t)
                {
                    float f = t * (stops.Length - 1);
                    int i = Mathf.Min((int)f, stops.Length - 2);
                    return stops.Length == 1 ? stops[0] : Color.Lerp(stops[i], stops[i + 1], f - i);
                }
                // Textures run bottom to top, so the first stop of a vertical gradient is the top row.
                var t = horizontal ? Draw(n, 1, (x, y) => At(x / (n - 1f))) : Draw(1, n, (x, y) => At(1f - y / (n - 1f)));
                t.filterMode = FilterMode.Bilinear;
                t.wrapMode = TextureWrapMode.Clamp;
                return t;
            });

        /// <summary>A 32x32 icon; the oldest style outlines it in black, as its 16-colour icons were.</summary>
        public static Texture2D IconTex(Icon icon, OsStyle style) => Cached("icon" + icon + style, () =>
        {
            Func<int, int, Color> shape = icon switch
            {
                Icon.Error => (x, y) =>
                {
                    float dx = x - 15.5f, dy = y - 15.5f;
                    if (dx * dx + dy * dy > 14f * 14f) return Color.clear;
                    return Mathf.Abs(Mathf.Abs(dx) - Mathf.Abs(dy)) < 1.6f && Mathf.Abs(dx) < 7f ? Color.white : new Color(0.85f, 0.1f, 0.1f);
                },
                Icon.Bakery => (x, y) =>
                    y >= 18 && Mathf.Abs(x - 15.5f) < 31f - y ? new Color(0.65f, 0.25f, 0.15f)
                    : y < 18 && y >= 2 && x >= 5 && x <= 26 ? (x >= 13 && x <= 18 && y < 11 ? new Color(0.45f, 0.3f, 0.15f) : new Color(0.95f, 0.85f, 0.65f))
                    : Color.clear,
                Icon.Bin => (x, y) =>
                    y >= 24 && y <= 26 && x >= 6 && x <= 25 ? new Color(0.4f, 0.4f, 0.42f)
                    : y < 24 && y >= 2 && x >= 8 + (24 - y) / 8 && x <= 23 - (24 - y) / 8 ? (x % 4 == 0 ? new Color(0.45f, 0.45f, 0.47f) : new Color(0.7f, 0.7f, 0.72f))
                    : Color.clear,
                Icon.Text => (x, y) =>
                    x < 6 || x > 25 || y < 2 || y > 29 || (x > 19 && y > 23 && x - 19 > y - 23) ? Color.clear
                    : y % 4 == 0 && y < 24 && x > 8 && x < 23 ? new Color(0.3f, 0.3f, 0.5f) : Color.white,
                _ => (x, y) =>
                    x < 3 || x > 28 || y < 3 || y > 27 ? Color.clear
                    : x >= 7 && x <= 24 && y >= 7 && y <= 18 ? new Color(1f, 0.55f, 0.15f)
                    : y > 22 && x > 20 && x % 3 == 0 ? new Color(0.9f, 0.9f, 0.9f) : new Color(0.35f, 0.36f, 0.38f),
            };
            if (style != OsStyle.Doors98) return Draw(32, 32, shape);
            return Draw(32, 32, (x, y) =>
            {
                var c = shape(x, y);
                if (c.a > 0f) return c;
                for (int d = 0; d < 4; d++)
                {
                    int nx = x + (d == 0 ? 1 : d == 1 ? -1 : 0), ny = y + (d == 2 ? 1 : d == 3 ? -1 : 0);
                    if (nx >= 0 && nx < 32 && ny >= 0 && ny < 32 && shape(nx, ny).a > 0f) return Color.black;
                }
                return Color.clear;
            });
        });

        /// <summary>
        /// A rounded box for 9-slicing: a border round a fill that shades from <paramref name="fill"/>
        /// at the top to <paramref name="light"/> at the bottom. Radius 0 gives square corners.
        /// </summary>
        public static Sprite Round(int radius, Color fill, Color light, Color border, int borderWidth)
        {
            string key = "round" + radius + fill + light + border + borderWidth;
            if (Sprites.TryGetValue(key, out var s) && s != null) return s;
            int edge = Mathf.Max(radius, borderWidth) + 1, size = 2 * edge + 1;
            float half = size / 2f, inner = half - radius;
            var t = Draw(size, size, (x, y) =>
            {
                // Signed distance to the rounded outline: below zero inside.
                float qx = Mathf.Abs(x + 0.5f - half) - inner, qy = Mathf.Abs(y + 0.5f - half) - inner;
                float ox = Mathf.Max(qx, 0f), oy = Mathf.Max(qy, 0f);
                float d = Mathf.Sqrt(ox * ox + oy * oy) + Mathf.Min(Mathf.Max(qx, qy), 0f) - radius;
                var c = d > -borderWidth ? border : Color.Lerp(light, fill, y / (size - 1f));
                c.a *= Mathf.Clamp01(0.5f - d);
                return c;
            });
            t.wrapMode = TextureWrapMode.Clamp;
            s = Sprite.Create(t, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(edge, edge, edge, edge));
            Sprites[key] = s;
            return s;
        }

        private static Texture2D Cached(string key, Func<Texture2D> make)
        {
            if (!Textures.TryGetValue(key, out var t) || t == null)
            {
                Textures[key] = t = make();
                t.name = key;
            }
            return t;
        }

        private static Texture2D FromRows(string[] rows, Color ink)
        {
            int w = rows[0].Length, h = rows.Length;
            var t = Draw(w, h, (x, y) => rows[h - 1 - y][x] switch
            {
                'X' => Color.black,
                '.' => Color.white,
                'o' => ink,
                _ => Color.clear,
            });
            t.filterMode = FilterMode.Point;
            return t;
        }

        /// <summary>A texture of the given size; pixel (0,0) is the bottom left, as the engine lays them out.</summary>
        private static Texture2D Draw(int w, int h, Func<int, int, Color> pixel)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) px[y * w + x] = pixel(x, y);
            t.SetPixels(px);
            t.Apply();
            return t;
        }
    }
}
