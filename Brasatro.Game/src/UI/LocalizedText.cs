using Brasatro.Core;
using TMPro;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Keeps a text's catalog key and shows it in the current language: at once, when the object
    /// is shown again, and whenever the language changes.
    /// </summary>
    public sealed class LocalizedText : MonoBehaviour
    {
        string _key;

        public string Key
        {
            get => _key;
            set { _key = value; Refresh(); }
        }

        void OnEnable()
        {
            Loc.Changed += Refresh;
            // A hidden text missed any change made meanwhile.
            Refresh();
        }

        void OnDisable() => Loc.Changed -= Refresh;

        void Refresh()
        {
            var text = GetComponent<TMP_Text>();
            if (text != null && _key != null) text.text = Loc.T(_key);
        }
    }
}
