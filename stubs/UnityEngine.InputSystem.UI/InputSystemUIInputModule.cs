// Stand-in for the Input System package (UnityEngine.InputSystem.UI): the UI input module. The host
// passes clicks and typing to the UI itself, so the module holds nothing.
namespace UnityEngine.InputSystem.UI
{
    public sealed class InputSystemUIInputModule : MonoBehaviour { }
}
