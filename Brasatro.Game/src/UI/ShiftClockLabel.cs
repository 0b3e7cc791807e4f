/*
 * Drives a HUD countdown label from the spawned shift manager every frame. The panel is shown only
 * while a manager exists and is spawned. The text is rebuilt through ShiftClock only when the
 * displayed whole second, the shift number or the language changes. While ShiftClock reports
 * urgency, the color pulses toward red and the label throbs in size.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Brasatro.Core;
using Brasatro.Game.Shift;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// The countdown on the HUD, only shown during a shift, turning red in the
    /// last seconds. ShiftClock provides the text and the urgency, the label
    /// holds the display only.
    /// </summary>
    public sealed class ShiftClockLabel : MonoBehaviour
    {
        static readonly Color Normal = new Color(1f, 0.93f, 0.8f);
        static readonly Color Urgent = new Color(1f, 0.32f, 0.22f);

        [SerializeField] TMP_Text label;
        [SerializeField] GameObject panel;

        public TMP_Text Label => label;

        /// <summary>
        /// secs is never negative, so -1 forces the first active frame to write the text.
        /// </summary>
        int _shownSecs = -1, _shownShift = -1;
        Language _shownLanguage;

        void Update()
        {
            var mgr = ShiftManager.Instance;
            bool active = mgr != null && mgr.IsSpawned;
            if (panel != null && panel.activeSelf != active) panel.SetActive(active);
            if (!active) return;

            float t = mgr.TimeLeft.Value;
            // Rounding up keeps a second on screen until it has fully elapsed, so 4.2 s left shows
            // as 5. It shows 0 only once time is out, and negative time is clamped to 0.
            int secs = Mathf.CeilToInt(Mathf.Max(0f, t));
            if (secs != _shownSecs || mgr.ShiftNumber.Value != _shownShift || _shownLanguage != Loc.Current)
            {
                _shownLanguage = Loc.Current;
                _shownSecs = secs;
                _shownShift = mgr.ShiftNumber.Value;
                label.text = ShiftClock.Text(_shownShift, t);
            }

            bool urgent = ShiftClock.Urgent(t, mgr.Result.Value == ShiftResult.InProgress);
            // The blend factor swings between 0.2 and 1.0 four times every π seconds, so an urgent
            // label never fully returns to Normal.
            label.color = urgent
                ? Color.Lerp(Normal, Urgent, 0.6f + 0.4f * Mathf.Sin(Time.time * 8f))
                : Normal;
            label.transform.localScale = Vector3.one * (urgent
                ? 1f + 0.05f * Mathf.Abs(Mathf.Sin(Time.time * 4f))
                : 1f);
        }
    }
}
