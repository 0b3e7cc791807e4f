/*
 * Turns the hour, minute and second hands about local z from the device clock each frame, with
 * each smaller unit fed into the larger so every hand moves continuously instead of jumping.
 */
using System;
using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>Wall clock. Reads the device's real time, so it is true wherever the scene runs.</summary>
    public sealed class WallClockAnim : MonoBehaviour
    {
        private Transform _hour;
        private Transform _minute;
        private Transform _second;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "anim_hour") _hour = t;
                else if (t.name == "anim_minute") _minute = t;
                else if (t.name == "anim_second") _second = t;
            }
        }

        private void Update()
        {
            var now = DateTime.Now;
            float sec = now.Second + now.Millisecond / 1000f;
            float min = now.Minute + sec / 60f;
            // Example at 3:30:00: min is 30 and hr is 3.5, so the minute hand sits at 180° and the
            // hour hand at 105°, from 6° per second or minute and 30° per hour.
            float hr = (now.Hour % 12) + min / 60f;
            if (_second != null) _second.localRotation = Quaternion.Euler(0f, 0f, sec * 6f);
            if (_minute != null) _minute.localRotation = Quaternion.Euler(0f, 0f, min * 6f);
            if (_hour != null) _hour.localRotation = Quaternion.Euler(0f, 0f, hr * 30f);
        }
    }
}
