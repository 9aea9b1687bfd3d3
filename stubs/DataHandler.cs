// Stand-in for the host program's data-handler framework (FeatureGenerics.DataHandler,
// FeatureGenerics.Interfaces): feature files as tables, the handler base the host drives, and
// the plug-in and conversion interfaces the host loads.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayerInterface;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics.DataHandler
{
    public class FeatureItemData
    {
        public string ItemName { get; set; }
        public DataTable FeatureData { get; set; }
    }

    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureIdExtension = featureIdExtension;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }
        public int? FeatureIdExtension { get; }
        public int FeatureVersion { get; set; }
        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();
        FeatureData GetFeatureData(bool allowSaving);
        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }

    /// <summary>
    /// The host sets Script, ReadNode, WriteNode and, before a read, a fresh TempModel; data the
    /// script reports reaches HandleFeatureDataReceived, and the host copies TempModel into Model.
    /// </summary>
    public abstract class FeatureDataHandlerBase
    {
        private FeatureScript _script;

        protected FeatureDataHandlerBase(FeatureViewModel viewModel, Utility.IFeatures featureSet)
        {
            Model = viewModel;
            FeatureId = featureSet.FeatureId;
        }

        public event EventHandler<string> ErrorMessage;

        public FeatureViewModel Model { get; }
        public FeatureViewModel TempModel { get; set; }
        public string FeatureId { get; }
        public NetworkNode ReadNode { get; set; }
        public NetworkNode WriteNode { get; set; }
        public ReadWriteStatus State { get; set; }
        public bool RecoverableErrorDetectedDuringRead { get; set; }

        public FeatureScript Script
        {
            get { return _script; }
            set
            {
                if (_script != null)
                    _script.FeatureDataReceived -= OnFeatureDataReceived;
                _script = value;
                if (_script != null)
                    _script.FeatureDataReceived += OnFeatureDataReceived;
            }
        }

        public abstract void ReadConfiguration();
        public abstract void WriteConfiguration();
        public abstract void HandleFeatureDataReceived(string featureName);

        public virtual void ReadEnabled()
        {
        }

        public virtual void WriteEnabled()
        {
        }

        protected void ExecuteReadWriteFunction(Action function, string featureName)
        {
            function();
        }

        protected void InvokeErrorMessage(string message, Exception exception)
        {
            ErrorMessage?.Invoke(this, message);
        }

        private void OnFeatureDataReceived(object sender, string featureName)
        {
            HandleFeatureDataReceived(featureName);
        }
    }
}

namespace FeatureGenerics.Interfaces
{
    using FeatureGenerics.DataHandler;

    public interface IFeaturePlugin
    {
        string FeatureId { get; }
        FeatureDataHandlerBase GetDataHandler(FeatureViewModel viewModel, Utility.IFeatures featureSet, PrivilegesData privilegesData = null);
        FeatureScript GetScript(string scriptId, CommLayer.ICommunicationManager commManager, object specialParametersObject = null);
        FeatureViewModel GetViewModel(int featureVersion, string featureId, string readableName, object specialParametersObject = null);
        void InitializeViewModel(DeviceLayerInterface.IDeviceProperties properties, FeatureViewModel viewModel, NetworkNode readNode = null);
    }

    public interface IFeatureConversion
    {
        bool ConversionPossible(FeatureData data, int targetVersion);
        void ConvertData(FeatureData data, int targetVersion, List<string> warnings);
    }
}
