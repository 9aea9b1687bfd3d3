using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;

namespace FeatureDynadimmer
{
    /// <summary>
    /// LED variant of the plugin: the same view model type, but with its own feature ids, data
    /// handler, controller and schedule mapper.
    /// </summary>
    public class FeatureDynadimmerLed : IFeaturePlugin
    {
        /// <summary>
        /// Return the id of the feature
        /// </summary>
        public string FeatureId
        {
            get
            {
                return Utility.FeatureSet.DynadimLed.FeatureId;
            }
        }

        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, Utility.IFeatures featureSet, PrivilegesData privilegesData = null)
        {
            // As with the other plugin, a view model that is not a DynadimmerViewModel is passed
            // on as null.
            return new DynadimmerFeatureHandler(viewModel as DynadimmerViewModel);
        }

        /// <summary>
        /// Gets the script that support the feature functionality. If the scriptId is not supported by the feature, null is returned
        /// </summary>
        /// <param name="scriptId">The id of the sxript requested. Ids are avalible through the script classes (ex Utility.Scriptstype.Temperature)</param>
        /// <param name="commManager">A valid comm manager</param>
        /// <param name="specialParametersObject">Used for e.g. path in or if the script uses resources</param>
        /// <returns>A valid script if supported by the feature</returns>
        public FeatureScript GetScript(string scriptId, CommLayer.ICommunicationManager commManager, object specialParametersObject = null)
        {
            // Only the LED script id is handled here; any other id, including the non-LED dimming
            // ids, returns null.
            if (scriptId == Utility.ScriptTypes.DynadimmerLed)
            {
                return new DynadimmerController(commManager);
            }

            return null;
        }

        /// <summary>
        /// Creates a viewModel around the current data found in the device
        /// </summary>
        /// <param name="featureVersion">The feature version out of all feature versions this feature implements</param>
        /// <param name="featureId">The feature id this feature implements</param>
        /// <param name="readableName">A readable name to be used in any possible output</param>
        /// <param name="specialParametersObject">null or special parameters if needed to aid creation</param>
        /// <returns>A complete viewmodel with data from the device</returns>
        public FeatureViewModel GetViewModel(int featureVersion, string featureId, string readableName, object specialParametersObject = null)
        {
            // The featureId and readableName arguments are ignored in favour of the LED feature
            // set's id and short name.
            return new DynadimmerViewModel(Utility.FeatureSet.DynadimLed.FeatureId, Utility.FeatureSet.DynadimLed.ShortName, featureVersion);
        }

        /// <summary>
        /// Initializes a viewModel
        /// </summary>
        /// <param name="properties">The specific device</param>
        /// <param name="viewModel">A View model to initialize</param>
        /// <param name="readNode"></param>
        public void InitializeViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureViewModel viewModel, NetworkLayout.NetworkNode readNode = null)
        {
            // The schedule mapper is used here, not the property mapper the non-LED plugin uses.
            DynadimScheduleMapper.ApplyDeviceProperties(properties, viewModel);
        }
    }
}
