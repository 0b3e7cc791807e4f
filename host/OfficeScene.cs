// The office corner of the Bakery scene (x -2..7, z 12..18), standing in for its scene objects: the
// recipe terminal, and the screens the player opens there and anywhere (recipes, pause), on their own
// canvas with the scene's one EventSystem.
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using TMPro;
using UnityEngine;

namespace Brasatro.Host
{
    public static class OfficeScene
    {
        public static readonly Vector3 RecipeTerminalPosition = new Vector3(-1f, 0f, 17f);

        public static void Build()
        {
            var canvas = UiFactory.Canvas("Ecrane", 10).transform;
            UiFactory.EventSystem();
            Screen<RecipeScreen>(canvas, "Retete");
            Screen<PauseMenu>(canvas, "Meniu pauza");

            // The recipe terminal: a prop with its screen text, red button and cable, and a box to look at.
            var recipes = new GameObject("Terminal retete");
            recipes.transform.position = RecipeTerminalPosition;
            var box = recipes.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, 0.6f, 0f);
            box.size = new Vector3(0.8f, 1.2f, 0.6f);
            Child(recipes.transform, "Ecran text", new Vector3(0f, 1f, -0.31f)).AddComponent<TextMeshProUGUI>();
            Child(recipes.transform, "Screen", new Vector3(0f, 1f, -0.3f)).AddComponent<MeshRenderer>();
            Child(recipes.transform, "anim_redbutton", new Vector3(0.3f, 0.7f, -0.3f)).AddComponent<MeshRenderer>();
            Child(recipes.transform, "anim_cable", new Vector3(0.35f, 0.4f, 0.3f));
            recipes.AddComponent<RecipeTerminal>();
            recipes.AddComponent<RecipeTerminalAnim>();
        }

        /// <summary>A full-screen panel script on its own object of the canvas.</summary>
        static T Screen<T>(Transform canvas, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            UiFactory.Stretch(go, canvas);
            return go.AddComponent<T>();
        }

        static GameObject Child(Transform parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
