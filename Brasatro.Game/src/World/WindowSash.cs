/*
 * Swings the two sash children in opposite directions about local y, the left by +70° and the
 * right by −70°, following IsOpen. Toggle and Set only change the flag; Update eases _open toward
 * 0 or 1 each frame, so a toggle mid-swing reverses from where the sashes are.
 */
using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>
    /// The sash windows swing outward. The switch is local — it does not travel to the
    /// other players.
    /// </summary>
    public sealed class WindowSash : MonoBehaviour
    {
        private const float OpenDegrees = 70f;
        private const float Seconds = 0.6f;

        private Transform _left;
        private Transform _right;
        private Quaternion _leftBase;
        private Quaternion _rightBase;

        private float _open;
        private float _vel;
        public bool IsOpen { get; private set; }

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "anim_sashL") _left = t;
                else if (t.name == "anim_sashR") _right = t;
            }
            if (_left != null) _leftBase = _left.localRotation;
            if (_right != null) _rightBase = _right.localRotation;
        }

        public void Toggle() => IsOpen = !IsOpen;
        public void Set(bool open) => IsOpen = open;

        private void Update()
        {
            // SmoothDamp gets 0.3 s, half of Seconds, as its smooth time; _vel keeps the current
            // speed between frames.
            _open = Mathf.SmoothDamp(_open, IsOpen ? 1f : 0f, ref _vel, Seconds * 0.5f);
            if (_left != null) _left.localRotation = Quaternion.AngleAxis(OpenDegrees * _open, Vector3.up) * _leftBase;
            if (_right != null) _right.localRotation = Quaternion.AngleAxis(-OpenDegrees * _open, Vector3.up) * _rightBase;
        }
    }
}
