using UnityEngine;
using UnityEngine.Rendering;

namespace Brasatro.Game.World
{
    /// <summary>
    /// Gives these scenes a fill light. They are windowless and can be tiny — sun plus one
    /// point light lit only the immediate pool and left everything else near black. A
    /// matte wall sits well above this tone, so it lifts what was black without bleaching.
    /// </summary>
    public sealed class SceneAmbient : MonoBehaviour
    {
        [SerializeField] private Color ambient = new Color(0.47f, 0.41f, 0.35f);

        public Color Ambient { get => ambient; set => ambient = value; }

        private void Awake() => Apply();

        /// <summary>
        /// Public so that setting Ambient can be followed by an Apply call at runtime. The setter
        /// alone changes nothing on screen.
        /// </summary>
        public void Apply()
        {
            // Flat mode lights everything with one colour, independent of the skybox.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = ambient;

            // The ambient probe is replaced too, so objects lit from the probe get the same tone
            // as the flat ambient.
            var probe = new SphericalHarmonicsL2();
            probe.AddAmbientLight(ambient);
            RenderSettings.ambientProbe = probe;
        }
    }
}
