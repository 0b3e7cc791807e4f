/*
 * Draws a full-screen overlay with a monitor, a fake desktop and an upgrade shop app, and rebuilds
 * it whenever the shift level changes. Open reaches the single stored instance, and Show builds
 * the monitor if needed, unlocks the cursor and pushes in the state. While open, each Update moves
 * a drawn pointer, handles Escape and Enter, animates the busy cursor and calls Refresh. Refresh
 * passes the shift manager's level, money, shifts won and upgrade mask to the app only when those
 * values or the language change. Buy checks the shown state locally and asks the terminal only on
 * an Ok verdict. Preview renders given values without opening the screen.
 */
using Brasatro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// EnsureBuilt stores this component in the static field that every static member reads.
    /// </summary>
    public sealed class UpgradeScreen : MonoBehaviour
    {
        /// <summary>Frame-ul in care tocmai s-a inchis (site-ul are aceeasi tasta): il consuma, sa nu mai areteze utilajul.</summary>
        public static int ClosedFrame { get; private set; } = -1;
        /// <summary>
        /// Static members return null, false or do nothing while this is null.
        /// </summary>
        private static UpgradeScreen _instance;
        /// <summary>
        /// Show refuses to open while this is true, so a second Open call is ignored.
        /// </summary>
        public static bool IsOpen { get; private set; }
        /// <summary>
        /// Stays null until Build has run at least once.
        /// </summary>
        public static UtilajeApp App => _instance != null ? _instance._app : null;
        /// <summary>
        /// True only while the error veil is active; Buy, Update and Escape handling depend on it.
        /// </summary>
        public static bool ErrorShowing => _instance != null && _instance._error != null && _instance._error.activeSelf;

        private InputAction _escape;
        private InputAction _enter;
        private GameObject _root;
        private GameObject _monitor;
        private GameObject _error;
        private RectTransform _display;
        private RectTransform _pointer;
        private RawImage _pointerImg;
        private Image _busyRing;
        private DoorsTheme _theme;
        private UtilajeApp _app;
        private DoorsUi.DesktopParts _desk;
        private Stations.UpgradeTerminal _terminal;
        /// <summary>
        /// After an accepted purchase, the pointer shows busy for this many unscaled seconds and
        /// further buys are ignored.
        /// </summary>
        private const float BusySeconds = 0.9f;
        /// <summary>
        /// The clock is redrawn when unscaled time reaches this value; it starts at zero, so the
        /// first open Update draws it.
        /// </summary>
        private float _nextClock;
        /// <summary>
        /// A value of -1 means idle; Update sets it back to -1 once the cooldown has passed.
        /// </summary>
        private float _busyUntil = -1f;
        /// <summary>
        /// Build resets this, so the boot sound plays once per rebuilt monitor.
        /// </summary>
        private bool _booted;

        /// <summary>Stilul cu care e construit checkout-ul (asta vrea testul - nu se uita la pixeli).</summary>
        public static OsStyle? BuiltStyle => _instance != null && _instance._app != null ? _instance._theme.Style : (OsStyle?)null;

        public static void Open(Stations.UpgradeTerminal terminal)
        {
            // Does nothing when no instance exists.
            if (_instance != null) _instance.Show(terminal);
        }

        /// <summary>"Cumpara - 60x" citit din ecran - testul se uita la asta, nu deschide fereastra.</summary>
        public static string BuyLabelOf(UpgradeId id) => App?.BuyButton(id)?.Label.Text;

        private void Awake()
        {
            EnsureBuilt();
        }
        public void EnsureBuilt()
        {
            // Returns early once the root exists, so Awake and Preview can both call it safely.
            if (_root != null) return;
            _instance = this;
            _escape = new InputAction("UtilajePauza", InputActionType.Button, "<Keyboard>/escape");
            _enter = new InputAction("UtilajeEnter", InputActionType.Button, "<Keyboard>/enter");
            // Both Enter keys dismiss the error window.
            _enter.AddBinding("<Keyboard>/numpadEnter");
            // Un singur EventSystem (Launcher-ul face asta; multe => UI inert).
            var scrim = UiFactory.Box(transform, "Ecran utilaje", new Color(0.02f, 0.02f, 0.03f, 0.88f), DoorsUi.Center, Vector2.zero, Vector2.zero);
            UiFactory.Stretch(scrim.gameObject, transform, 0f);
            _root = scrim.gameObject;
            // The root stays hidden; the monitor is built later by Show or Preview.
            _root.SetActive(false);
            IsOpen = false;
            // Actions are enabled here only in play mode on an active component; OnEnable enables
            // them otherwise.
            if (Application.isPlaying && isActiveAndEnabled)
            {
                _escape.Enable();
                _enter.Enable();
            }
        }
        private void OnEnable()
        {
            _escape?.Enable();
            _enter?.Enable();
        }
        private void OnDisable()
        {
            _escape?.Disable();
            _enter?.Disable();
        }
        private void OnDestroy()
        {
            // Clears the static only if it still points here, so destroying another instance
            // leaves the live one reachable.
            if (_instance == this) _instance = null;
            IsOpen = false;
            _escape?.Dispose();
            _enter?.Dispose();
        }

        private void Build(int level)
        {
            // Outside play mode Destroy is not allowed, so the old monitor is removed with
            // DestroyImmediate.
            if (_monitor != null) { if (Application.isPlaying) Destroy(_monitor); else DestroyImmediate(_monitor); }
            _theme = DoorsTheme.For(DoorsOs.For(level));
            bool crt = DoorsOs.CrtMonitor(level);
            // CRT levels get a 4:3 display; the rest get 16:9.
            Vector2 display = crt ? new Vector2(1280f, 960f) : new Vector2(1680f, 945f);
            _monitor = BuildMonitor(_root.transform, crt, display, out _display);

            _desk = DoorsUi.Desktop(_display, _theme, "Utilaje.exe");
            _app = new UtilajeApp(_desk.Area, _theme, level);
            _app.OnBuy = Buy;
            _app.OnMoveOn = MoveOn;
            // The app's own close button shuts the whole screen.
            _app.Window.Close.onClick.AddListener(Close);
            _app.SetStatus(null);

            BuildError();
            if (crt) Scanlines(_display);
            _pointerImg = DoorsUi.Raw(_display, "Cursor", DoorsArt.Arrow(), DoorsUi.TopLeft, Vector2.zero, new Vector2(24f, 38f));
            _pointer = _pointerImg.rectTransform;
            var spinner = DoorsArt.Spinner(_theme.Style);
            // The ring is a child of the pointer so it follows the cursor, offset to its lower
            // right.
            _busyRing = DoorsUi.Img(_pointer, "Incarcare", Color.white, DoorsUi.TopLeft, new Vector2(20f, -24f),
                new Vector2(40f, 40f), Sprite.Create(spinner, new Rect(0, 0, spinner.width, spinner.height), new Vector2(0.5f, 0.5f)));
            _busyRing.rectTransform.pivot = DoorsUi.Center;
            _busyRing.gameObject.SetActive(false);
            _booted = false;
            // Level -1 never matches real data, so the next Fill always reaches the new app even
            // if the values are unchanged.
            _shown = (-1, -1, -1, -1, Loc.Current);
        }

        private static GameObject BuildMonitor(Transform parent, bool crt, Vector2 display, out RectTransform screen)
        {
            // Adds the bezel around the display: a CRT 1280x960 gives 1420x1064, and a flat
            // 1680x945 gives 1730x985.
            var size = crt ? display + new Vector2(140f, 104f) : display + new Vector2(50f, 40f);
            var housing = DoorsUi.Img(parent, "Monitor", Color.white, DoorsUi.Center, new Vector2(0f, crt ? -4f : 0f), size,
                crt ? DoorsArt.Round(40, new Color(0.9f, 0.87f, 0.78f), new Color(0.78f, 0.74f, 0.63f), new Color(0.45f, 0.42f, 0.35f), 3)
                    : DoorsArt.Round(14, new Color(0.13f, 0.13f, 0.14f), new Color(0.08f, 0.08f, 0.09f), new Color(0.30f, 0.30f, 0.32f), 2));
            // Lets the bezel catch pointer clicks instead of letting them pass to UI behind it.
            housing.raycastTarget = true;
            if (crt)
            {
                DoorsUi.Img(housing.transform, "Adancitura", Color.white, DoorsUi.Center, new Vector2(0f, 14f), display + new Vector2(40f, 40f),
                    DoorsArt.Round(24, new Color(0.16f, 0.16f, 0.16f), new Color(0.25f, 0.25f, 0.24f), new Color(0.5f, 0.47f, 0.40f), 2));
            }
            // RectMask2D clips everything drawn on the desktop to the display area.
            var go = new GameObject("Ecran", typeof(RectTransform), typeof(RectMask2D), typeof(Image));
            screen = UiFactory.Place(go, housing.transform, DoorsUi.Center, new Vector2(0f, crt ? 14f : 2f), display);
            go.GetComponent<Image>().color = Color.black;
            var brand = UiFactory.Text(housing.transform, "Marca", crt ? "BakeView 15\"" : "BakeView HD", 18f,
                crt ? new Color(0.35f, 0.32f, 0.26f) : new Color(0.60f, 0.60f, 0.62f), DoorsUi.Bottom, new Vector2(0f, crt ? 10f : 4f),
                new Vector2(300f, 28f), TextAlignmentOptions.Center);
            brand.fontStyle = FontStyles.Bold | FontStyles.Italic;
            DoorsUi.Img(housing.transform, "Led", new Color(0.3f, 1f, 0.35f), DoorsUi.BottomRight, new Vector2(crt ? -60f : -30f, crt ? 18f : 10f), new Vector2(10f, 6f));
            return housing.gameObject;
        }

        private static void Scanlines(RectTransform display)
        {
            // A 1x4 texture repeats vertically to form the scanlines.
            var lines = new Texture2D(1, 4, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Repeat, name = "Scanare" };
            lines.SetPixels(new[] { new Color(0, 0, 0, 0.13f), new Color(0, 0, 0, 0), new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.05f) });
            lines.Apply();
            var scan = DoorsUi.Raw(display, "Scanare", lines);
            UiFactory.Stretch(scan.gameObject, display, 0f);
            // The UV height is the display height divided by 4, so each texel covers one display
            // unit: 960 / 4 gives 240 repeats.
            scan.uvRect = new Rect(0f, 0f, 1f, display.sizeDelta.y / 4f);
            UiFactory.Stretch(DoorsUi.Raw(display, "Luciu", DoorsArt.Gradient(false,
                new Color(1, 1, 1, 0.07f), new Color(1, 1, 1, 0f), new Color(0, 0, 0, 0.12f))).gameObject, display, 0f);
        }
        private void BuildError()
        {
            // A nearly transparent veil stretched over the display is a raycast target, so it
            // blocks clicks to the app while the error shows.
            var veil = DoorsUi.Img(_display, "Eroare", new Color(0, 0, 0, 0.001f), DoorsUi.Center, Vector2.zero, Vector2.zero);
            UiFactory.Stretch(veil.gameObject, _display, 0f);
            veil.raycastTarget = true;
            _error = veil.gameObject;
            var win = DoorsUi.Window(veil.transform, _theme, "Fereastra eroare", DoorsOs.NoMoneyTitle,
                DoorsArt.Icon.Error, DoorsUi.Center, new Vector2(40f, 30f), new Vector2(720f, 280f), true);
            win.Close.onClick.AddListener(HideError);
            DoorsUi.Raw(win.Body, "Iconita", DoorsArt.IconTex(DoorsArt.Icon.Error, _theme.Style), DoorsUi.TopLeft, new Vector2(30f, -30f), new Vector2(64f, 64f));
            DoorsUi.Text(win.Body, _theme, "Mesaj", DoorsOs.NoMoney,
                _theme.Pixel ? 28 : 22, _theme.Text, DoorsUi.TopLeft, new Vector2(120f, -26f), new Vector2(560f, 90f));
            var ok = DoorsUi.Button(win.Body, _theme, "OK", "OK", DoorsUi.Bottom, new Vector2(0f, 18f), new Vector2(170f, 52f), _theme.Pixel ? 28 : 20, accent: true);
            ok.Button.onClick.AddListener(HideError);
            _errorOk = ok.Button;
            _error.SetActive(false);
        }
        private Button _errorOk;

        private void ShowError()
        {
            _error.SetActive(true);
            // The error goes above the app, then the pointer goes above the error, so the cursor
            // stays drawn on top.
            _error.transform.SetAsLastSibling();
            _pointer.SetAsLastSibling();
            if (Application.isPlaying) Audio.Sfx.Play2D(SfxId.ErrorBeep, 0.8f);
            // Selecting OK lets keyboard submit press it.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(_errorOk.gameObject);
            _app.SetStatus(DoorsOs.NoMoney);
        }
        private void HideError()
        {
            _error.SetActive(false);
            _app.SetStatus(null);
        }

        /// <summary>Server-ul are autoritatea - ci DOAR el, si raspunde prin Refresh().</summary>
        private void Buy(UpgradeId id)
        {
            // Ignored while the error is up or during the busy cooldown.
            if (ErrorShowing || Busy) return;
            // With no state shown yet, the purchase is treated as WrongLevel and is dropped below.
            // Only an Ok verdict reaches the terminal.
            var verdict = _app.Shown != null ? _app.Shown.CanBuy(id) : BuyResult.WrongLevel;
            // A shortage is reported locally without contacting the terminal.
            if (verdict == BuyResult.NotEnoughMoney) { ShowError(); return; }   // fereastra de eroare, ca in site
            if (verdict != BuyResult.Ok) return;
            if (_terminal != null) _terminal.RequestBuy(id);
            // The busy cooldown starts even when no terminal is set.
            _busyUntil = Time.unscaledTime + BusySeconds;
            _app.SetStatus(Loc.T("Installing equipment..."));
        }
        private void MoveOn()
        {
            if (_terminal != null) _terminal.RequestMoveOn();
        }
        private bool Busy => Time.unscaledTime < _busyUntil;

        private void Update()
        {
            if (!IsOpen) return;
            // The first Escape press only hides the error; a second press closes the screen.
            if (_escape.WasPressedThisFrame())
            {
                if (ErrorShowing) { HideError(); return; }   // eroarea pleacă prima, aplicația rămâne
                Close();
                return;
            }
            if (_enter.WasPressedThisFrame() && ErrorShowing) HideError();
            if (Mouse.current != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _display, Mouse.current.position.ReadValue(), null, out var p))
            {
                // The local point is measured from the display's pivot, and half the display size
                // is added to turn it into an offset from the top-left anchor: with a 1280x960
                // display, the mouse at p=(0,0) gives (640,-480).
                _pointer.anchoredPosition = p + new Vector2(_display.sizeDelta.x / 2f, -_display.sizeDelta.y / 2f);
            }
            bool busy = Busy;
            // Styles ordered at or below DoorsXP swap the arrow for an hourglass. Newer styles
            // keep the arrow and show a spinning ring instead. This relies on the OsStyle enum
            // being ordered.
            bool hourglass = _theme.Style <= OsStyle.DoorsXP;
            // The texture is reassigned every frame, so the arrow returns as soon as the busy time
            // ends.
            _pointerImg.texture = busy && hourglass ? DoorsArt.Hourglass() : DoorsArt.Arrow();
            _busyRing.gameObject.SetActive(busy && !hourglass);
            if (busy) _busyRing.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -Time.unscaledTime * 360f);
            // A positive value marks a cooldown that has just expired, which is different from
            // idle (-1), so the status is cleared once.
            if (!busy && _busyUntil > 0f)
            {
                _busyUntil = -1f;
                _app.SetStatus(null);
            }
            // The clock is redrawn at most once per second.
            if (Time.unscaledTime >= _nextClock)
            {
                _nextClock = Time.unscaledTime + 1f;
                DoorsUi.SetClock(_desk, _theme);
            }
            // The OS cursor is hidden every frame while open; the drawn pointer replaces it.
            Cursor.visible = false;
            // Runs every frame, but Fill skips the app unless something changed.
            Refresh();
        }

        private void Show(Stations.UpgradeTerminal terminal)
        {
            // Will not open over itself, the pause menu or the recipe screen.
            if (IsOpen || PauseMenu.IsOpen || RecipeScreen.IsOpen) return;
            _terminal = terminal;
            // Falls back to level 1 when no shift manager exists.
            int level = Shift.ShiftManager.Instance != null ? Shift.ShiftManager.Instance.Level.Value : 1;
            // Rebuilds only when the level differs, because the theme, monitor shape and app all
            // depend on it.
            if (_app == null || _app.Level != level) Build(level);
            _root.SetActive(true);
            _root.transform.SetAsLastSibling();
            _error.SetActive(false);
            IsOpen = true;
            _busyUntil = -1f;
            _app.SetStatus(null);
            // Unlocks the cursor for the UI; Close locks it again.
            Player.PlayerInputReader.LockCursor(false);
            Cursor.visible = false;
            if (!_booted)
            {
                _booted = true;
                Audio.Sfx.Play2D(BootSound(_theme.Style), 0.7f);
            }
            Refresh();
        }
        /// <summary>
        /// Each style has its own boot sound. Any style not listed uses Boot11.
        /// </summary>
        public static SfxId BootSound(OsStyle s)
        {
            switch (s)
            {
                case OsStyle.Doors98: return SfxId.Boot98;
                case OsStyle.DoorsXP: return SfxId.BootXP;
                case OsStyle.Doors7: return SfxId.Boot7;
                default: return SfxId.Boot11;
            }
        }
        public void Close()
        {
            if (!IsOpen) return;
            _root.SetActive(false);
            IsOpen = false;
            // Stored so callers can ignore the same key press that closed the screen.
            ClosedFrame = Time.frameCount;
            Player.PlayerInputReader.LockCursor(true);
        }

        /// <summary>
        /// The last values pushed to the app, used to detect changes.
        /// </summary>
        private (int level, int money, int shifts, int mask, Language lang) _shown = (-1, -1, -1, -1, default(Language));
        private void Refresh()
        {
            var mgr = Shift.ShiftManager.Instance;
            if (mgr == null) return;
            Fill(mgr.Level.Value, mgr.Money.Value, mgr.ShiftsWon.Value, mgr.OwnedUpgrades.Value);
        }

        private void Fill(int level, int money, int shifts, int mask)
        {
            var key = (level, money, shifts, mask, Loc.Current);
            // Tuple equality compares all five fields, so a language change alone also triggers a
            // refresh.
            if (key == _shown) return;
            _shown = key;
            _app.Refresh(level, money, shifts, mask);
        }

        /// <summary>
        /// Always rebuilds and shows the root without setting IsOpen, so Update stays inactive and
        /// the pointer, error and busy visuals are set directly, with no timers.
        /// </summary>
        public void Preview(int level, int money, int shifts, int mask, bool error = false, bool busy = false)
        {
            EnsureBuilt();
            Build(level);
            _root.SetActive(true);
            Fill(level, money, shifts, mask);
            // Puts the pointer 66% across and 60% down: with a 1680x945 display this gives
            // (1108.8, -567).
            _pointer.anchoredPosition = new Vector2(_display.sizeDelta.x * 0.66f, -_display.sizeDelta.y * 0.6f);
            if (error) { _error.SetActive(true); _error.transform.SetAsLastSibling(); _pointer.SetAsLastSibling(); _app.SetStatus(DoorsOs.NoMoney); }
            if (busy)
            {
                // Uses the same style rule as Update to choose between the hourglass and the ring.
                bool hourglass = _theme.Style <= OsStyle.DoorsXP;
                _pointerImg.texture = hourglass ? DoorsArt.Hourglass() : DoorsArt.Arrow();
                _busyRing.gameObject.SetActive(!hourglass);
                _app.SetStatus(Loc.T("Installing equipment..."));
            }
        }
    }
}
