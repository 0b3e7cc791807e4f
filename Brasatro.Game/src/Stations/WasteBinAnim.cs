using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// Bin animation, client-side: on a gulp the lid swings open and the pedal
    /// dips, hold briefly, then both settle back to their rest pose.</summary>
    public sealed class WasteBinAnim : MonoBehaviour
    {
        public const float GulpSeconds = 0.55f;
        /// <summary>
        /// Calling this again mid-animation restarts the full timer.
        /// </summary>
        public void Gulp() => _t = GulpSeconds; // restart on a quick second bite

        private const float LidOpenDegrees = 70f;
        private const float PedalDegrees = 18f;

        private Transform _lid, _pedal;
        private Quaternion _lidBase, _pedalBase;
        private float _t;

        private static Transform Find(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        private void Awake()
        {
            _lid = Find(transform, "anim_lid");
            _pedal = Find(transform, "anim_pedal");
            if (_lid != null) _lidBase = _lid.localRotation;
            if (_pedal != null) _pedalBase = _pedal.localRotation;
        }

        private void Update()
        {
            _t = Mathf.Max(0f, _t - Time.deltaTime);
            // u runs from 0 to 1 over the 0.55 s gulp, and open is 0 once the timer is out.
            float open = _t > 0f ? Envelope(1f - _t / GulpSeconds) : 0f;
            if (_lid != null)
                _lid.localRotation = Quaternion.AngleAxis(LidOpenDegrees * open, Vector3.right) * _lidBase;
            if (_pedal != null)
                _pedal.localRotation = Quaternion.AngleAxis(-PedalDegrees * open, Vector3.right) * _pedalBase;
        }

        // quick open, hold, then a linear close
        private const float RiseFraction = 0.2f;
        private const float HoldFraction = 0.55f;

        private static float Envelope(float u)
        {
            // The first 20% of u (about 0.11 s) opens linearly to full.
            if (u < RiseFraction) return u / RiseFraction;
            // Full open is held until u reaches 0.55.
            if (u < HoldFraction) return 1f; // hold for most of the bite
            // From u = 0.55 to 1 the lid closes linearly to 0.
            return Mathf.Clamp01((1f - u) / (1f - HoldFraction)); // slow full close back down
        }
    }
}
