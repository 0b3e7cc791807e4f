/*
 * Tints the screen through a single static Image instance. Awake registers the latest instance,
 * hides it and stores its starting color. SetMurk blends from that color toward Murky, and Show
 * toggles visibility. Until an instance has run Awake, the static calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brasatro.Game.UI
{
    /// <summary>
    /// Underwater tint: a fullscreen swamp-colored layer, deepening with murk.
    /// A single instance, hidden until shown.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public sealed class UnderwaterOverlay : MonoBehaviour
    {
        static readonly Color Murky = new Color(0.35f, 0.32f, 0.12f, 0.75f);
        static UnderwaterOverlay _instance;
        Image _image;
        Color _clear;

        public static bool IsShown => _instance != null && _instance._image.enabled;

        void Awake()
        {
            _instance = this;
            _image = GetComponent<Image>();
            _image.enabled = false;
            _clear = _image.color;
        }

        public static void SetMurk(float murk)
        {
            // murk is clamped to 0..1, so a value of 0.5 gives the color halfway between the
            // starting color and Murky.
            if (_instance != null) _instance._image.color = Color.Lerp(_instance._clear, Murky, Mathf.Clamp01(murk));
        }

        public static void Show(bool show)
        {
            if (_instance != null) _instance._image.enabled = show;
        }
    }
}
