using System;
using System.Text;
using Brasatro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The recipe terminal's panel, in the green terminal style: type a word and the recipes
    /// from <see cref="RecipeBook"/> that hold it are listed with their steps. It is local: using
    /// the terminal opens it for that player alone. Escape or "Close" shuts it.
    /// </summary>
    public sealed class RecipeScreen : MonoBehaviour
    {
        private static readonly Vector2 Mid = new Vector2(0.5f, 0.5f);
        private static RecipeScreen _instance;

        public static bool IsOpen { get; private set; }
        /// <summary>The frame Escape closed it in, so the pause menu lets that press go.</summary>
        public static int ClosedFrame { get; private set; } = -1;
        /// <summary>Raised when the panel opens (the terminal flashes).</summary>
        public static event Action Opened;

        private InputAction _escape;
        private GameObject _root;
        private TerminalTypeOn _title;
        private TMP_InputField _search;
        private TextMeshProUGUI _result;

        public static void Open()
        {
            if (_instance != null) _instance.Show();
        }

        private void Awake()
        {
            _instance = this;
            _escape = new InputAction("ReteteInchide", InputActionType.Button, "<Keyboard>/escape");
            var root = UiFactory.Box(transform, "Ecran retete", new Color(0.02f, 0.04f, 0.02f, 0.96f), Mid, Vector2.zero, Vector2.zero);
            UiFactory.Stretch(root.gameObject, transform, 0f);
            _root = root.gameObject;
            Terminal.Frame(_root.transform, Mid, Vector2.zero, new Vector2(1400f, 900f));
            var title = UiFactory.Text(_root.transform, "RecipeTitle", "", 52, UiFactory.Green, Mid, new Vector2(0f, 380f), new Vector2(1300f, 70f),
                TextAlignmentOptions.Left);
            _title = title.gameObject.AddComponent<TerminalTypeOn>();
            _title.blinkCursor = true;
            _search = UiFactory.Input(_root.transform, "RecipeSearch", "type what you're looking for (e.g. baguette)", Mid,
                new Vector2(0f, 280f), new Vector2(1300f, 70f));
            _search.onValueChanged.AddListener(Search);
            _result = UiFactory.Text(_root.transform, "RecipeResult", "", 32, UiFactory.Green, Mid, new Vector2(0f, -60f), new Vector2(1300f, 560f),
                TextAlignmentOptions.TopLeft);
            UiFactory.Button(_root.transform, "RecipeClose", "Close (Esc)", Mid, new Vector2(0f, -400f), new Vector2(400f, 64f))
                .onClick.AddListener(Close);
            // Last, so the scanlines lie over the panel.
            Terminal.AddScanlines(_root.transform);
            _root.SetActive(false);
            IsOpen = false;
        }

        private void OnEnable() => _escape.Enable();
        private void OnDisable() => _escape.Disable();

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
            IsOpen = false;
            _escape.Dispose();
        }

        private void Show()
        {
            // One screen at a time.
            if (IsOpen || UpgradeScreen.IsOpen || PauseMenu.IsOpen) return;
            _root.SetActive(true);
            _root.transform.SetAsLastSibling();
            IsOpen = true;
            _title.SetText(Loc.T("> RECIPES"));
            _search.text = "";
            Search("");
            Player.PlayerInputReader.LockCursor(false);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(_search.gameObject);
            Opened?.Invoke();
        }

        private void Update()
        {
            if (IsOpen && _escape.WasPressedThisFrame()) Close();
        }

        public void Close()
        {
            if (!IsOpen) return;
            _root.SetActive(false);
            IsOpen = false;
            ClosedFrame = Time.frameCount;
            Player.PlayerInputReader.LockCursor(true);
        }

        /// <summary>Lists the recipes found for the typed words: name, then numbered steps.</summary>
        private void Search(string query)
        {
            var found = RecipeBook.Find(query);
            if (found.Count == 0)
            {
                _result.text = Loc.F("No recipe for “{0}”.", query.Trim());
                return;
            }
            var sb = new StringBuilder();
            foreach (var r in found)
            {
                sb.Append("> ").Append(Loc.T(r.Name).ToUpperInvariant()).Append('\n');
                if (r.Steps.Length == 0) sb.Append("  ").Append(Loc.T("[coming soon]")).Append('\n');
                for (int i = 0; i < r.Steps.Length; i++) sb.Append("  ").Append(i + 1).Append(". ").Append(Loc.T(r.Steps[i])).Append('\n');
            }
            _result.text = sb.ToString().TrimEnd();
        }
    }
}
