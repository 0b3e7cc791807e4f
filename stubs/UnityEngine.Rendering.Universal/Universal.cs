// Stand-in for the Universal Render Pipeline package (UnityEngine.Rendering.Universal): the effect
// overrides and the camera's anti-aliasing, as values only.
namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent { }
    public sealed class ColorAdjustments : VolumeComponent { public readonly VolumeParameter<float> postExposure = new(); }
    public sealed class ScreenSpaceAmbientOcclusion : VolumeComponent { }

    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
    }
}
