namespace FeatureDynadimmer {
    /// <summary>
    ///   A strongly-typed resource class over Resources/DynadimStrings.resx: the parameter names
    ///   of the dimming schedule and its validation messages.
    /// </summary>
    internal class DynadimStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManagerInstance {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("FeatureDynadimmer.Resources.DynadimStrings", typeof(DynadimStrings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string ScheduleTime {
            get {
                return ResourceManagerInstance.GetString("ScheduleTime");
            }
        }

        internal static string ScheduleLevel {
            get {
                return ResourceManagerInstance.GetString("ScheduleLevel");
            }
        }

        internal static string ScheduleFade {
            get {
                return ResourceManagerInstance.GetString("ScheduleFade");
            }
        }

        internal static string TimeBased {
            get {
                return ResourceManagerInstance.GetString("TimeBased");
            }
        }

        internal static string DimLimit {
            get {
                return ResourceManagerInstance.GetString("DimLimit");
            }
        }

        internal static string MidnightOffset {
            get {
                return ResourceManagerInstance.GetString("MidnightOffset");
            }
        }

        internal static string Schedule {
            get {
                return ResourceManagerInstance.GetString("Schedule");
            }
        }

        internal static string Override {
            get {
                return ResourceManagerInstance.GetString("Override");
            }
        }

        internal static string Scene {
            get {
                return ResourceManagerInstance.GetString("Scene");
            }
        }

        internal static string Error_CollidingScenesTimes {
            get {
                return ResourceManagerInstance.GetString("Error_CollidingScenesTimes");
            }
        }

        internal static string Error_TooManySchedules {
            get {
                return ResourceManagerInstance.GetString("Error_TooManySchedules");
            }
        }

        internal static string Error_NoSchedules {
            get {
                return ResourceManagerInstance.GetString("Error_NoSchedules");
            }
        }

        internal static string Error_TooManyScenesPerDevice {
            get {
                return ResourceManagerInstance.GetString("Error_TooManyScenesPerDevice");
            }
        }

        internal static string Error_WrongSceneStartTime {
            get {
                return ResourceManagerInstance.GetString("Error_WrongSceneStartTime");
            }
        }
    }
}
