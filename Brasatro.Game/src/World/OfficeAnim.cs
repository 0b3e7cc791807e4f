/*
 * Blinks the renderers under fx_cursor and, while a player motor is within 2.2 m horizontally,
 * swivels anim_chair back and forth and slides anim_drawer out. The proximity check runs every 0.3
 * s and sets a 0 or 1 target; _open eases toward it each frame and scales both motions, so they
 * fade in and out rather than snap.
 */
using UnityEngine;
using Brasatro.Game.Player;

namespace Brasatro.Game.World
{
    /// <summary>
    /// The office screen cursor, and the chair and drawer of the desk. The chair and drawer
    /// do something only when someone is by the desk — empty, the office is still.
    /// </summary>
    public sealed class OfficeAnim : MonoBehaviour
    {
        private const float NearMeters = 2.2f;
        private const float SwivelDegrees = 14f;
        private const float DrawerMeters = 0.20f;
        private const float CheckEvery = 0.3f;

        private Transform _chair;
        private Transform _drawer;
        private Renderer[] _cursor;
        private Quaternion _chairBase;
        private Vector3 _drawerBase;

        private float _open, _openVel;
        private float _target;
        private float _nextCheck;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "anim_chair") _chair = t;
                else if (t.name == "anim_drawer") _drawer = t;
                else if (t.name == "fx_cursor") _cursor = t.GetComponentsInChildren<Renderer>(true);
            }
            if (_chair != null) _chairBase = _chair.localRotation;
            if (_drawer != null) _drawerBase = _drawer.localPosition;
        }

        private void Update()
        {
            // The old, slow blink. It is cheap and it proves the screen is not frozen.
            if (_cursor != null)
            {
                // Time.time * 2 steps to the next integer every half second, so the cursor shows
                // for 0.5 s and hides for 0.5 s.
                bool on = ((int)(Time.time * 2f)) % 2 == 0;
                foreach (var r in _cursor) r.enabled = on;
            }

            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + CheckEvery;
                _target = SomeoneNear() ? 1f : 0f;
            }
            // _openVel carries SmoothDamp's speed from frame to frame, so it must persist between
            // Updates; 0.25 s is the smooth time.
            _open = Mathf.SmoothDamp(_open, _target, ref _openVel, 0.25f);

            if (_chair != null)
                _chair.localRotation = Quaternion.AngleAxis(
                    Mathf.Sin(Time.time * 1.3f) * SwivelDegrees * _open, Vector3.up) * _chairBase;

            if (_drawer != null)
                _drawer.localPosition = _drawerBase + Vector3.back * (DrawerMeters * _open);
        }

        private bool SomeoneNear()
        {
            var pos = transform.position;
            var players = Object.FindObjectsByType<PlayerMotor>(FindObjectsSortMode.None);
            foreach (var p in players)
            {
                // Zeroing y measures distance on the floor plane only, so a player on a different
                // height at the same spot still counts.
                var d = p.transform.position - pos; d.y = 0f;
                if (d.sqrMagnitude < NearMeters * NearMeters) return true;
            }
            return false;
        }
    }
}
