using System;

namespace FeatureDynadimmer
{
    /// <summary>
    /// Holds all data from a single Scene.
    /// Is Comparable, on Hour and Minute.
    /// </summary>
    public class DynadimScriptScene : IEquatable<DynadimScriptScene>, IComparable
    {
        /// <summary>
        /// Create a Scene with specified properties.
        /// </summary>
        /// <param name="fade">Fade time </param>
        /// <param name="dimLevel">Dim level</param>
        /// <param name="hour">Hour</param>
        /// <param name="minute">Minute</param>
        public DynadimScriptScene(int fade, int dimLevel, int hour, int minute)
        {
            // Scenes built without an index all share index 0, so two of them with the same time,
            // fade and level compare equal.
            SceneIndex = 0;
            this.Fade = fade;
            this.DimLevel = dimLevel;

            this.Minute = minute;
            this.Hour = hour;
        }

        /// <summary>
        /// Create a Scene with specified properties.
        /// </summary>
        /// <param name="fade">Fade time </param>
        /// <param name="dimLevel">Dim level</param>
        /// <param name="hour">Hour</param>
        /// <param name="minute">Minute</param>
        /// <param name="index">Scene index in [0,maxNumberOfScenes-1]</param>
        public DynadimScriptScene(int fade, int dimLevel, int hour, int minute, int index)
        {
            SceneIndex = index;
            this.Fade = fade;
            this.DimLevel = dimLevel;

            this.Minute = minute;
            this.Hour = hour;
        }

        /// <summary>
        /// Scene index.
        /// </summary>
        public int SceneIndex { get; private set; }

        /// <summary>
        /// Fade time in seconds.
        /// </summary>
        public int Fade { get; set; }

        /// <summary>
        /// Dimming level in %.
        /// </summary>
        public int DimLevel { get; set; }

        /// <summary>
        /// Hour.
        /// </summary>
        public int Hour { get; set; }

        /// <summary>
        /// Minute.
        /// </summary>
        public int Minute { get; set; }

        #region Implement Equatable
        /// <summary>
        /// Equality covers index, fade, level and time, while ordering uses only hour and minute,
        /// so scenes that sort as equal can still be unequal here.
        /// </summary>
        public bool Equals(DynadimScriptScene other)
        {
            // A null scene is never equal, which keeps the IEquatable contract instead of
            // throwing.
            if (other == null) return false;
            return (this.Fade == other.Fade)
                && (this.DimLevel == other.DimLevel)
                && (this.Hour == other.Hour && this.Minute == other.Minute && this.SceneIndex == other.SceneIndex);
        }
        #endregion

        #region IComparable implementation
        public int CompareTo(object obj)
        {
            // Any object that is not a scene throws InvalidCastException; a null argument throws
            // NullReferenceException on the next line, not the usual positive result.
            DynadimScriptScene otherScene = (DynadimScriptScene)obj;
            // Orders by time of day: 21:30 sorts before 22:05, and two scenes at 22:05 compare as
            // 0 whatever their index.
            if (otherScene.Hour > this.Hour)
            {
                return -1;
            }
            if (otherScene.Hour < this.Hour)
            {
                return 1;
            }
            else
            {
                // Minutes only decide the order when the hours match.
                if (otherScene.Minute > this.Minute)
                {
                    return -1;
                }
                if (otherScene.Minute < this.Minute)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion
    }
}
