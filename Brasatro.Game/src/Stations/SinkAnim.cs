/*
 * Plays the sink's tap and water effects on each client. Every WaterRan from the Sink on the same
 * object restarts a 1.3 s timer, and while it runs the taps turn and the water stream shows. While
 * idle, a drip loops every 2.6 s. Update derives every pose from the timer and Time.time, so
 * nothing else needs resetting.
 */
using UnityEngine;

namespace Brasatro.Game.Stations
{
    public sealed class SinkAnim : MonoBehaviour
    {
        private const float RunTime = 1.3f;
        private const float DripPeriod = 2.6f;

        private Transform _tapL, _tapR, _water, _drip;
        private Vector3 _dripBase, _waterScale;
        private float _run;
        private Sink _sink;

        private static Transform Find(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        private void Awake()
        {
            _tapL = Find(transform, "anim_tapL");
            _tapR = Find(transform, "anim_tapR");
            _water = Find(transform, "fx_water");
            _drip = Find(transform, "fx_drip");
            if (_drip != null) _dripBase = _drip.localPosition;
            if (_water != null)
            {
                _waterScale = _water.localScale;
                _water.gameObject.SetActive(false);
            }
            // Unity runs Awake before OnEnable, so _sink is set before the subscription. Without a
            // Sink component, nothing ever triggers the stream.
            _sink = GetComponent<Sink>();
        }

        private void OnEnable()
        {
            if (_sink != null) _sink.WaterRan += OnWater;
        }

        private void OnDisable()
        {
            if (_sink != null) _sink.WaterRan -= OnWater;
        }

        private void OnWater()
        {
            _run = RunTime;
        }

        private void Update()
        {
            _run = Mathf.Max(0f, _run - Time.deltaTime);
            // Rises from the start and falls toward the end of the run. At a fresh run _run is
            // 1.3, min(1.3, 0) is 0 and r is 0. After 0.1 s, min(1.2, 0.1) × 6 gives 0.6. From
            // about 0.17 s to 1.13 s, r stays at 1. When idle, _run is 0 and r is 0, so the taps
            // rest.
            float r = Mathf.Clamp01(Mathf.Min(_run, RunTime - _run) * 6f); // ~0.16s spin-up/down

            if (_tapL != null) _tapL.localRotation = Quaternion.Euler(0, 150f * r, 0);
            if (_tapR != null) _tapR.localRotation = Quaternion.Euler(0, -150f * r, 0);

            if (_water != null)
            {
                _water.gameObject.SetActive(_run > 0f);
                _water.localScale = new Vector3(_waterScale.x * (1f + 0.15f * Mathf.Sin(Time.time * 40f)), _waterScale.y * r, _waterScale.z);
            }
            if (_drip != null)
            {
                // ph runs 0 to 1 over each 2.6 s cycle. In the first half the drop grows from 0.3
                // to full scale in place. In the second half it falls quadratically, up to 0.35
                // units: at ph 0.75, fall is 0.5 and the drop is 0.0875.
                float ph = (Time.time % DripPeriod) / DripPeriod;
                bool falling = ph > 0.5f;
                float grow = Mathf.Clamp01(ph * 2f);
                float fall = falling ? (ph - 0.5f) * 2f : 0f;
                // The drip hides while water runs and in the last part of its fall (fall ≥ 0.95),
                // just before the cycle restarts it at the base.
                _drip.gameObject.SetActive(_run <= 0f && fall < 0.95f);
                _drip.localScale = Vector3.one * (falling ? 1f : Mathf.Lerp(0.3f, 1f, grow));
                _drip.localPosition = _dripBase + Vector3.down * (fall * fall * 0.35f);
            }
        }
    }
}
