/*
 * Builds and keeps current the equipment window, which lists each upgrade with a buy button beside
 * a bakery account panel. The constructor lays everything out once: the menu words, a left column
 * of upgrade rows, a right column with account texts, two goal bars and the move-on button, and a
 * status bar along the bottom. Refresh turns the raw level, money, shifts and upgrade mask into a
 * BakeryProgress. It then rewrites every text, button state and bar from that state. Clicks only
 * call OnBuy or OnMoveOn, so nothing here changes the game's state.
 */
using System;
using System.Collections.Generic;
using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// "Utilaje.exe", the equipment program on the Doors desktop: every upgrade with its buy
    /// button, the bakery's account and the next building's goal with its bars, the move-on
    /// button once the goal is met, and a status line. It only shows; what a click does is up to its host
    /// (<see cref="OnBuy"/>, <see cref="OnMoveOn"/>).
    /// </summary>
    public sealed class UtilajeApp
    {
        /// <summary>
        /// RowHeight spaces the upgrade rows. BarWidth sets the width of the account texts and the
        /// bars, and Fill uses it to size each bar's inner fill.
        /// </summary>
        private const float RowHeight = 50f, BarWidth = 360f;

        private readonly DoorsTheme _theme;
        /// <summary>
        /// Both dictionaries are filled from Upgrades.All in the constructor, and Refresh indexes
        /// them by every id of Upgrades.All. The two therefore have to hold the same ids, or
        /// Refresh throws on a missing key.
        /// </summary>
        private readonly Dictionary<UpgradeId, DoorsUi.ButtonParts> _buy = new Dictionary<UpgradeId, DoorsUi.ButtonParts>();
        private readonly Dictionary<UpgradeId, (DoorsUi.Label name, DoorsUi.Label description)> _rows =
            new Dictionary<UpgradeId, (DoorsUi.Label, DoorsUi.Label)>();
        private readonly DoorsUi.Label _bank, _shifts, _next, _money, _shiftGoal, _goal, _status, _statusMoney;
        private readonly RectTransform _moneyBar, _shiftBar;
        private readonly GameObject _bars;
        private readonly DoorsUi.ButtonParts _moveOn;
        /// <summary>
        /// This keeps the status exactly as given, null included, so Refresh can call SetStatus
        /// again and a null status becomes a freshly translated "Ready".
        /// </summary>
        private string _statusText;

        /// <summary>The building level the program was built for.</summary>
        public int Level { get; }
        /// <summary>The state last drawn; null before the first <see cref="Refresh"/>.</summary>
        public BakeryProgress Shown { get; private set; }
        public DoorsUi.WindowParts Window { get; }
        /// <summary>
        /// The host sets these; while they are null a click does nothing, because both are invoked
        /// with ?. .
        /// </summary>
        public Action<UpgradeId> OnBuy;
        public Action OnMoveOn;

        public UtilajeApp(RectTransform area, DoorsTheme theme, int level)
        {
            _theme = theme;
            Level = level;
            // Pixel themes get larger text, 26/20 against 22/16; rows and labels use these sizes,
            // some minus 2.
            float big = theme.Pixel ? 26f : 22f, small = theme.Pixel ? 20f : 16f;
            Window = DoorsUi.Window(area, theme, "Utilaje", "", DoorsArt.Icon.Equipment, DoorsUi.Center, Vector2.zero, Vector2.zero, false);
            // The window fills the desktop, leaving the icons down the left in view.
            UiFactory.Stretch(Window.Root.gameObject, area, 16f).offsetMin = new Vector2(130f, 16f);
            var body = Window.Body;

            var menu = new[] { "File", "Edit", "View", "Help" };
            for (int i = 0; i < menu.Length; i++)
                DoorsUi.LocText(body, theme, menu[i], small, theme.Text, DoorsUi.TopLeft, new Vector2(10f + i * 90f, -4f), new Vector2(90f, 26f));

            // The upgrade list takes the left 64% of the body, and the account column below takes
            // the rest, from 0.64 to 1.
            var list = Column(body, "Lista", 0f, 0.64f);
            DoorsUi.LocText(list, theme, "Equipment for this building", big, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -6f), new Vector2(520f, 34f))
                .Tmp.fontStyle = TMPro.FontStyles.Bold;
            DoorsUi.LocText(list, theme, "Buy", small, theme.Dim, DoorsUi.TopRight, new Vector2(-12f, -12f), new Vector2(200f, 28f));
            for (int i = 0; i < Upgrades.All.Length; i++)
            {
                var id = Upgrades.All[i].Id;
                // Rows step down by RowHeight from -44: row 0 is at -44, row 2 at -144. Its
                // description sits 24 units under its name.
                float y = -44f - i * RowHeight;
                _rows[id] = (DoorsUi.Text(list, theme, "Nume " + id, "", big - 2f, theme.Text, DoorsUi.TopLeft, new Vector2(12f, y), new Vector2(480f, 26f)),
                             DoorsUi.Text(list, theme, "Descriere " + id, "", small - 2f, theme.Dim, DoorsUi.TopLeft, new Vector2(12f, y - 24f), new Vector2(480f, 22f)));
                var buy = DoorsUi.Button(list, theme, "Cumpara" + id, "", DoorsUi.TopRight, new Vector2(-12f, y - 4f), new Vector2(200f, RowHeight - 10f), small);
                // id is a local declared inside the loop, so each lambda captures its own
                // upgrade's id rather than the last one.
                buy.Button.onClick.AddListener(() => OnBuy?.Invoke(id));
                _buy[id] = buy;
            }

            var account = Column(body, "Cont", 0.64f, 1f);
            DoorsUi.LocText(account, theme, "Bakery account", big, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -6f), new Vector2(BarWidth, 34f))
                .Tmp.fontStyle = TMPro.FontStyles.Bold;
            _bank = DoorsUi.Text(account, theme, "Banca", "", big + 8f, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -50f), new Vector2(BarWidth, 40f));
            _shifts = DoorsUi.Text(account, theme, "Ture", "", big, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -94f), new Vector2(BarWidth, 30f));
            _next = DoorsUi.Text(account, theme, "Urmatoarea", "", small, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -144f), new Vector2(BarWidth, 90f));
            // The money and shift texts and bars share this parent so that Refresh can hide all
            // four with one SetActive.
            _bars = new GameObject("Tinta", typeof(RectTransform));
            UiFactory.Stretch(_bars, account, 0f);
            _money = DoorsUi.Text(_bars.transform, theme, "Bani", "", small, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -244f), new Vector2(BarWidth, 26f));
            _moneyBar = Bar(_bars.transform, -274f);
            _shiftGoal = DoorsUi.Text(_bars.transform, theme, "Ture tinta", "", small, theme.Text, DoorsUi.TopLeft, new Vector2(12f, -314f), new Vector2(BarWidth, 26f));
            _shiftBar = Bar(_bars.transform, -344f);
            _goal = DoorsUi.Text(account, theme, "Tinta atinsa", "", big, theme.Accent, DoorsUi.TopLeft, new Vector2(12f, -394f), new Vector2(BarWidth, 70f));
            _moveOn = DoorsUi.Button(account, theme, "NeMutam", "", DoorsUi.TopLeft, new Vector2(12f, -474f), new Vector2(BarWidth, 56f), big, accent: true);
            _moveOn.Button.onClick.AddListener(() => OnMoveOn?.Invoke());

            // The status bar is anchored across the whole bottom edge at 32 high. Column's 34-unit
            // bottom offset keeps the lists above it.
            var status = DoorsUi.Img(body, "Bara de stare", _theme.Face, DoorsUi.Bottom, Vector2.zero, Vector2.zero);
            status.rectTransform.anchorMin = DoorsUi.BottomLeft;
            status.rectTransform.anchorMax = DoorsUi.BottomRight;
            status.rectTransform.sizeDelta = new Vector2(0f, 32f);
            _status = DoorsUi.Text(status.transform, theme, "Stare", "", small, theme.Text, DoorsUi.Left, new Vector2(10f, 0f), new Vector2(700f, 30f));
            _statusMoney = DoorsUi.Text(status.transform, theme, "Bani", "", small, theme.Text, DoorsUi.Right, new Vector2(-10f, 0f), new Vector2(300f, 30f));
        }

        /// <summary>The buy button of an upgrade, or null for one the program doesn't list.</summary>
        public DoorsUi.ButtonParts BuyButton(UpgradeId id) => _buy.TryGetValue(id, out var b) ? b : null;

        /// <summary>The status line; null is "Ready".</summary>
        public void SetStatus(string status)
        {
            // The raw value is stored before display so a language change can redraw it.
            _statusText = status;
            _status.Text = status ?? Loc.T("Ready");
        }

        /// <summary>Draws the state, in the current language.</summary>
        public void Refresh(int level, int money, int shiftsWon, int upgradeMask)
        {
            // Shown must be set first: CanBuy, HasNextLevel, Target and CanMoveOn below all read
            // it.
            Shown = BakeryProgress.FromState(level, money, shiftsWon, upgradeMask);
            Window.Title.Text = DoorsOs.ProgramName + " - " + Loc.T("Equipment") + " - " + ProgressText.Building(level);
            foreach (var u in Upgrades.All)
            {
                var verdict = Shown.CanBuy(u.Id);
                _rows[u.Id].name.Text = u.Name;
                _rows[u.Id].description.Text = u.Description;
                _buy[u.Id].Label.Text = ProgressText.BuyLabel(verdict, u.Price);
                // Short of money it still clicks, so the host can say so; owned or a later building's don't.
                _buy[u.Id].Button.interactable = verdict == BuyResult.Ok || verdict == BuyResult.NotEnoughMoney;
            }

            _bank.Text = Loc.F("Bank: {0} $", money);
            _shifts.Text = Loc.F("Shifts {0}", shiftsWon);
            _statusMoney.Text = Loc.F("Money {0} $", money);
            bool next = Shown.HasNextLevel;
            var target = Shown.Target;
            _next.Text = next ? Loc.F("Next building: {0} ({1} $ + {2} won shifts)", ProgressText.Building(level + 1), target.Money, target.Shifts)
                              : ProgressText.FinalStop;
            // The goal texts and fills are only rewritten when a next level exists. While hidden
            // they keep whatever they showed last.
            _bars.SetActive(next);
            if (next)
            {
                _money.Text = Loc.F("Money {0}/{1} $", money, target.Money);
                _shiftGoal.Text = Loc.F("Shifts {0}/{1}", shiftsWon, target.Shifts);
                Fill(_moneyBar, money, target.Money);
                Fill(_shiftBar, shiftsWon, target.Shifts);
            }
            // The move-on button is there only once the goal is met.
            _moveOn.Button.gameObject.SetActive(Shown.CanMoveOn);
            _moveOn.Label.Text = ProgressText.MoveOn;
            _goal.Text = Shown.CanMoveOn ? Loc.T("Goal reached. Time to move!") : "";
            // Re-applying the stored status puts the status line into the current language as
            // well.
            SetStatus(_statusText);
        }

        /// <summary>A full-height column from <paramref name="from"/> to <paramref name="to"/> of the width,
        /// between the menu bar and the status bar.</summary>
        private static RectTransform Column(RectTransform body, string name, float from, float to)
        {
            // Stretch makes the column fill body; the anchors and offsets below then narrow it to
            // its share of the width.
            var col = UiFactory.Stretch(new GameObject(name, typeof(RectTransform)), body, 0f);
            col.anchorMin = new Vector2(from, 0f);
            col.anchorMax = new Vector2(to, 1f);
            // From the bottom, 34 clears the 32-high status bar; from the top, 32 clears the row
            // of menu words.
            col.offsetMin = new Vector2(0f, 34f);
            col.offsetMax = new Vector2(0f, -32f);
            return col;
        }

        private RectTransform Bar(Transform parent, float y)
        {
            // The rounded frame's radius is capped at 4 whatever the theme's radius.
            var back = DoorsUi.Img(parent, "Bara", Color.white, DoorsUi.TopLeft, new Vector2(12f, y), new Vector2(BarWidth, 24f),
                DoorsArt.Round(Mathf.Min(_theme.Radius, 4), _theme.Face, _theme.Face, _theme.Border, 1));
            // The fill starts at 2 from the left and is 20 high inside the 24-high frame, leaving
            // a 2-unit border. Its width stays zero until Fill sets it.
            var fill = DoorsUi.Img(back.transform, "Plin", _theme.Accent, DoorsUi.Left, new Vector2(2f, 0f), new Vector2(0f, 20f));
            return fill.rectTransform;
        }

        private static void Fill(RectTransform fill, int have, int need)
        {
            // A goal of zero or less counts as met and fills the bar. Otherwise the share is
            // clamped to 0..1, so 150 of 300 gives 0.5, a fill of 356 * 0.5 = 178, and 400 of 300
            // gives the full 356.
            float part = need <= 0 ? 1f : Mathf.Clamp01((float)have / need);
            fill.sizeDelta = new Vector2((BarWidth - 4f) * part, fill.sizeDelta.y);
        }
    }
}
