/*
 * Moves dimming-schedule settings between a view-model, saved feature files and a device script.
 * GetFeatureData packs the current Model into one-table-per-item FeatureData for saving.
 * SetFeatureData does the reverse: it converts the file version, checks that the data fits the
 * device, and returns a validated clone of the Model. ReadConfiguration/ReadEnabled and
 * WriteConfiguration/WriteEnabled queue script requests per item name. Device replies are routed
 * through HandleFeatureDataReceived into TempModel under the same item names, so the names used
 * when queueing and when dispatching must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureDynadimmer;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureGenerics.Interfaces;
using NetworkLayout;
using Utility;

internal class DynadimmerDataHandler : FeatureDataHandlerBase, IFileDataHandler
{

    /// <summary>
    /// Subscribes to the view-model's demo event so that a demo light-level change is sent straight
    /// to the device through viewModel_DemoChanged.
    /// </summary>
    public DynadimmerDataHandler(DynadimmerViewModel viewModel)
        : base(viewModel, new FeatureSet.Dynadim())
    {
        viewModel.DemoPowerLevelChanged += new EventHandler<DemoEventArgs>(viewModel_DemoChanged);
    }

    #region Private properties

    /// <summary>
    /// Typed view of the base Model; the cast throws if the base was given any other model type.
    /// </summary>
    private DynadimmerViewModelData Model
    {
        get { return (DynadimmerViewModelData)base.Model; }
    }

    /// <summary>
    /// Typed view of the base TempModel, which receives values read back from the device in
    /// HandleFeatureDataReceived.
    /// </summary>
    private DynadimmerViewModelData TempModel
    {
        get { return (DynadimmerViewModelData)base.TempModel; }
    }

    #endregion Private properties

    #region Public methods

    public bool IsDataValidForSaving()
    {
        return base.Model.IsValid;
    }

    /// <summary>
    /// Returns a FeatureData carrying the id, extension and version even when nothing is saved. An
    /// invalid model reports an error and yields no items, and allowSaving false also yields no
    /// items. Otherwise each setting becomes a single-column, single-row DataTable named after its
    /// item. Enabled and Override are added only when the model supports them; Scenes, TimeBased
    /// and MidnightLine are always added.
    /// </summary>
    public FeatureGenerics.DataHandler.FeatureData GetFeatureData(bool allowSaving)
    {
        FeatureData featureData = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);

        if (!Model.IsValid)
        {
            string msg = string.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, this.FeatureId);
            this.InvokeErrorMessage(msg, null);
            return featureData;
        }
        if (allowSaving)
        {
            if (Model.HasEnabled)
            {
                DataTable enabled = new DataTable(FeatureSet.Dynadim.Enabled);
                enabled.Columns.Add(FeatureSet.Dynadim.Enabled, typeof(bool));
                enabled.Rows.Add(Model.FeatureEnabled);
                FeatureItemData enabledData = new FeatureItemData { ItemName = FeatureSet.Dynadim.Enabled, FeatureData = enabled };
                featureData.ItemData.Add(enabledData.ItemName, enabledData);
            }
            // One row per scene, in schedule order.
            DataTable scenes = ConvertSceneEditorDataToFeatureDataTable(Model);
            FeatureItemData scenesData = new FeatureItemData { ItemName = FeatureSet.Dynadim.Scenes, FeatureData = scenes };
            featureData.ItemData.Add(scenesData.ItemName, scenesData);

            DataTable timeBased = new DataTable(FeatureSet.Dynadim.TimeBased);
            timeBased.Columns.Add(FeatureSet.Dynadim.TimeBased, typeof(bool));
            timeBased.Rows.Add(Model.TimeBased.Value);
            FeatureItemData timeBasedData = new FeatureItemData { ItemName = FeatureSet.Dynadim.TimeBased, FeatureData = timeBased };
            featureData.ItemData.Add(timeBasedData.ItemName, timeBasedData);

            DataTable offset = new DataTable(FeatureSet.Dynadim.MidnightLine);
            offset.Columns.Add(FeatureSet.Dynadim.MidnightLine, typeof(int));
            offset.Rows.Add(Model.MidnightOffset.Value);
            FeatureItemData timeData = new FeatureItemData { ItemName = FeatureSet.Dynadim.MidnightLine, FeatureData = offset };
            featureData.ItemData.Add(timeData.ItemName, timeData);

            if (Model.HasOverride)
            {
                DataTable overrideData = new DataTable(FeatureSet.Dynadim.Override);
                overrideData.Columns.Add(FeatureSet.Dynadim.Override, typeof(bool));
                overrideData.Rows.Add(Model.OverrideEnabled.Value);
                FeatureItemData overrideFeatureData = new FeatureItemData { ItemName = FeatureSet.Dynadim.Override, FeatureData = overrideData };
                featureData.ItemData.Add(overrideFeatureData.ItemName, overrideFeatureData);
            }
        }

        return featureData;
    }

    /// <summary>
    /// Returns null on any failure, after reporting it through InvokeErrorMessage where the helpers
    /// do so. Otherwise it returns a new model built from a clone, so base.Model is not touched by
    /// loading. Conversion runs before the key checks so that they see data at the current model
    /// version.
    /// </summary>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        if (!DataConversionIfRequired(data, base.Model.FeatureVersion))
            return null;

        // && binds tighter than ||, so a missing Enabled item only fails the load when the model
        // supports Enabled; the other three items are always required.
        if (!data.ItemData.ContainsKey(FeatureSet.Dynadim.Scenes) ||
            !data.ItemData.ContainsKey(FeatureSet.Dynadim.MidnightLine) ||
            !data.ItemData.ContainsKey(FeatureSet.Dynadim.TimeBased) ||
            !data.ItemData.ContainsKey(FeatureSet.Dynadim.Enabled) && base.Model.HasEnabled)
        {
            InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, this.FeatureId), null);

            return null;
        }

        DynadimmerViewModelData newTempModel = (DynadimmerViewModelData)base.Model.Clone();

        // DataFitsDevice runs first; if it fails, ReplaceEnabled is skipped by short-circuiting
        // and no value is copied.
        if (DataFitsDevice(data, newTempModel) && ReplaceEnabled(allowLoadingEnabled, data, newTempModel))
        {
            ReplaceValues(allowLoadingConfiguration, data, newTempModel);
        }
        else
        {
            return null;
        }

        // The time-based value is re-derived and the whole model validated after all replacements,
        // so the returned model reflects the loaded values.
        newTempModel.InitTimeBasedValue();
        newTempModel.Validate();

        return newTempModel;
    }

    /// <summary>
    /// Queues reads in a fixed order: MinDimLevel, MidnightLine, Scenes, then TimeBased and
    /// Override when applicable. The scene request is bounded by MaxNumberOfScenes.
    /// </summary>
    public override void ReadConfiguration()
    {
        DynadimmerScriptBase script = (DynadimmerScriptBase)Script;

        Action readMinDimLevel = () => script.RequestMinDimLevel(ReadNode);
        Action readMidnightOffset = () => script.RequestMidnightLine(ReadNode);

        ExecuteReadWriteFunction(readMinDimLevel, FeatureSet.Dynadim.MinDimLevel);
        ExecuteReadWriteFunction(readMidnightOffset, FeatureSet.Dynadim.MidnightLine);

        Action readScenes = () => script.RequestScenes(ReadNode, Model.MaxNumberOfScenes);
        ExecuteReadWriteFunction(readScenes, FeatureSet.Dynadim.Scenes);

        // TimeBased is read only when the device allows both modes; for Always or Never it is not
        // requested and is instead derived in HandleFeatureDataReceived.
        if (Model.TimeBasedType == DynadimTimeBased.Optional)
        {
            Action readTimeBased = () => script.RequestTimeBased(ReadNode);
            ExecuteReadWriteFunction(readTimeBased, FeatureSet.Dynadim.TimeBased);
        }
        if (Model.HasOverride)
        {
            // Override support requires the script to also be an OverrideController; if it is not,
            // an InvalidCastException is thrown before any override request is queued.
            OverrideController overrideScript = Script as OverrideController;
            if (overrideScript == null)
            {
                throw new InvalidCastException(string.Format(Strings.LocalizedTextTen, typeof(OverrideController)));
            }
            Action readOverride = () => overrideScript.RefreshOverride(ReadNode);
            ExecuteReadWriteFunction(readOverride, FeatureSet.Dynadim.Override);
        }
    }

    public override void ReadEnabled()
    {
        if (base.Model.HasEnabled)
        {
            // A script that is not a DynadimmerFeature silently skips the read, whereas
            // WriteEnabled uses a hard cast and throws in the same situation.
            DynadimmerFeature script = Script as DynadimmerFeature;
            if (script == null)
                return;
            void readFeatureEnabled() => script.QueueEnabledRead(ReadNode);
            ExecuteReadWriteFunction(readFeatureEnabled, FeatureSet.Dynadim.Enabled);
        }
    }

    /// <summary>
    /// Mirrors ReadConfiguration, except that MinDimLevel is only read and never written here.
    /// Values come from Model, not TempModel.
    /// </summary>
    public override void WriteConfiguration()
    {
        DynadimmerScriptBase script = (DynadimmerScriptBase)Script;

        void setMidnightOffset() => script.SetMidnightLine(Model.MidnightOffset.Value, WriteNode);
        // Scenes are converted to script scenes when the queued action runs, not when it is
        // declared.
        void setScenes() => script.SetScenes(ConvertSceneEditorDataToScenes(Model), WriteNode, Model.MaxNumberOfScenes);

        ExecuteReadWriteFunction(setMidnightOffset, FeatureSet.Dynadim.MidnightLine);
        ExecuteReadWriteFunction(setScenes, FeatureSet.Dynadim.Scenes);

        if (Model.TimeBasedType == DynadimTimeBased.Optional)
        {
            void setTimeBased() => script.SetTimeBased(Model.TimeBased.Value, WriteNode);
            ExecuteReadWriteFunction(setTimeBased, FeatureSet.Dynadim.TimeBased);
        }
        if (Model.HasOverride)
        {
            OverrideController overrideScript = Script as OverrideController;
            if (overrideScript == null)
            {
                throw new InvalidCastException(string.Format(Strings.LocalizedTextTen, typeof(OverrideController)));
            }
            void setOverride() => overrideScript.SetOverrideEnabled(Model.OverrideEnabled.Value, WriteNode);
            ExecuteReadWriteFunction(setOverride, FeatureSet.Dynadim.Override);
        }
    }

    public override void WriteEnabled()
    {
        if (base.Model.HasEnabled)
        {
            DynadimmerFeature script = (DynadimmerFeature)Script;
            void writeSetFeatureEnabled() => script.QueueEnabledWrite(Model.FeatureEnabled, WriteNode);
            ExecuteReadWriteFunction(writeSetFeatureEnabled, FeatureSet.Dynadim.Enabled);
        }
    }

    /// <summary>
    /// Stores each received item into TempModel, keyed by the item name. Enabled, MidnightLine,
    /// MinDimLevel, TimeBased and Override all read row 0, so an empty reply table throws here.
    /// Unknown names are ignored.
    /// </summary>
    public override void HandleFeatureDataReceived(string featureName)
    {
        DataTable data = Script.GetData(featureName);

        if (featureName == FeatureSet.Dynadim.Enabled)
        {
            TempModel.FeatureEnabled = (bool)data.Rows[0][ColumnNameHelper.jt(28831)];
        }
        else if (featureName == FeatureSet.Dynadim.MidnightLine)
        {
            TempModel.MidnightOffset.Value = data.Rows[0].Field<int>(ColumnNameHelper.jt(30007));
        }
        else if (featureName == FeatureSet.Dynadim.MinDimLevel)
        {
            TempModel.MinDimLevel.Value = data.Rows[0].Field<int>(ColumnNameHelper.jt(30014));
        }
        else if (featureName == FeatureSet.Dynadim.Scenes)
        {
            // The script's table is copied and renamed before conversion, so the script's own
            // table is left unchanged.
            DataTable table = data.Copy();

            table.TableName = FeatureSet.Dynadim.Scenes;
            TempModel.Schedule.Copy(ConvertFeatureDataTableToSceneEditorData(table));
            // A scene row whose enabled flag is false marks the read as recoverably faulty. The
            // scenes are still loaded.
            RecoverableErrorDetectedDuringRead = !AreAllScenesEnabled(table);
            // When the device does not make time-based optional, TimeBased is never read on its
            // own, so it is recomputed here from the freshly loaded scenes.
            if (Model.TimeBasedType != DynadimTimeBased.Optional)
            {
                TempModel.InitTimeBasedValue();
            }

            // The scene count comes from a separate script table. It is applied only when that
            // table exists and has a row; otherwise the previous NumberOfScenes is kept.
            data = Script.GetData(FeatureSet.Dynadim.NumberOfScenes);
            if (data != null)
            {
                if (data.Rows.Count > 0)
                {
                    TempModel.NumberOfScenes = data.Rows[0].Field<int>(ColumnNameHelper.jt(28742));
                }
            }
        }
        else if (featureName == FeatureSet.Dynadim.TimeBased)
        {
            // Re-deriving after setting TimeBased keeps the dependent state consistent with the
            // new flag.
            TempModel.TimeBased.Value = data.Rows[0].Field<bool>(FeatureSet.Dynadim.TimeBased);
            TempModel.InitTimeBasedValue();
        }
        else if (featureName == FeatureSet.Dynadim.Override)
        {
            TempModel.OverrideEnabled.Value = data.Rows[0].Field<bool>(FeatureSet.Dynadim.Override);
        }
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Asks a FeatureConverter to bring the data to targetVersion; the caller then carries on with
    /// the same data object. An unsupported version and a conversion that throws each report a
    /// distinct error and return false.
    /// </summary>
    private bool DataConversionIfRequired(FeatureData data, int targetVersion)
    {
        IFeatureConversion conversion = new FeatureConverter();

        if (conversion.ConversionPossible(data, targetVersion))
        {
            List<string> warnings = new List<string>();
            try
            {
                conversion.ConvertData(data, targetVersion, warnings);

                return true;
            }
            catch (Exception)
            {
                InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, data.FeatureId), null);

                return false;
            }
        }
        else
        {
            InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_UnsupportedDataVersion, this.FeatureId, data.FeatureVersion), null);

            return false;
        }
    }

    /// <summary>
    /// Returns true without changes when loading Enabled is not allowed or not supported by the
    /// model. Otherwise it copies row 0's flag, or reports an error and returns false if the item
    /// is absent.
    /// </summary>
    private bool ReplaceEnabled(bool allow, FeatureData data, DynadimmerViewModelData tempModel)
    {
        if (!allow)
        {
            return true;
        }
        if (!base.Model.HasEnabled)
        {
            return true;
        }
        if (data.ItemData.ContainsKey(FeatureSet.Dynadim.Enabled))
        {
            FeatureItemData enableData = data.ItemData[FeatureSet.Dynadim.Enabled];
            tempModel.FeatureEnabled = (bool)enableData.FeatureData.Rows[0][FeatureSet.Dynadim.Enabled];
            return true;
        }

        this.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, this.FeatureId), null);

        return false;
    }

    /// <summary>
    /// Rejects data the device cannot hold. The time-based flag must agree with TimeBasedType: true
    /// is refused for Never, false is refused for Always, and Optional accepts either. The file
    /// must also not have more scene rows than MaxNumberOfScenes; for example, with a maximum of 8,
    /// a file of 9 rows is refused and 8 is accepted.
    /// </summary>
    private bool DataFitsDevice(FeatureData data, DynadimmerViewModelData tempModel)
    {
        bool timeBased = (bool)data.ItemData[FeatureSet.Dynadim.TimeBased].FeatureData.Rows[0][FeatureSet.Dynadim.TimeBased];
        if (timeBased && tempModel.TimeBasedType == DynadimTimeBased.Never ||
            !timeBased && tempModel.TimeBasedType == DynadimTimeBased.Always)
        {
            this.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, this.FeatureId), null);

            return false;
        }

        if (data.ItemData[FeatureSet.Dynadim.Scenes].FeatureData.Rows.Count > tempModel.MaxNumberOfScenes)
        {
            this.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, this.FeatureId), null);

            return false;
        }
        return true;
    }

    /// <summary>
    /// When allow is false, the clone keeps all of its current configuration values. Override is
    /// optional in the file: it is copied only when both the model supports it and the item is
    /// present.
    /// </summary>
    private void ReplaceValues(bool allow, FeatureData data, DynadimmerViewModelData tempModel)
    {
        if (allow)
        {
            FeatureItemData timeBasedData = data.ItemData[FeatureSet.Dynadim.TimeBased];
            tempModel.TimeBased.Value = (bool)timeBasedData.FeatureData.Rows[0][FeatureSet.Dynadim.TimeBased];

            FeatureGenerics.ViewModel.ContainerParameter<DynadimScene> tempScenes = ConvertFeatureDataTableToSceneEditorData(data.ItemData[FeatureSet.Dynadim.Scenes].FeatureData);
            tempModel.Schedule.Copy(tempScenes);

            tempModel.MidnightOffset.Value = (int)data.ItemData[FeatureSet.Dynadim.MidnightLine].FeatureData.Rows[0][FeatureSet.Dynadim.MidnightLine];

            if (tempModel.HasOverride && data.ItemData.ContainsKey(FeatureSet.Dynadim.Override))
            {
                FeatureItemData overrideData = data.ItemData[FeatureSet.Dynadim.Override];
                tempModel.OverrideEnabled.Value = (bool)overrideData.FeatureData.Rows[0][FeatureSet.Dynadim.Override];
            }
        }
    }

    /// <summary>
    /// The state is reset to Idle before any checks, so it changes even when nothing is sent. Only
    /// a SingleSpherical write node receives the level, which is converted to DALI arc power and
    /// narrowed to a byte.
    /// </summary>
    private void viewModel_DemoChanged(object sender, DemoEventArgs e)
    {
        this.State = ReadWriteStatus.Idle;
        if (WriteNode == null)
        {
            return;
        }
        if (WriteNode.Type != LuminaireType.SingleSpherical)
        {
            return;
        }
        var script = (DynadimmerScriptBase)Script;
        script.SetLightLevel((byte)Utility.Dali.LightLevelToArcPower(e.LightLevel), WriteNode);
    }

    /// <summary>
    /// Columns are filled positionally in the order hour, minute, fade time, dim level.
    /// ConvertFeatureDataTableToSceneEditorData reads the same column keys back, so both methods
    /// must change together.
    /// </summary>
    private DataTable ConvertSceneEditorDataToFeatureDataTable(DynadimmerViewModelData model)
    {
        DataTable data = new DataTable(FeatureSet.Dynadim.Scenes);

        data.Columns.Add(ColumnNameHelper.jt(29956), typeof(int));
        data.Columns.Add(ColumnNameHelper.jt(29966), typeof(int));
        data.Columns.Add(ColumnNameHelper.jt(29961), typeof(int));
        data.Columns.Add(ColumnNameHelper.jt(29973), typeof(int));
        foreach (DynadimScene scene in model.Schedule.Parameters)
        {
            data.Rows.Add(scene.Time.Value.Hour, scene.Time.Value.Minute, scene.FadeTime.Value, scene.DimLevel.Value);
        }

        return data;
    }

    /// <summary>
    /// Converts the schedule in order for the script. The constructor takes fade time and dim level
    /// before hour and minute, unlike the table layout.
    /// </summary>
    List<DynadimScriptScene> ConvertSceneEditorDataToScenes(DynadimmerViewModelData model)
    {
        List<DynadimScriptScene> scenes = new List<DynadimScriptScene>();
        foreach (DynadimScene editorScene in model.Schedule.Parameters)
        {
            scenes.Add(new DynadimScriptScene(editorScene.FadeTime.Value, editorScene.DimLevel.Value, editorScene.Time.Value.Hour, editorScene.Time.Value.Minute));
        }
        return scenes;
    }

    /// <summary>
    /// Starts from a clone of the view-model schedule with its scenes cleared, so container
    /// settings carry over while the scenes come only from the table.
    /// </summary>
    private FeatureGenerics.ViewModel.ContainerParameter<DynadimScene> ConvertFeatureDataTableToSceneEditorData(DataTable data)
    {
        var model = (DynadimmerViewModel)base.Model;

        FeatureGenerics.ViewModel.ContainerParameter<DynadimScene> tempScenes = (FeatureGenerics.ViewModel.ContainerParameter<DynadimScene>)model.Schedule.Clone();
        tempScenes.Parameters.Clear();

        foreach (DataRow scene in data.Rows)
        {
            DynadimScene dynadimScene = new DynadimScene();
            try
            {
                // Only the hour and minute are meaningful; the date part is fixed. An out-of-range
                // value such as hour 25 makes the DateTime constructor throw, and a non-int cell
                // makes the cast throw.
                dynadimScene.Time.Value = new DateTime(LookupTable.GetIntItem(5), 1, 1, (int)scene[ColumnNameHelper.jt(29956)], (int)scene[ColumnNameHelper.jt(29966)], 0);
            }
            catch (Exception)
            {
                //This is a protection against illegal values in the feature file.
                dynadimScene.Time.Value = new DateTime(LookupTable.GetIntItem(5), 1, LookupTable.GetIntItem(6), LookupTable.GetIntItem(6), LookupTable.GetIntItem(6), 0);
            }
            // Unlike the time, the dim level and fade time casts are not guarded, so a bad value
            // here propagates to the caller.
            dynadimScene.DimLevel.Value = (int)scene[ColumnNameHelper.jt(29973)];
            dynadimScene.FadeTime.Value = (int)scene[ColumnNameHelper.jt(29961)];
            tempScenes.Parameters.Add(dynadimScene);
        }

        return tempScenes;
    }

    /// <summary>
    /// ANDs the per-row enabled flag; an empty table yields true, and any false row yields false.
    /// </summary>
    private bool AreAllScenesEnabled(DataTable table)
    {
        bool allScenesEnabled = true;
        foreach (DataRow row in table.Rows)
        {
            allScenesEnabled &= (bool)row[ColumnNameHelper.jt(29982)];
        }

        return allScenesEnabled;
    }
    #endregion Private methods
}
