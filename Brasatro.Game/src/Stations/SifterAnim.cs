using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>Sifter waves, client-side off Sifter.Progress: while progress moves (and for a beat
    /// after each change, so a single press still shows as movement) the crank turns and the sieve
    /// shakes; the flour stream falls while work happens and the mound rises with Progress.</summary>
    public sealed class SifterAnim : MonoBehaviour
    {
        private const float HoldSeconds = 0.35f;        // shown motion after the last sifting frame
        private const float CrankDegPerSec = 360f;      // one crank revolution per second at full speed

        private Sifter _sifter;
        private Transform _crank, _sieve, _pile;
        private Renderer _stream;
        private Quaternion _crankBase, _sieveBase;
        private Vector3 _pileBase;
        private float _last = -1f;
        private float _run;
        private float _speed;                            // eased 0..1 so waves start/stop gently
        private float _crankAngle;

        private static Transform Find(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        private void Awake()
        {
            _sifter = GetComponent<Sifter>();
            _crank = Find(transform, "anim_crank");
            _sieve = Find(transform, "anim_sieve");
            _pile = Find(transform, "fx_flour_pile");
            _stream = Find(transform, "fx_flour_stream")?.GetComponent<Renderer>();
            if (_crank != null) _crankBase = _crank.localRotation;
            if (_sieve != null) _sieveBase = _sieve.localRotation;
            if (_pile != null) _pileBase = _pile.localScale;
        }

        private void Update()
        {
            float progress = 0f;
            if (_sifter != null && _sifter.IsSpawned)
            {
                progress = _sifter.Progress.Value;
                // Skipped on the first read, so the initial synced value does not trigger motion.
                if (_last >= 0f && !Mathf.Approximately(progress, _last)) _run = HoldSeconds;
                _last = progress;
            }
            _run = Mathf.Max(0f, _run - Time.deltaTime);
            bool sifting = _run > 0f;
            // The speed eases in or out over 0.25 s.
            _speed = Mathf.MoveTowards(_speed, sifting ? 1f : 0f, Time.deltaTime * 4f);

            _crankAngle += CrankDegPerSec * _speed * Time.deltaTime;
            if (_crank != null) _crank.localRotation = Quaternion.AngleAxis(_crankAngle, Vector3.right) * _crankBase;

            // Fine chatter on two axes, scaled by the eased speed.
            if (_sieve != null)
                _sieve.localRotation =
                    Quaternion.Euler(Mathf.Sin(Time.time * 38f) * 1.5f * _speed,
                                     0f,
                                     Mathf.Sin(Time.time * 31f) * 1.2f * _speed) * _sieveBase;

            // Hidden once progress reaches 1, even during the trailing hold.
            if (_stream != null) _stream.enabled = sifting && progress < 1f;

            if (_pile != null)
            {
                float p = Mathf.Clamp01(progress);
                _pile.gameObject.SetActive(p > 0.01f);
                // The height is floored at 5% so the scale never reaches zero while visible.
                _pile.localScale = new Vector3(_pileBase.x, _pileBase.y * Mathf.Max(0.05f, p), _pileBase.z);
            }
        }
    }
}
