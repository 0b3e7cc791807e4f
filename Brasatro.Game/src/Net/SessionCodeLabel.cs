using Brasatro.Core;
using TMPro;
using UnityEngine;

namespace Brasatro.Game.Net
{
    /// <summary>Arata codul jocului prin Internet sau adresa jocului din LAN.</summary>
    public sealed class SessionCodeLabel : MonoBehaviour
    {
        [SerializeField] TMP_Text label;

        string _code;
        string _local;
        bool _shown;
        Language _language;

        void Update()
        {
            var code = GameSession.Current?.Code;        // sesiune prin Internet
            var local = GameSession.LocalHostLabel;       // joc gazduit in LAN
            // The text is rebuilt only when the code, the LAN address or the language changes.
            if (_shown && code == _code && local == _local && _language == Loc.Current) return;
            _shown = true;
            _code = code;
            _local = local;
            _language = Loc.Current;
            // The internet code takes precedence over the LAN address; with neither, the label is
            // empty.
            label.text = !string.IsNullOrEmpty(code) ? Loc.F("Code: {0}", code) : local ?? "";
        }
    }
}
