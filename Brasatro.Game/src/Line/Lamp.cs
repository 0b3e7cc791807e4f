using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Lampa: aprinsa foloseste materialele originale; stinsa foloseste copii fara emisie si mai intunecate.
    /// </summary>
    public sealed class Lamp : MonoBehaviour
    {
        Renderer[] _renderers;
        /// <summary>
        /// Each index matches the renderer at that index; entries stay null for renderers without a
        /// material.
        /// </summary>
        Material[] _on, _off;      // materialele originale si copiile stinse
        /// <summary>
        /// Starts lit because the renderers begin with their original materials.
        /// </summary>
        bool _lit = true;

        void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
            _on = new Material[_renderers.Length];
            _off = new Material[_renderers.Length];
            for (int i = 0; i < _renderers.Length; i++)
            {
                _on[i] = _renderers[i].sharedMaterial;
                if (_on[i] == null) continue;
                // Copies are made so that dimming never alters the shared original material used
                // elsewhere.
                _off[i] = new Material(_on[i]) { name = _on[i].name + " (stins)" };
                _off[i].DisableKeyword("_EMISSION");                          // fara emisie
                _off[i].SetColor("_EmissionColor", Color.black);
                var c = _off[i].GetColor("_BaseColor");
                // Example: a base colour of (1, 0.8, 0) becomes (0.45, 0.36, 0) when off.
                _off[i].SetColor("_BaseColor", c * 0.45f);                    // aceeasi culoare, mai intunecata — nu negru
            }
        }

        public bool Lit => _lit;

        /// <summary>
        /// Trece pe materialele aprinse sau pe cele stinse.
        /// </summary>
        public void Set(bool on)
        {
            // Does nothing before Awake or when the state is unchanged, which avoids reassigning
            // materials every frame.
            if (_renderers == null || on == _lit) return;
            _lit = on;
            for (int i = 0; i < _renderers.Length; i++)
                if (_on[i] != null) _renderers[i].sharedMaterial = on ? _on[i] : _off[i];
        }

        void OnDestroy()
        {
            // Copiile stinse sunt create aici; cele originale nu.
            if (_off == null) return;
            // Only the copies are destroyed; the originals belong to the project.
            foreach (var m in _off) if (m != null) Destroy(m);
        }
    }
}
