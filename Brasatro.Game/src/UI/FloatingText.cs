/*
 * Shows a short text at a world point that rises, turns to face the main camera, fades and then
 * removes itself. Show builds a world-space canvas with a child TextMeshPro label and puts this
 * component on the canvas. Update then moves and fades the canvas each frame until its lifetime
 * ends.
 */
using TMPro;
using UnityEngine;

namespace Brasatro.Game.UI
{
    /// <summary>A word that rises from a point in the world and fades out ("+100 $"), on this peer only.</summary>
    public sealed class FloatingText : MonoBehaviour
    {
        /// <summary>
        /// 1.5 s of life at 0.6 units per second, so the text rises 0.9 world units before it
        /// disappears.
        /// </summary>
        private const float Life = 1.5f;
        private const float RisePerSecond = 0.6f;

        private TMP_Text _text;
        private float _age;

        public static void Show(Vector3 worldPosition, string text)
        {
            // A small world-space canvas carries the text, as the name tags do.
            var canvas = new GameObject("FloatingText", typeof(RectTransform), typeof(Canvas));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.transform.position = worldPosition;
            // Shrinks canvas units a hundredfold, so the text's font size of 48 works out to
            // roughly half a world unit.
            canvas.transform.localScale = Vector3.one * 0.01f;
            var label = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            label.transform.SetParent(canvas.transform, false);
            var floating = canvas.AddComponent<FloatingText>();
            floating._text = label.GetComponent<TextMeshProUGUI>();
            floating._text.alignment = TextAlignmentOptions.Center;
            floating._text.fontSize = 48;
            floating._text.color = UiFactory.Green;
            floating._text.text = text;
        }

        private void Update()
        {
            _age += Time.deltaTime;
            transform.position += Vector3.up * (RisePerSecond * Time.deltaTime);
            var cam = Camera.main;
            // Points the canvas forward away from the camera, which keeps world-space text
            // readable from the front. With no main camera the facing is left unchanged.
            if (cam != null) transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
            var c = _text.color;
            // Alpha falls linearly: at 0.75 s it is 1 − 0.75/1.5 = 0.5, and the clamp holds it at
            // 0 once past Life.
            c.a = Mathf.Clamp01(1f - _age / Life);
            _text.color = c;
            // Destroying the canvas also removes the child label.
            if (_age >= Life) Destroy(gameObject);
        }
    }
}
