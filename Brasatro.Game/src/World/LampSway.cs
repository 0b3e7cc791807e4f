/*
 * Rocks the child named anim_lamp around its starting rotation with two sines sharing one random
 * phase: up to 2.2° about x and up to 1.2° about z, at different speeds.
 */
using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>The workshop lamp barely moves — a lazy sway a couple of degrees either way.</summary>
    public sealed class LampSway : MonoBehaviour
    {
        private Transform _lamp;
        private float _phase;
        private Quaternion _base;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == "anim_lamp") _lamp = t;
            if (_lamp != null) _base = _lamp.localRotation;
            // 6.28 is about 2π, so the phase lands anywhere in one sine period.
            _phase = Random.value * 6.28f;
        }

        private void Update()
        {
            if (_lamp == null) return;
            float x = Mathf.Sin(Time.time * 0.9f + _phase) * 2.2f;
            float z = Mathf.Sin(Time.time * 0.6f + _phase) * 1.2f;
            _lamp.localRotation = Quaternion.Euler(x, 0f, z) * _base;
        }
    }
}
