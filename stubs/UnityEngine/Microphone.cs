// Stand-in for the engine (UnityEngine.Microphone): the stand-in has no audio input, so no devices.
namespace UnityEngine
{
    public static class Microphone
    {
        public static string[] devices => new string[0];
    }
}
