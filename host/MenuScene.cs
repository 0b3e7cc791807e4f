// The Menu scene's canvas, standing in for the scene file: SessionMenu with its four pages, buttons,
// input fields and status text, each object named after the SessionMenu field that points at it.
using System.Reflection;
using Brasatro.Game.Net;
using Brasatro.Game.UI;
using UnityEngine;

namespace Brasatro.Host
{
    /// <summary>
    /// Builds the menu canvas and its event system, fills four pages with a title, buttons and
    /// input fields, adds a status line, then adds SessionMenu and wires each of its non-public
    /// instance fields marked SerializeField to the object of the same name found under the canvas.
    /// The wiring runs last because it finds objects by name, so every named object must exist
    /// first.
    /// </summary>
    public static class MenuScene
    {
        static readonly Vector2 Mid = new(0.5f, 0.5f);

        public static void Build()
        {
            var canvas = UiFactory.Canvas("Canvas").transform;
            UiFactory.EventSystem();

            // The main page's six pairs fill the slots at y 200, 120, 40, -40, -120 and -200.
            var main = Page(canvas, "mainPage", "BREAD-PANIC-OS v0.1  //  SYSTEM ONLINE");
            UiFactory.LocText(main, "Tagline", "> Bake bread together. Shout the orders.", 30, UiFactory.Green, Mid, new(0, 320), new(1200, 50));
            Buttons(main, "soloButton", "Play solo", "internetButton", "Play online", "lanButton", "Play on the same network",
                    "newGameButton", "New game", "settingsButton", "Settings", "quitButton", "Quit");

            var online = Page(canvas, "internetPage", "> Online (with a code)");
            Buttons(online, "hostButton", "Host a game");
            UiFactory.Input(online, "codeInput", "Game code", Mid, new(0, 120), new(500, 64));
            // The two null pairs skip the slots at y 200 and 120, which hold the host button and
            // the code input, so join sits at y 40 and back at y -40.
            Buttons(online, null, null, null, null, "joinButton", "Join with code", "internetBackButton", "Back");

            var lan = Page(canvas, "lanPage", "> Same network (Wi-Fi)");
            Buttons(lan, "hostLocalButton", "Host here");
            UiFactory.Input(lan, "ipInput", "Host's IP (empty = this PC)", Mid, new(0, 120), new(500, 64));
            Buttons(lan, null, null, null, null, "joinLocalButton", "Join by IP", "lanBackButton", "Back");

            var wipe = Page(canvas, "newGamePage", "> New game");
            UiFactory.LocText(wipe, "Warning", "This wipes all progress saved on this PC: your money, won shifts and bought equipment. The next game starts from shift 1.",
                              28, UiFactory.Orange, Mid, new(0, 240), new(1200, 120));
            // One null pair leaves the top slot free, so the confirm button is at y 120 and back
            // is at y 40, below the warning at y 240.
            Buttons(wipe, null, null, "newGameConfirmButton", "Yes, wipe it", "newGameBackButton", "No, go back");

            UiFactory.Text(canvas, "status", "", 28, UiFactory.Orange, new(0.5f, 0f), new(0, 80), new(1600, 50));

            // The scene file's references: each field points at the object of its name.
            var menu = canvas.gameObject.AddComponent<SessionMenu>();
            foreach (var f in typeof(SessionMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!f.IsDefined(typeof(SerializeField))) continue;
                // A field named "canvas" takes the canvas itself; every other field is looked up
                // by its own name.
                var t = f.Name == "canvas" ? canvas : Find(canvas, f.Name);
                // A GameObject field gets the object; any other field gets the component of the
                // field's type on it.
                f.SetValue(menu, f.FieldType == typeof(GameObject) ? t.gameObject : t.GetComponent(f.FieldType));
            }
        }

        static Transform Page(Transform canvas, string name, string title)
        {
            var page = new GameObject(name, typeof(RectTransform));
            UiFactory.Stretch(page, canvas);
            UiFactory.LocText(page.transform, "Title", title, 44, UiFactory.Green, Mid, new(0, 400), new(1400, 60));
            return page.transform;
        }

        /// <summary>Buttons down the middle of a page, as name/label pairs; a null pair leaves its slot free.</summary>
        static void Buttons(Transform page, params string[] pairs)
        {
            // Pair k starts at index i = 2k, so y = 200 - 40i puts the pairs 80 apart: pair 0 at
            // 200, pair 1 at 120, pair 2 at 40.
            for (int i = 0; i < pairs.Length; i += 2)
                if (pairs[i] != null) UiFactory.Button(page, pairs[i], pairs[i + 1], Mid, new(0, 200 - 40 * i), new(600, 64));
        }

        /// <summary>
        /// Depth-first search: each child is checked before its own subtree, so the first match in
        /// child order wins; null when no object has the name.
        /// </summary>
        static Transform Find(Transform t, string name)
        {
            foreach (Transform c in t)
            {
                if (c.name == name) return c;
                var d = Find(c, name);
                if (d != null) return d;
            }
            return null;
        }
    }
}
