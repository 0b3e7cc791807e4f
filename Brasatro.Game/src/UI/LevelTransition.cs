using Brasatro.Core;
using Brasatro.Game.Shift;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The moving screen, "WE'RE MOVING!" over the next building's name, on every peer while the
    /// bakery moves. It stays through the scene load and goes once the new building's shift is up.
    /// </summary>
    public static class LevelTransition
    {
        /// <summary>The least time it shows, so a quick load still shows it.</summary>
        private const float MinSeconds = 2f;

        private static GameObject _root;
        private static TMP_Text _headline, _title;
        private static ShiftManager _from;
        private static float _until;

        public static bool IsShowing => _root != null && _root.activeSelf;

        /// <summary>The building moved to, eg "Level 2: The Big Bakery".</summary>
        public static string Title { get; private set; }

        public static void Show(int level)
        {
            if (_root == null) Build();
            Title = ProgressText.MovingTitle(level);
            _headline.text = ProgressText.MoveOn;
            _title.text = Title;
            _from = ShiftManager.Instance;
            _until = Time.unscaledTime + MinSeconds;
            _root.SetActive(true);
        }

        private static void Build()
        {
            var canvas = UiFactory.Canvas("LevelTransition", 100);
            Object.DontDestroyOnLoad(canvas.gameObject);
            UiFactory.Stretch(UiFactory.Box(canvas.transform, "Fundal", UiFactory.Background,
                Vector2.zero, Vector2.zero, Vector2.zero).gameObject, canvas.transform);
            var center = new Vector2(0.5f, 0.5f);
            _headline = UiFactory.Text(canvas.transform, "Mutare", "", 96, UiFactory.Green, center, new Vector2(0, 70), new Vector2(1600, 130));
            _title = UiFactory.Text(canvas.transform, "Cladire", "", 48, UiFactory.Green, center, new Vector2(0, -50), new Vector2(1600, 80));
            canvas.gameObject.AddComponent<Hider>();
            _root = canvas.gameObject;
        }

        private sealed class Hider : MonoBehaviour
        {
            private void Update()
            {
                var nm = NetworkManager.Singleton;
                var sm = ShiftManager.Instance;
                // Gone with the session too, so it never stays over the menu.
                bool arrived = sm != null && sm != _from && sm.IsSpawned && Time.unscaledTime >= _until;
                if (arrived || nm == null || !nm.IsListening) _root.SetActive(false);
            }
        }
    }
}
