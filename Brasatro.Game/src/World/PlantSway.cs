using UnityEngine;

namespace Brasatro.Game.World
{
    /// <summary>The pot plant sways its leaves in a draught — different phase each plant, no resonance.</summary>
    public sealed class PlantSway : MonoBehaviour
    {
        private Transform _leaves;
        private float _phase;

        private void Awake()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == "anim_leaves") _leaves = t;
            // The phase differs per plant, so neighbouring pots do not sway together.
            _phase = Random.value * 6.28f;
        }

        private void Update()
        {
            if (_leaves == null) return;
            float x = Mathf.Sin(Time.time * 0.8f + _phase) * 1.6f;
            // The doubled phase offsets z from x as well, so each plant's two axes are out of
            // step. Each axis reaches ±1.6°.
            float z = Mathf.Sin(Time.time * 0.55f + _phase * 2f) * 1.6f;
            // Absolute rotation: any authored rest rotation on anim_leaves is replaced, not added
            // to.
            _leaves.localRotation = Quaternion.Euler(x, 0f, z);
        }
    }
}
