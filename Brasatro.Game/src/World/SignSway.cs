/*
 * Rocks the child named anim_sign about its local x axis from its Awake rotation, mixing two sines
 * of unrelated frequencies so the motion does not repeat on a short cycle.
 */
using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>The shop sign rocks a few degrees — two overlaid frequencies, never a clean loop.</summary>
    public sealed class SignSway : MonoBehaviour
    {
        private const float MaxDegrees = 4f;

        private Transform _sign;
        private Quaternion _base;
        private float _phase;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == "anim_sign") _sign = t;
            if (_sign != null) _base = _sign.localRotation;
            _phase = Random.value * 6.28f;
        }

        private void Update()
        {
            if (_sign == null) return;
            // The weights 0.7 and 0.3 sum to 1, so a stays within ±1 and the tilt within ±4°.
            float a = Mathf.Sin(Time.time * 1.1f + _phase) * 0.7f
                    + Mathf.Sin(Time.time * 2.3f + _phase * 1.7f) * 0.3f;
            _sign.localRotation = Quaternion.AngleAxis(a * MaxDegrees, Vector3.right) * _base;
        }
    }
}
