using Brasatro.Core;
using TMPro;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The name box on the menu's main page: the player types a name or takes a random one, and OK
    /// keeps it in the settings.
    /// </summary>
    public static class NamePrompt
    {
        static readonly System.Random Rng = new System.Random();

        public static void Attach(Transform canvas, GameObject mainPage)
        {
            var page = mainPage.transform;
            var corner = new Vector2(1f, 1f);
            UiFactory.LocText(page, "NameTitle", "YOUR NAME", 36, UiFactory.Green, corner, new Vector2(-320, -60), new Vector2(560, 50));
            UiFactory.LocText(page, "NameHint", "Shown above your baker. 2 to 16 characters.", 22, UiFactory.Green,
                              corner, new Vector2(-320, -100), new Vector2(560, 40));
            var field = UiFactory.Input(page, "NameInput", "Your name", corner, new Vector2(-320, -160), new Vector2(560, 64));
            field.text = SettingsStore.Current.PlayerName;
            var random = UiFactory.Button(page, "NameRandom", "Random", corner, new Vector2(-460, -240), new Vector2(280, 60));
            var ok = UiFactory.Button(page, "NameOk", "OK", corner, new Vector2(-180, -240), new Vector2(280, 60));
            var message = UiFactory.Text(page, "NameMessage", "", 22, UiFactory.Green, corner, new Vector2(-320, -300), new Vector2(560, 40));
            random.onClick.AddListener(() => { field.text = PlayerNames.Random(Rng); Keep(field, message); });
            ok.onClick.AddListener(() => Keep(field, message));
        }

        static void Keep(TMP_InputField field, TMP_Text message)
        {
            var name = PlayerNames.Clean(field.text);
            if (!PlayerNames.IsValid(name))
            {
                message.text = Loc.F("Use {0} to {1} characters.", PlayerNames.MinLength, PlayerNames.MaxLength);
                return;
            }
            // The name is drawn above the baker with the default font, so every letter must be in it.
            if (!TMP_Settings.defaultFontAsset.HasCharacters(name, out _))
            {
                message.text = Loc.T("Some letters can't be shown. Try others.");
                return;
            }
            SettingsStore.Edit(s => s.PlayerName = name);
            field.text = name;
            message.text = Loc.F("Name: {0}", name);
        }
    }
}
