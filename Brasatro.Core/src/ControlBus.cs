/*
 * Static events that pass line run/stop requests and emergency stops from any caller to whoever
 * has subscribed. Raising an event that has no subscribers does nothing.
 */
namespace Brasatro.Core;

public static class ControlBus
{
    public static event System.Action<int, bool>? LineRunRequested;

    public static event System.Action? EmergencyStop;

    public static void RequestLine(int line, bool run) =>
        LineRunRequested?.Invoke(line, run);

    public static void Emergency() => EmergencyStop?.Invoke();
}
