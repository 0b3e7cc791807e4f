/*
 * Main menu: it wires each button to a page switch or a GameSession start call and shows progress
 * and errors in one status text. Show keeps one of four pages visible. Each start action first
 * locks the start and back buttons via SetBusy, and an exception from GameSession unlocks them and
 * shows the message. On success nothing unlocks them, because the game then leaves this scene. The
 * first status text is the reason the last game ended, kept by GameSession.
 */
using System;
using Brasatro.Core;
using Brasatro.Game.Voice;
using TMPro;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.UI;

namespace Brasatro.Game.Net
{
    /// <summary>
    /// Meniul principal: joc singur, joc prin Internet (cu cod), joc in LAN (cu IP),
    /// setari, joc nou si iesire.
    /// </summary>
    public sealed class SessionMenu : MonoBehaviour
    {
        [SerializeField] Transform canvas;
        [SerializeField] GameObject mainPage;
        [SerializeField] GameObject internetPage;
        [SerializeField] GameObject lanPage;
        [SerializeField] GameObject newGamePage;
        [SerializeField] Button soloButton;
        [SerializeField] Button internetButton;
        [SerializeField] Button lanButton;
        [SerializeField] Button settingsButton;
        [SerializeField] Button quitButton;
        [SerializeField] Button internetBackButton;
        [SerializeField] Button lanBackButton;
        [SerializeField] Button newGameButton;
        [SerializeField] Button newGameConfirmButton;
        [SerializeField] Button newGameBackButton;
        [SerializeField] Button hostButton;
        [SerializeField] Button joinButton;
        [SerializeField] TMP_InputField codeInput;
        [SerializeField] Button hostLocalButton;
        [SerializeField] Button joinLocalButton;
        [SerializeField] TMP_InputField ipInput;
        [SerializeField] TMP_Text status;

        void Start()
        {
            // In joc cursorul e blocat; in meniu trebuie sa fie liber.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // The reason the previous game ended, read after GameSession reloaded this scene; `??`
            // turns a null result into empty text.
            status.text = Loc.T(GameSession.LastEndMessage) ?? "";

            soloButton.onClick.AddListener(PlaySolo);
            internetButton.onClick.AddListener(() => Show(internetPage));
            lanButton.onClick.AddListener(() => Show(lanPage));
            settingsButton.onClick.AddListener(OpenSettings);
            quitButton.onClick.AddListener(Application.Quit);
            internetBackButton.onClick.AddListener(() => Show(mainPage));
            lanBackButton.onClick.AddListener(() => Show(mainPage));
            // Clears the old status so it doesn't sit beside the wipe confirmation.
            newGameButton.onClick.AddListener(() => { status.text = ""; Show(newGamePage); });
            newGameBackButton.onClick.AddListener(() => Show(mainPage));
            newGameConfirmButton.onClick.AddListener(NewGame);
            hostButton.onClick.AddListener(Host);
            joinButton.onClick.AddListener(Join);
            hostLocalButton.onClick.AddListener(HostLocal);
            joinLocalButton.onClick.AddListener(JoinLocal);
            Show(mainPage);
            UI.NamePrompt.Attach(canvas, mainPage);
        }

        /// <summary>
        /// Shows only the page passed in; any other object hides all four pages.
        /// </summary>
        public void Show(GameObject page)
        {
            mainPage.SetActive(page == mainPage);
            internetPage.SetActive(page == internetPage);
            lanPage.SetActive(page == lanPage);
            newGamePage.SetActive(page == newGamePage);
        }

        void NewGame()
        {
            // Reports whether a save existed; the next StartScene then reads fresh progress, so
            // the next game starts from shift 1.
            var had = Shift.ProgressStore.DeleteSave();
            Show(mainPage);
            status.text = Loc.T(had ? "Progress wiped. The next game starts from shift 1."
                                    : "There was no saved progress.");
        }

        void OpenSettings()
        {
            // Nimic peste panoul de setari.
            mainPage.SetActive(false);
            // The callback brings the main page back when the settings panel closes.
            UI.SettingsPanel.Open(canvas, () => Show(mainPage));
        }

        /// <summary>
        /// async void, so every exception must be caught here or it would escape unobserved; on
        /// success the buttons stay locked while the scene changes.
        /// </summary>
        async void Host()
        {
            SetBusy(true, Loc.T("Creating the game..."));
            try { await GameSession.HostAsync(); }
            catch (Exception e) { SetBusy(false, Loc.F("Couldn't create the game: {0}", e.Message)); Debug.LogException(e); }
        }

        async void Join()
        {
            // A blank code is rejected locally, before any service call.
            if (string.IsNullOrWhiteSpace(codeInput.text))
            {
                status.text = Loc.T("Type in the code the host gave you.");
                return;
            }
            SetBusy(true, Loc.T("Joining the game..."));
            try { await GameSession.JoinAsync(codeInput.text); }
            catch (Exception e) { SetBusy(false, Loc.F("Couldn't join: {0}", e.Message)); Debug.LogException(e); }
        }
        /// <summary>
        /// HostSolo is synchronous, so a failed StartHost is caught right away.
        /// </summary>
        void PlaySolo()
        {
            SetBusy(true, Loc.T("Starting the game..."));
            try { GameSession.HostSolo(); }
            catch (Exception e) { SetBusy(false, Loc.F("Couldn't start: {0}", e.Message)); Debug.LogException(e); }
        }

        void HostLocal()
        {
            SetBusy(true, Loc.T("Starting the local game..."));
            try { GameSession.HostLocal(); }
            catch (Exception e) { SetBusy(false, Loc.F("Couldn't start: {0}", e.Message)); Debug.LogException(e); }
        }

        void JoinLocal()
        {
            // The text is checked before connecting; a bad address only sets the hint and leaves
            // the buttons usable.
            if (!LocalAddress.TryParse(ipInput.text, out var host, out var port))
            {
                status.text = Loc.T("Bad IP. Example: 192.168.1.5");
                return;
            }
            SetBusy(true, Loc.F("Connecting to {0}...", host));
            try { GameSession.JoinLocal(host, port); }
            catch (Exception e) { SetBusy(false, Loc.F("Couldn't join: {0}", e.Message)); Debug.LogException(e); }
        }

        // Un apel async se poate termina dupa ce meniul a fost distrus: atunci nu mai facem nimic.
        void SetBusy(bool busy, string message)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null.
            if (this == null) return;
            // Only the start and back buttons are locked, so a second start can't be queued while
            // one is pending.
            foreach (var button in new[] { soloButton, hostButton, joinButton,
                     hostLocalButton, joinLocalButton, internetBackButton, lanBackButton })
                button.interactable = !busy;
            status.text = message;
        }
    }
}
