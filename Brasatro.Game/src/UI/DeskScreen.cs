using Brasatro.Core;
using Brasatro.Game.Shift;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Ecranul DE BIROU al terminalului: "Utilaje.exe" pe ecranul in-world al
    /// terminalului.
    ///
    /// Un canvas world-space la centrul ecranului fizic, 4:3 pe monitorul CRT si
    /// 16:9 pe monitorul LCD, dupa nivelul cladirii.
    /// </summary>
    public sealed class DeskScreen : MonoBehaviour
    {
        [Tooltip("Centrul si marimea ecranului CRT / LCD, in spatiul terminalului (le pune constructorul)")]
        [SerializeField] private Vector3 crtCenter;
        [SerializeField] private Vector2 crtSize;
        [SerializeField] private Vector3 lcdCenter;
        [SerializeField] private Vector2 lcdSize;
        [Tooltip("Nivelul cladirii cand nu exista inca ShiftManager (capturi, inceputul retelei)")]
        [SerializeField] private int defaultLevel = 1;

        private DoorsTheme         _theme;
        private UtilajeApp         _app;
        private DoorsUi.DesktopParts _desk;
        private GameObject         _canvas;
        private int  _builtLevel = -1;
        private float _next;
        /// <summary>
        /// The language is part of the cache key so a language change redraws the app even when the
        /// numbers stay the same; -1 never matches a real value, which forces the first refresh.
        /// </summary>
        private (int lvl, int money, int shifts, int mask, Language lang) _shown = (-1, -1, -1, -1, Language.Romanian);

        /// <summary>Aplicatia, pentru statusul primit pe retea (legate / deconectat).</summary>
        public UtilajeApp App => _app;

        /// <summary>Stilul acestui ecran (null pana e construit).</summary>
        public OsStyle? Style => _theme?.Style;

        private void Update()
        {
            if (Time.unscaledTime < _next) return;
            // Unscaled time keeps the four refreshes a second going even when the timescale is
            // zero.
            _next = Time.unscaledTime + 0.25f;
            var sm = ShiftManager.Instance;
            // Fara ShiftManager, nivelul sta la Inspector.
            int lvl = sm != null ? sm.Level.Value : defaultLevel;
            if (lvl != _builtLevel) Build(lvl);
            if (sm != null)
                Show(sm.Level.Value, sm.Money.Value, sm.ShiftsWon.Value, sm.OwnedUpgrades.Value);
            else
                Show(lvl, 0, 0, 0);
            DoorsUi.SetClock(_desk, _theme);
        }

        public void Build(int level)
        {
            // Destroy is deferred and only runs in Play mode, so edit-mode rebuilds need
            // DestroyImmediate or the old canvas would stay next to the new one.
            if (_canvas != null) { if (Application.isPlaying) Destroy(_canvas); else DestroyImmediate(_canvas); }
            _builtLevel = level;
            _theme = DoorsTheme.For(DoorsOs.For(level));
            bool crt = DoorsOs.CrtMonitor(level);
            // Canvasul e 4:3 sau 16:9 dupa tipul real de monitor.
            Vector2 canvasSize = crt ? new Vector2(1280, 960) : new Vector2(1680, 945);
            Vector2 size = crt ? crtSize : lcdSize;

            Vector3 center = crt ? crtCenter : lcdCenter;
            _canvas = new GameObject("Ecran Doors", typeof(RectTransform), typeof(Canvas));
            var root = (RectTransform)_canvas.transform;
            root.SetParent(transform, false);
            _canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            root.sizeDelta = canvasSize;
            // The small negative z keeps the canvas in front of the frame so it does not z-fight
            // with the screen mesh.
            root.localPosition = center + new Vector3(0, 0, -0.009f);   // pe fata ramei, spre player
            root.localRotation = Quaternion.identity;
            // Scara potriveste canvasul pe marimea ecranului fizic.
            float sc = size.x > 0 ? size.x / canvasSize.x : 0.0003f;
            root.localScale = new Vector3(sc, size.y > 0 ? size.y / canvasSize.y : sc, 1f);

            RectTransform host = DoorsUi.Fill(root, "Ecran", 0f);
            // Ecranul cu desktop-ul e TOT canvasul.
            UiFactory.Stretch(host.gameObject, root, 0f);
            host.sizeDelta = Vector2.zero;

            _desk = DoorsUi.Desktop(host, _theme, "Utilaje.exe");
            _app = new UtilajeApp(_desk.Area, _theme, level);
            _app.SetStatus(null);
            // The new app has never drawn anything, so the cache is reset to force the next Show
            // to refresh it.
            _shown = (-1, -1, -1, -1, Loc.Current);
        }

        public void Show(int level, int money, int shifts, int mask)
        {
            // Show can be called from outside before Update, so it builds on demand when the level
            // differs from the built one.
            if (_app == null || level != _builtLevel) Build(level);
            var now = (level, money, shifts, mask, Loc.Current);
            if (now == _shown) return;
            _shown = now;
            _app.Refresh(level, money, shifts, mask);
        }
    }
}
