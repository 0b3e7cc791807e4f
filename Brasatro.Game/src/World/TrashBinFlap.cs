/*
 * Tilts the child named anim_flap up to 55° about its local x axis while any player motor is
 * within 1.6 m horizontally. Every 0.3 s a scan of all PlayerMotor objects picks a target of 0 or
 * 1, and SmoothDamp eases _open toward it every frame, so the lid swings rather than snaps.
 */
using UnityEngine;
using Brasatro.Game.Player;

namespace Brasatro.Game.World
{
    /// <summary>The bin lid tips open as someone comes near, settles shut when they go.</summary>
    public sealed class TrashBinFlap : MonoBehaviour
    {
        private const float NearMeters = 1.6f;
        private const float OpenDegrees = 55f;
        private const float CheckEvery = 0.3f;

        private Transform _flap;
        private Quaternion _base;
        private float _open;
        private float _openVel;
        private float _target;
        private float _nextCheck;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == "anim_flap") _flap = t;
            if (_flap != null) _base = _flap.localRotation;
        }

        private void Update()
        {
            // Without a flap the player scan is skipped as well, so such a bin does no work per
            // frame.
            if (_flap == null) return;
            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + CheckEvery;
                _target = SomeoneNear() ? 1f : 0f;
            }
            _open = Mathf.SmoothDamp(_open, _target, ref _openVel, 0.18f);
            _flap.localRotation = Quaternion.AngleAxis(OpenDegrees * _open, Vector3.right) * _base;
        }

        private bool SomeoneNear()
        {
            var pos = transform.position;
            var players = Object.FindObjectsByType<PlayerMotor>(FindObjectsSortMode.None);
            foreach (var p in players)
            {
                var d = p.transform.position - pos; d.y = 0f;
                // Comparing squared lengths avoids a square root: 1.6 m becomes 2.56.
                if (d.sqrMagnitude < NearMeters * NearMeters) return true;
            }
            return false;
        }
    }
}
