/*
 * Holds the current language and raises Changed only when Set actually changes it. T looks a key
 * up in the Romanian table and falls back to the English key text, warning once per missing key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brasatro.Core
{
    public static class Loc
    {
        public static Language Current { get; private set; } = Language.English;
        public static event System.Action Changed;

        public static void Set(Language language)
        {
            if (language == Current)
            {
                return;
            }

            Current = language;
            Changed?.Invoke();
        }

        /// <summary>
        /// Textul în limba aleasă; textul în română lipsă cade pe cel englez;
        /// partea cheii de dinaintea lui '|' se taie la afișare.
        /// </summary>
        public static string T(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            if (Current == Language.Romanian)
            {
                if (LocRo.Table.TryGetValue(key, out string ro))
                {
                    return ro;
                }

                // HashSet.Add returns false for a key already present, so each missing key is
                // logged once per run.
                if (Reported.Add(key))
                {
                    Debug.LogWarning("Lipseste traducerea romana pentru: " + key);
                }
            }

            // Example: "ctx|Start" displays as "Start". A Romanian table hit is returned as
            // stored, without this cut.
            int cut = key.IndexOf('|');
            return cut < 0 ? key : key.Substring(cut + 1);
        }

        /// <summary>
        /// The format is applied after translation, so the translated text must keep the same
        /// placeholders as the English key.
        /// </summary>
        public static string F(string key, params object[] args) => string.Format(T(key), args);

        public static string Name(Language language) => language == Language.Romanian ? "Română" : "English";

        static readonly HashSet<string> Reported = new HashSet<string>();
    }
}
