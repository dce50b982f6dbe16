/*
 * Fixed text values for the type and mode columns of item setpoints, each group offering an All()
 * list.
 */
namespace JalvaRel.Data
{
    public static class InvaConstants
    {
        /// <summary>
        /// Setpoint types (dat_item_setpoint.type).
        /// </summary>
        public static class SetpointTypes
        {
            public const string Warning = "WARNING";
            public const string Alarm = "ALARM";

            /// <summary>
            /// Returns a new array on each call, Warning before Alarm, so a caller changing it
            /// leaves the constants untouched.
            /// </summary>
            public static string[] All() => new[] { Warning, Alarm };
        }

        /// <summary>
        /// Setpoint modes (dat_item_setpoint.mode).
        /// </summary>
        public static class SetpointModes
        {
            public const string More = "MORE";
            public const string Less = "LESS";

            public static string[] All() => new[] { More, Less };
        }
    }
}
