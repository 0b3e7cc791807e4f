using Brasatro.Core;
using Brasatro.Game.Net;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Escape pauses: "Resume" or "Quit to menu". Playing solo the game freezes while paused; with
    /// others it keeps going, and the panel says which. The Escape that just closed another screen
    /// doesn't open it.
    /// </summary>
    public sealed class PauseMenu : MonoBehaviour
    {
        private static readonly Vector2 Mid = new Vector2(0.5f, 0.5f);

        public static bool IsOpen { get; private set; }

        private InputAction _escape;
        private GameObject _root;
        private TextMeshProUGUI _line;
        private bool _frozen;

        private void Awake()
        {
            _escape = new InputAction("Pauza", InputActionType.Button, "<Keyboard>/escape");
            var root = UiFactory.Box(transform, "Pauza", new Color(0f, 0f, 0f, 0.7f), Mid, Vector2.zero, Vector2.zero);
            UiFactory.Stretch(root.gameObject, transform, 0f);
            _root = root.gameObject;
            UiFactory.Box(_root.transform, "Panou", UiFactory.Panel, Mid, Vector2.zero, new Vector2(900f, 560f));
            Terminal.Frame(_root.transform, Mid, Vector2.zero, new Vector2(900f, 560f));
            UiFactory.LocText(_root.transform, "PauseTitle", "PAUSED", 64, UiFactory.Green, Mid, new Vector2(0f, 180f), new Vector2(800f, 80f));
            _line = UiFactory.Text(_root.transform, "PauseLine", "", 28, UiFactory.Green, Mid, new Vector2(0f, 90f), new Vector2(800f, 80f));
            UiFactory.Button(_root.transform, "PauseResume", "Resume", Mid, new Vector2(0f, -40f), new Vector2(500f, 64f)).onClick.AddListener(Close);
            UiFactory.Button(_root.transform, "PauseQuit", "Quit to menu", Mid, new Vector2(0f, -140f), new Vector2(500f, 64f)).onClick.AddListener(Quit);
            Terminal.AddScanlines(_root.transform);
            _root.SetActive(false);
            IsOpen = false;
        }

        private void OnEnable() => _escape.Enable();
        private void OnDisable() => _escape.Disable();

        private void OnDestroy()
        {
            // A frozen game must not stay frozen once the menu is gone.
            if (IsOpen && _frozen) Time.timeScale = 1f;
            IsOpen = false;
            _escape.Dispose();
        }

        private void Update()
        {
            if (!_escape.WasPressedThisFrame()) return;
            if (IsOpen) { Close(); return; }
            // The equipment and recipe screens take their own Escape, and so does the press that just closed one.
            if (UpgradeScreen.IsOpen || RecipeScreen.IsOpen || Time.frameCount == UpgradeScreen.ClosedFrame ||
                Time.frameCount == RecipeScreen.ClosedFrame) return;
            Open();
        }

        private void Open()
        {
            IsOpen = true;
            _root.SetActive(true);
            _root.transform.SetAsLastSibling();
            _frozen = GameSession.IsSolo;
            _line.text = Loc.T(_frozen ? "The game is frozen while you're paused." : "The game keeps going: the other bakers are still at it.");
            if (_frozen) Time.timeScale = 0f;
            Player.PlayerInputReader.LockCursor(false);
        }

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            _root.SetActive(false);
            if (_frozen) Time.timeScale = 1f;
            Player.PlayerInputReader.LockCursor(true);
        }

        private void Quit()
        {
            Close();
            GameSession.Leave();
        }
    }
}
