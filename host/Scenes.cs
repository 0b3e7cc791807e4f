// The scenes, built in code in their plainest form: they stand in for the engine's scene and prefab
// files (no art; named objects only where a script looks one up).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Brasatro.Host
{
    public static class Scenes
    {
        public const string Menu = "Menu";

        public static void Register()
        {
            SceneManager.Register(Menu, BuildMenu);
            SceneManager.Register(NetScenes.Bakery, NetScenes.BuildBakery);
        }

        static void BuildMenu()
        {
            new GameObject("Main Camera");
            NetScenes.AddToMenu();
            MenuScene.Build();
        }
    }
}
