using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;

namespace FeatureDynadimmer
{
    /// <summary>
    /// Implementation of the old feature "Intelligent Dimming"
    /// </summary>
    public class FeatureDynadimmer : IFeaturePlugin
    {
        /// <summary>
        /// Return the id of the feature
        /// </summary>
        public string FeatureId
        {
            // Every instance returns the same id from the shared feature set.
            get
            {
                return Utility.FeatureSet.Dynadim.FeatureId;
            }
        }

        /// <summary>
        /// The view model is cast with as, so a model of another type reaches the handler as null
        /// and does not throw here.
        /// </summary>
        public FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, Utility.IFeatures featureSet, PrivilegesData privilegesData = null)
        {
            return new DynadimmerDataHandler(viewModel as DynadimmerViewModel);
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
            // Scripts are chosen by exact string match, and a single plugin serves three script
            // ids, each with its own controller.
            if (scriptId == Utility.ScriptTypes.Dynadimmer)
            {
                return new DynadimmerFeature(commManager);
            }
            else if (scriptId == Utility.ScriptTypes.DynadimmerIOTestLink)
            {
                return new OverrideController(commManager);
            }
            else if (scriptId == Utility.ScriptTypes.DynadimmerOutput)
            {
                return new DynadimSceneController(commManager);
            }

            // An unknown id gives null, not an exception, so callers must check the result.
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
            // The featureId and readableName arguments are ignored; the id and short name always
            // come from the Dynadim feature set.
            return new DynadimmerViewModel(Utility.FeatureSet.Dynadim.FeatureId, Utility.FeatureSet.Dynadim.ShortName, featureVersion);
        }

        /// <summary>
        /// Initializes a viewModel
        /// </summary>
        /// <param name="properties">The specific device</param>
        /// <param name="viewModel">A View model to initialize</param>
        /// <param name="readNode"></param>
        public void InitializeViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureViewModel viewModel, NetworkLayout.NetworkNode readNode = null)
        {
            // Device properties are mapped onto the view model through the Dynadim property
            // mapper.
            DynadimPropertyMapper.ApplyToViewModel(properties, viewModel);
        }
    }
}
