// Stand-in for the host program's device layer (DeviceLayerInterface): the properties a device
// description gives the dimming feature.
namespace DeviceLayerInterface
{
    public interface IDeviceProperties
    {
    }

    public enum DynadimTimeBased { Countrywide, Optional, Never, Always, Hardware }
}

namespace DeviceLayerInterface.FeatureProperties
{
    public interface IPropertiesDynadimmer : IDeviceProperties
    {
        DynadimTimeBased? ShowTimeBased { get; }
        bool? ShowOverride { get; }
        int? DynadimMaxNumberOfScenes { get; }
        int? MinimumDimLevel { get; }
        bool? ClipToMinDimLevel { get; }
    }

    /// <summary>The host fills these from its device description.</summary>
    public class DynadimmerProperties : IPropertiesDynadimmer
    {
        public DynadimTimeBased? ShowTimeBased { get; set; }
        public bool? ShowOverride { get; set; }
        public int? DynadimMaxNumberOfScenes { get; set; }
        public int? MinimumDimLevel { get; set; }
        public bool? ClipToMinDimLevel { get; set; }
    }
}
