/*
 * Gives display labels for automatic startup and shutdown actions. Two members of each enum have
 * custom text, and every other value uses the enum's ToString, which is the member name or, if
 * undefined, the number.
 */
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    public static class StartupShutdownExt
    {
        public static string AsString(this AutomaticStartupAction action)
        {
            switch (action)
            {
                case AutomaticStartupAction.AlwaysStart:
                    return "Always start";
                case AutomaticStartupAction.StartIfPreviouslyActive:
                    return "Start if VM was previously active";
                default:
                    // Startup actions other than the two above, including any that mean no
                    // automatic start, show their raw member name.
                    return action.ToString();
            }
        }

        public static string AsString(this AutomaticShutdownAction action)
        {
            switch (action)
            {
                case AutomaticShutdownAction.SaveState:
                    return "Save state";
                case AutomaticShutdownAction.TurnOff:
                    return "Turn off";
                default:
                    // Shutdown actions other than SaveState and TurnOff show their raw member
                    // name.
                    return action.ToString();
            }
        }
    }
}
