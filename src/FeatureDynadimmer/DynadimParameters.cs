namespace FeatureDynadimmer
{
    /// <summary>
    /// Parameter names used for the dimmer, each read from the localized string resources on every
    /// access, so they follow the current resource culture.
    /// </summary>
    public static class DynadimParameters
    {
        /// <summary>
        /// Time in schedule
        /// </summary>
        public static string ScheduleTime { get { return DynadimStrings.ScheduleTime; } }

        /// <summary>
        /// Schedule's Level parameter
        /// </summary>
        public static string ScheduleLevel { get { return DynadimStrings.ScheduleLevel; } }

        /// <summary>
        /// Schedule's  fade time
        /// </summary>
        public static string ScheduleFade { get { return DynadimStrings.ScheduleFade; } }

        /// <summary>
        /// Time based parameter
        /// </summary>
        public static string TimeBased { get { return DynadimStrings.TimeBased; } }

        /// <summary>
        /// Dimlimit parameter 
        /// </summary>
        public static string MinDimLevel { get { return DynadimStrings.DimLimit; } }

        /// <summary>
        /// Midnight offset
        /// </summary>
        public static string MidnightOffset { get { return DynadimStrings.MidnightOffset; } }
        /// <summary>
        /// Schedule parameter
        /// </summary>
        public static string Schedule { get { return DynadimStrings.Schedule; } }
        /// <summary>
        /// Override parameter
        /// </summary>
        public static string Override { get { return DynadimStrings.Override; } }
        /// <summary>
        /// Single scene parameter
        /// </summary>
        public static string Scene { get { return DynadimStrings.Scene; } }
    }
}
