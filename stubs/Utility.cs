// Stand-in for the host program's Utility library: the feature sets with their item names, the
// script ids, the DALI dimming curve and a byte conversion.
using System;

namespace Utility
{
    public interface IFeatures
    {
        string FeatureId { get; }
    }

    public static class FeatureSet
    {
        public class Dynadim : IFeatures
        {
            public const string FeatureId = "DYNADIM";
            public const string ShortName = "Dynadimmer";
            public const string Scenes = "Scenes";
            public const string MinDimLevel = "MinDimLevel";
            public const string MidnightLine = "MidnightLine";
            public const string TimeBased = "TimeBased";
            public const string Override = "Override";
            public const string Enabled = "Enabled";
            public const string NumberOfScenes = "NumberOfScenes";
            public const string LightLevel = "LightLevel";

            string IFeatures.FeatureId => FeatureId;
        }

        /// <summary>The LED variant shares the item names and has its own id.</summary>
        public class DynadimLed : Dynadim, IFeatures
        {
            public new const string FeatureId = "DYNADIM_LED";
            public new const string ShortName = "Dynadimmer LED";

            string IFeatures.FeatureId => FeatureId;
        }
    }

    public static class ScriptTypes
    {
        public const string Dynadimmer = "Dynadimmer";
        public const string DynadimmerIOTestLink = "DynadimmerIOTestLink";
        public const string DynadimmerOutput = "DynadimmerOutput";
        public const string DynadimmerLed = "DynadimmerLed";
    }

    /// <summary>DALI logarithmic dimming curve: arc power 1..254 is 0.1 % .. 100 %, 0 is off.</summary>
    public static class Dali
    {
        public static int ArcPowerToLightLevel(int arcPower)
        {
            return arcPower <= 0 ? 0 : (int)Math.Round(Math.Pow(10, (arcPower - 1) * 3.0 / 253 - 1));
        }

        public static int LightLevelToArcPower(int lightLevel)
        {
            return lightLevel <= 0 ? 0 : (int)Math.Round(1 + 253 / 3.0 * (Math.Log10(lightLevel) + 1));
        }
    }

    public static class Conversion
    {
        public static byte ToByte(bool value)
        {
            return value ? (byte)1 : (byte)0;
        }
    }
}
