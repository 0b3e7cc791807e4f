/*
 * Builds and caches one colour set per OsStyle. For looks a style up in the static dictionary and,
 * on the first request only, has Make build it and store it, so later calls for that style return
 * the same object. Make has three explicit cases, and its default branch covers every other style
 * value. All colours are set once in Make and have private setters, so a shared theme can't be
 * changed from outside. Pixel, Radius and StartLabel hold no data of their own: each read asks
 * DoorsOs, using Style.
 */
using System.Collections.Generic;
using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The look of one "Doors" style: the desktop, taskbar, window and button colours, plus the
    /// rules <see cref="DoorsOs"/> keeps per style (pixel font, corner radius, Start label).
    /// One shared theme per style.
    /// </summary>
    public sealed class DoorsTheme
    {
        /// <summary>
        /// Filled lazily by For, with one entry for each style that has been asked for; styles
        /// never requested get no theme object.
        /// </summary>
        private static readonly Dictionary<OsStyle, DoorsTheme> Themes = new Dictionary<OsStyle, DoorsTheme>();

        /// <summary>
        /// Set only in Make; the three computed properties below depend on it being set.
        /// </summary>
        public OsStyle Style { get; private set; }
        /// <summary>True for the blocky pixel font of the oldest style.</summary>
        public bool Pixel => DoorsOs.PixelFont(Style);
        /// <summary>
        /// Not stored: each read calls DoorsOs with this theme's Style, so the theme keeps no copy
        /// of these rules.
        /// </summary>
        public int Radius => DoorsOs.CornerRadius(Style);
        public string StartLabel => DoorsOs.StartLabel(Style);

        /// <summary>Wallpaper, top to bottom.</summary>
        public Color DesktopTop { get; private set; }
        public Color DesktopBottom { get; private set; }
        public Color Taskbar { get; private set; }
        public Color TaskbarText { get; private set; }
        /// <summary>The Start button (green on XP, the accent elsewhere).</summary>
        public Color Start { get; private set; }
        public Color Window { get; private set; }
        public Color Border { get; private set; }
        /// <summary>Active title bar, left to right.</summary>
        public Color TitleLeft { get; private set; }
        public Color TitleRight { get; private set; }
        public Color TitleText { get; private set; }
        /// <summary>Body text on the window colour.</summary>
        public Color Text { get; private set; }
        public Color Dim { get; private set; }
        public Color Face { get; private set; }
        public Color Accent { get; private set; }
        public Color AccentText { get; private set; }
        public Color Close { get; private set; }

        public static DoorsTheme For(OsStyle style)
        {
            // On a miss, the chained assignment stores the new theme in the dictionary and also in
            // t. For example, the first For(Doors7) builds a theme, and every later For(Doors7)
            // returns that same instance.
            if (!Themes.TryGetValue(style, out var t)) Themes[style] = t = Make(style);
            return t;
        }

        /// <summary>
        /// Turns 0–255 channel integers into Unity's 0–1 floats, so Rgb(0, 128, 128) gives (0,
        /// 0.502, 0.502, 1). Alpha is passed straight through as 0–1 and is not divided by 255.
        /// </summary>
        private static Color Rgb(int r, int g, int b, float a = 1f) => new Color(r / 255f, g / 255f, b / 255f, a);

        private static DoorsTheme Make(OsStyle s)
        {
            // Each case builds the whole object with an initializer, so every colour property is
            // set for every style.
            switch (s)
            {
                // DesktopTop and DesktopBottom are the same here, so the wallpaper gradient is a
                // flat colour.
                case OsStyle.Doors98:
                    return new DoorsTheme
                    {
                        Style = s, DesktopTop = Rgb(0, 128, 128), DesktopBottom = Rgb(0, 128, 128),
                        Taskbar = Rgb(192, 192, 192), TaskbarText = Color.black, Start = Rgb(192, 192, 192),
                        Window = Rgb(192, 192, 192), Border = Rgb(64, 64, 64),
                        TitleLeft = Rgb(0, 0, 128), TitleRight = Rgb(16, 132, 208), TitleText = Color.white,
                        Text = Color.black, Dim = Rgb(96, 96, 96), Face = Rgb(212, 208, 200),
                        Accent = Rgb(0, 0, 128), AccentText = Color.white, Close = Rgb(192, 192, 192),
                    };
                // Start is a separate green here, not the accent colour used by the other styles.
                case OsStyle.DoorsXP:
                    return new DoorsTheme
                    {
                        Style = s, DesktopTop = Rgb(72, 132, 220), DesktopBottom = Rgb(88, 160, 64),
                        Taskbar = Rgb(36, 94, 220), TaskbarText = Color.white, Start = Rgb(60, 160, 60),
                        Window = Rgb(236, 233, 216), Border = Rgb(0, 60, 190),
                        TitleLeft = Rgb(0, 84, 227), TitleRight = Rgb(61, 149, 255), TitleText = Color.white,
                        Text = Color.black, Dim = Rgb(110, 110, 100), Face = Rgb(245, 244, 236),
                        Accent = Rgb(0, 84, 227), AccentText = Color.white, Close = Rgb(224, 80, 40),
                    };
                // The taskbar alpha of 0.85 makes it see-through; only this case and the default
                // one give an alpha below 1.
                case OsStyle.Doors7:
                    return new DoorsTheme
                    {
                        Style = s, DesktopTop = Rgb(24, 72, 130), DesktopBottom = Rgb(40, 130, 190),
                        Taskbar = Rgb(20, 30, 45, 0.85f), TaskbarText = Color.white, Start = Rgb(40, 110, 180),
                        Window = Rgb(240, 240, 240), Border = Rgb(120, 150, 180),
                        TitleLeft = Rgb(185, 209, 234), TitleRight = Rgb(215, 228, 242), TitleText = Color.black,
                        Text = Color.black, Dim = Rgb(100, 100, 100), Face = Rgb(232, 236, 242),
                        Accent = Rgb(40, 110, 180), AccentText = Color.white, Close = Rgb(200, 60, 50),
                    };
                // Catches any style not named above. TitleLeft equals TitleRight, so the title bar
                // has no gradient.
                default:
                    return new DoorsTheme
                    {
                        Style = s, DesktopTop = Rgb(0, 95, 184), DesktopBottom = Rgb(150, 200, 240),
                        Taskbar = Rgb(238, 238, 238, 0.92f), TaskbarText = Color.black, Start = Rgb(0, 103, 192),
                        Window = Rgb(249, 249, 249), Border = Rgb(200, 200, 200),
                        TitleLeft = Rgb(243, 243, 243), TitleRight = Rgb(243, 243, 243), TitleText = Color.black,
                        Text = Rgb(26, 26, 26), Dim = Rgb(96, 96, 96), Face = Rgb(253, 253, 253),
                        Accent = Rgb(0, 103, 192), AccentText = Color.white, Close = Rgb(196, 43, 28),
                    };
            }
        }
    }
}
