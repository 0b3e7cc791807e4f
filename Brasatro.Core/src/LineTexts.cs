/*
 * Label texts are properties, so each read goes through Loc.T again and picks up the current
 * language without any caching.
 */
namespace Brasatro.Core
{
    /// <summary>
    /// Ce scrie în etichetele de deasupra utilajelor liniei, separat de Unity. Textele se schimbă aici.
    /// </summary>
    public static class LineTexts
    {
        public static string OnBelt => Loc.T("Put on the belt (E)");
        public static string OvenPower => Loc.T("Turn the oven on / off (E)");
        public static string TempUp => Loc.T("Temperature + (E)");
        public static string TempDown => Loc.T("Temperature − (E)");
        public static string SpeedCycle => Loc.T("Belt speed (E)");
        public static string Repair => Loc.T("Repair (Hold E)");
        public static string LineStart => Loc.T("Start the line (E)");
        public static string LineStop => Loc.T("Stop the line (E)");
        public static string AddFlour => Loc.T("Put the flour in the mixer (E)");
        public static string MixerFull => Loc.T("The mixer is full");
        public static string RackIn => Loc.T("Put on the oven rack (E)");
        public static string RackOut => Loc.T("Take from the oven rack (E)");
        public static string RackFull => Loc.T("The oven rack is full");
        public static string Off => Loc.T("Off");

        /// <summary>
        /// Any state other than Clogged, including Working, gives "Broken". None of these keys
        /// contains '|', so in English they show exactly as written.
        /// </summary>
        public static string FaultName(MachineState s) => Loc.T(s == MachineState.Clogged ? "Jammed" : "Broken");
    }
}
