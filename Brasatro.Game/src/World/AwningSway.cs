/*
 * Tilts the child named anim_awning about its local x axis each frame, on top of its rotation at
 * Awake, from a slow sine, Perlin noise gusts and a fast flutter; a random phase keeps separate
 * awnings out of step.
 */
using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>The bakery awning dips in the wind — a slow gust that nudges hard and eases off, plus a tiny flutter.</summary>
    public sealed class AwningSway : MonoBehaviour
    {
        private const float MaxDegrees = 1.6f;

        private Transform _awning;
        private Quaternion _base;
        private float _phase;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == "anim_awning") _awning = t;
            if (_awning != null) _base = _awning.localRotation;
            _phase = Random.value * 6.28f;
        }

        private void Update()
        {
            if (_awning == null) return;
            float gust = Mathf.PerlinNoise(Time.time * 0.35f + _phase, 3.7f);
            float flutter = Mathf.Sin(Time.time * 7f + _phase) * 0.12f * gust;
            // The sine half and the gust offset each span about ±0.5, so their sum times
            // MaxDegrees stays near ±1.6°, and flutter adds up to about 0.12° more when the gust
            // is strong.
            float drop = (Mathf.Sin(Time.time * 0.9f + _phase) * 0.5f + (gust - 0.5f)) * MaxDegrees + flutter;
            _awning.localRotation = Quaternion.AngleAxis(drop, Vector3.right) * _base;
        }
    }
}
