/*
 * Plays the scoop feedback on each peer whenever the sibling FlourSack raises Scooped: a dust
 * puff, a sound at outlet height and a short dip of the scoop child.
 */
using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>Feedback care tine cont de context: lopata se coboara in
    /// sac si praful alb se ridica.</summary>
    public sealed class FlourSackAnim : MonoBehaviour
    {
        const float ScoopTime = 0.55f;
        const float Dip = 0.07f;

        Transform _scoop;
        ParticleSystem _puff;
        Vector3 _scoopBase;
        float _t;
        FlourSack _sack;

        void Awake()
        {
            // Children are found by name, inactive ones included; a missing child only disables
            // its own part of the effect.
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "anim_scoop") _scoop = t;
                else if (t.name == "fx_flour_puff") _puff = t.GetComponent<ParticleSystem>();
            }
            if (_scoop) _scoopBase = _scoop.localPosition;
            _sack = GetComponent<FlourSack>();
        }

        void OnEnable()
        {
            if (_sack != null) _sack.Scooped += OnScoop;
        }

        void OnDisable()
        {
            if (_sack != null) _sack.Scooped -= OnScoop;
        }

        void OnScoop()
        {
            _t = ScoopTime;
            if (_puff != null) _puff.Play();
            Audio.Sfx.Play(SfxId.Pickup, transform.position + Vector3.up * 0.9f, 0.5f, 0.1f);
        }

        void Update()
        {
            if (_scoop == null) return;
            _t = Mathf.Max(0f, _t - Time.deltaTime);
            // Example: _t falls from 0.55 to 0. At 0.275, k is 1, the full 0.07 dip. At both ends
            // k is 0, so the scoop goes down and back up once per scoop.
            float k = Mathf.Sin(Mathf.PI * (1f - _t / ScoopTime));
            _scoop.localPosition = _scoopBase + Vector3.down * (Dip * (_t > 0f ? k : 0f));
        }
    }
}
