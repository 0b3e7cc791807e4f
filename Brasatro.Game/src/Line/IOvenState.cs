namespace Brasatro.Game.Line
{
    /// <summary>Read-only state of an oven.</summary>
    public interface IOvenState
    {
        bool PowerOn { get; }
        /// <summary>
        /// Target set on the panel; ActualTemperature moves toward it over time.
        /// </summary>
        int SetTemperature { get; }
        int ActualTemperature { get; }
        string DisplayText { get; }
    }
}
