using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Audio
{
    /// <summary>
    /// Steps come from how far the body actually moved: when it stops,
    /// the steps stop.
    /// </summary>
    public sealed class Footsteps : MonoBehaviour
    {
        // Stride length at walking and at running speed.
        public const float WalkStep = 1.3f;
        public const float RunStep = 1.8f;
        // More than this in one frame is not walking: a respawn, a
        // knockback, a path snap.
        private const float MaxJump = 1f;

        private Vector3 _last;
        private float _travelled;

        private void OnEnable() => _last = transform.position;

        private void Update()
        {
            Vector3 p = transform.position;
            Vector3 delta = p - _last;
            _last = p;
            // A fall is not a step, any more than a respawn is.
            float fall = Mathf.Abs(delta.y) / Mathf.Max(Time.deltaTime, 1e-4f);
            delta.y = 0f;
            float dist = delta.magnitude;
            // A fall over 2 per second, or a jump over 1 in one frame, drops the distance so far,
            // so the next step needs a full stride.
            if (dist > MaxJump || fall > 2f)
            {
                _travelled = 0f;
                return;
            }
            _travelled += dist;

            // The stride grows from walking to running speed.
            float speed = dist / Mathf.Max(Time.deltaTime, 1e-4f);
            // Up to 3.5 per second strides are 1.3, from 6 on 1.8, linear between; at 4.75 a
            // stride is 1.55.
            float step = Mathf.Lerp(WalkStep, RunStep, Mathf.InverseLerp(3.5f, 6f, speed));
            if (_travelled < step) return;
            // The rest carries over, so steps keep their spacing at any frame rate.
            _travelled -= step;
            Sfx.PlayStep(p, 0.45f);
        }
    }
}
