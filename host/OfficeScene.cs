// The office corner of the Bakery scene (x -2..7, z 12..18), standing in for its scene objects and
// prefabs: the equipment terminal with its rewards, the office monitor, the recipe terminal, and the
// screens the player opens there and anywhere (equipment, recipes, pause), on their own canvas with the
// scene's one EventSystem. No art: boxes, and named objects where a script looks one up.
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class OfficeScene
    {
        public static readonly Vector3 RecipeTerminalPosition = new Vector3(-1f, 0f, 17f);
        public static readonly Vector3 TerminalPosition = new Vector3(1.5f, 0f, 17f);
        public static readonly Vector3 MonitorPosition = new Vector3(5f, 1f, 17.3f);
        /// <summary>Where the bought second oven and rotary oven stand.</summary>
        public static readonly Vector3 OvenPosition = new Vector3(6f, 0f, 13f);
        public static readonly Vector3 RotaryOvenPosition = new Vector3(2.5f, 0f, 13f);

        public static void Build()
        {
            var canvas = UiFactory.Canvas("Ecrane", 10).transform;
            UiFactory.EventSystem();
            Screen<UpgradeScreen>(canvas, "Utilaje");
            Screen<RecipeScreen>(canvas, "Retete");
            Screen<PauseMenu>(canvas, "Meniu pauza");

            // The recipe terminal: a prop with its screen text, red button and cable, and a box to look at.
            var recipes = new GameObject("Terminal retete");
            recipes.transform.position = RecipeTerminalPosition;
            var box = recipes.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.6f, 0f);
            box.size = new Vector3(0.8f, 1.2f, 0.6f);
            Child(recipes.transform, "Ecran text", new Vector3(0f, 1f, -0.31f)).gameObject.AddComponent<TextMeshProUGUI>();
            Child(recipes.transform, "Screen", new Vector3(0f, 1f, -0.3f)).gameObject.AddComponent<MeshRenderer>();
            Child(recipes.transform, "anim_redbutton", new Vector3(0.3f, 0.7f, -0.3f)).gameObject.AddComponent<MeshRenderer>();
            Child(recipes.transform, "anim_cable", new Vector3(0.35f, 0.4f, 0.3f));
            recipes.AddComponent<RecipeTerminal>();
            recipes.AddComponent<RecipeTerminalAnim>();

            // The equipment terminal, its in-world screen, and the rewards it spawns once bought: a second
            // oven, and the rotary oven.
            var terminal = Solid("Terminal utilaje", new Vector3(1f, 1.2f, 0.6f));
            var upgrades = terminal.AddComponent<UpgradeTerminal>();
            Set(upgrades, "screen", Child(terminal.transform, "Ecran", new Vector3(0f, 1f, -0.31f)).gameObject.AddComponent<TextMeshProUGUI>());
            var oven = Solid("Cuptor 2", Vector3.one);
            oven.AddComponent<Oven>();
            oven.AddComponent<OvenAnim>();
            oven.AddComponent<MovableStation>();
            Set(upgrades, "ovenPrefab", oven.GetComponent<NetworkObject>());
            Set(upgrades, "ovenPosition", OvenPosition);
            Set(upgrades, "rackPrefab", LineScene.RotaryOven());
            Set(upgrades, "rackPosition", RotaryOvenPosition);
            Spawn(terminal, TerminalPosition);

            // The office monitor: a 15" CRT, then a 24" flat panel from the third building.
            var monitor = new GameObject("Monitor birou").AddComponent<DeskScreen>();
            monitor.transform.position = MonitorPosition;
            Set(monitor, "crtCenter", new Vector3(0f, 0.2f, -0.2f));
            Set(monitor, "crtSize", new Vector2(0.3f, 0.225f));
            Set(monitor, "lcdCenter", new Vector3(0f, 0.25f, -0.03f));
            Set(monitor, "lcdSize", new Vector2(0.53f, 0.3f));
        }

        /// <summary>A full-screen panel script on its own object of the canvas.</summary>
        static T Screen<T>(Transform canvas, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            UiFactory.Stretch(go, canvas);
            return go.AddComponent<T>();
        }
    }
}
