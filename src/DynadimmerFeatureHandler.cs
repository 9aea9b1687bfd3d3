/*
 * Moves dynadimmer settings between a view-model, device requests and file data tables.
 * ReadConfiguration and WriteConfiguration queue controller calls through
 * ExecuteReadWriteFunction, each tagged with a FeatureSet.DynadimLed name.
 * HandleFeatureDataReceived later fetches the table stored under that name and fills TempModel,
 * while writes and file export read from Model. GetFeatureData turns Model into four tables, and
 * SetFeatureData parses the same four keys back into a validated clone of Model. A demo event from
 * the view-model sends a converted light level straight to the write node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayerInterface;
using DeviceLayerInterface;
using FeatureDynadimmer;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using Utility;

/// <summary>
/// Serves both device access (through the base class) and file saving and loading (through
/// IFileDataHandler) for one view-model.
/// </summary>
internal class DynadimmerFeatureHandler : FeatureDataHandlerBase, IFileDataHandler
{
    /// <summary>
    /// The event subscription ties this handler to the view-model for as long as the view-model
    /// raises DemoPowerLevelChanged.
    /// </summary>
    public DynadimmerFeatureHandler(DynadimmerViewModel viewModel)
        : base(viewModel, new FeatureSet.DynadimLed())
    {
        // To serve demo mode
        viewModel.DemoPowerLevelChanged += ChangeLightLevel;
    }

    /// <summary>
    /// Refer to base handler of this class
    /// </summary>
    public bool IsDataValidForSaving()
        => Model.IsValid;

    /// <summary>
    /// Casts the base Model, the state that writes and file export read from; the cast throws if
    /// the base holds any other model type.
    /// </summary>
    private DynadimmerViewModelData MODEL
        => (DynadimmerViewModelData)Model;

    /// <summary>
    /// Casts the base TempModel, which device responses are parsed into rather than the live Model.
    /// </summary>
    private DynadimmerViewModelData DataModel
        => (DynadimmerViewModelData)TempModel;

    /// <summary>
    /// Refer to base handler of this class
    /// </summary>
    public FeatureData GetFeatureData(bool allowSaving)
    {
        // Created up front so that the invalid and non-saving paths still return an object
        // carrying the id and version, just with no items.
        var dynadimData = new FeatureData(FeatureId, Model.FeatureIdExtension, Model.FeatureVersion);

        if (!MODEL.IsValid)
        {
            var message = string.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, FeatureId);
            InvokeErrorMessage(message, null);
            return dynadimData;
        }

        // The four keys added below are exactly the ones SetFeatureData requires, so output of
        // GetFeatureData(true) can be loaded back.
        if (allowSaving)
        {
            // Update schedule values to a table
            var scheduleData = GetTimeCommandTable(MODEL.Schedule);

            // Update Time based flag value
            var timeBasedData = GetTimeBasedTable();

            // Update Midnight offset value
            var midnightOffsetData = GetMidnightLineTable();

            // Update Override enabled value
            var overrideEnabledData = GetOverrideTable();

            // Add all available details
            {
                // Schedule
                dynadimData.ItemData.Add(FeatureSet.DynadimLed.Scenes, new FeatureItemData { ItemName = FeatureSet.DynadimLed.Scenes, FeatureData = scheduleData});

                // TimeBased 
                dynadimData.ItemData.Add(FeatureSet.DynadimLed.TimeBased, new FeatureItemData { ItemName = FeatureSet.DynadimLed.TimeBased, FeatureData = timeBasedData});

                // Midnight Line offset
                dynadimData.ItemData.Add(FeatureSet.DynadimLed.MidnightLine, new FeatureItemData { ItemName = FeatureSet.DynadimLed.MidnightLine, FeatureData = midnightOffsetData });

                //OverrideEnabled
                dynadimData.ItemData.Add(FeatureSet.DynadimLed.Override, new FeatureItemData { ItemName = FeatureSet.DynadimLed.Override, FeatureData = overrideEnabledData });
            }
        }
        return dynadimData;
    }

    /// <summary>
    /// Refer to base handler of this class
    /// </summary>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        // Ensure there is feature data are available
        if (!data.ItemData.ContainsKey(FeatureSet.DynadimLed.Override) ||
            !data.ItemData.ContainsKey(FeatureSet.DynadimLed.TimeBased) ||
            !data.ItemData.ContainsKey(FeatureSet.DynadimLed.Scenes) ||
            !data.ItemData.ContainsKey(FeatureSet.DynadimLed.MidnightLine))
        {
            // All four keys are required even when allowLoadingConfiguration is false, because the
            // check runs before that flag is looked at.
            var message = string.Format(FeatureGenericStrings.DataHandler_Error_WhileLoadingFeatureValues, FeatureId);
            InvokeErrorMessage(message, null);
            return null;
        }

        // Parsing goes into a clone, so the live Model is left unchanged until the caller adopts
        // the returned object.
        var model = (DynadimmerViewModelData)MODEL.Clone();

        if (allowLoadingConfiguration)
        {
            // Setup Midnight offset value
            PopulateToMidnightLine(data.ItemData[FeatureSet.DynadimLed.MidnightLine].FeatureData, model);

            // Setup Scenes
            PopulateToTimeCommandTable(
                data.ItemData[FeatureSet.DynadimLed.Scenes].FeatureData, model);

            // Setup Time based flag
            PopulateToTimeBasedTable(
                data.ItemData[FeatureSet.DynadimLed.TimeBased].FeatureData,
                model);

            // Setup Override enabled value
            PopulateToOverrideTable(data.ItemData[FeatureSet.DynadimLed.Override].FeatureData, model);
        }
        
        // Revalidate final model
        model.Validate();

        return model;
    }

    // Description from base, refer that
    public override void ReadConfiguration()
    {
        // Each request below names the feature whose response HandleFeatureDataReceived will
        // dispatch on.
        var dynadimScript = (DynadimmerController)Script;

        // Read Min dim Arc then Convert Arc power to 0 - 100, and set the value only in model
        ExecuteReadWriteFunction(() => { dynadimScript.RequestMinDimLevel(ReadNode); }, FeatureSet.DynadimLed.MinDimLevel);

        // Read Configuration of time based scenes
        ExecuteReadWriteFunction(() => { dynadimScript.RequestScenes(ReadNode, MODEL.MaxNumberOfScenes); }, FeatureSet.DynadimLed.Scenes);

        // TimeBased and Override are only requested when the model says the hardware has them;
        // HandleFeatureDataReceived covers the missing TimeBased response from its Scenes branch.
        ExecuteReadWriteFunction(() => { dynadimScript.RequestMidnightLine(ReadNode); }, FeatureSet.DynadimLed.MidnightLine);

        //Read time based flag
        if (MODEL.TimeBasedType == DynadimTimeBased.Hardware)
        {
            ExecuteReadWriteFunction(() => { dynadimScript.RequestTimeBased(ReadNode); }, FeatureSet.DynadimLed.TimeBased);
        }
            
        // Queue a read of the override state
        if (MODEL.HasOverride)
        {
            ExecuteReadWriteFunction(() => { dynadimScript.QueueOverrideRead(ReadNode); }, FeatureSet.DynadimLed.Override);
        }
    }

    // Description from base, refer that
    public override void WriteConfiguration()
    {
        var dynadimScript = (DynadimmerController)Script;

        // Populate scene values
        var scenes = new List<DynadimScriptScene>();
        // Scenes are converted before queuing; only hour, minute and dim level are sent, so any
        // extra day added while reading is dropped here.
        foreach (var scene in MODEL.Schedule.Parameters)
        {
            scenes.Add(new DynadimScriptScene(0, scene.DimLevel.Value, scene.Time.Value.Hour, scene.Time.Value.Minute));
        }

        // MidnightOffset is read inside the lambda, so it takes the value current when the queued
        // call runs, unlike timeBased and overrideState, which are copied into locals first.
        ExecuteReadWriteFunction(() => { dynadimScript.SetMidnightLine(MODEL.MidnightOffset.Value, WriteNode); }, FeatureSet.DynadimLed.MidnightLine);

        ExecuteReadWriteFunction(() => { dynadimScript.SetScenes(scenes, WriteNode, MODEL.MaxNumberOfScenes); }, FeatureSet.DynadimLed.Scenes);
            
        // Issue time based flag only if its hardware type is tbi
        if (MODEL.TimeBasedType == DynadimTimeBased.Hardware)
        {
            var timeBased = MODEL.TimeBased.Value;
            ExecuteReadWriteFunction(() => { dynadimScript.SetTimeBased(timeBased, WriteNode); }, FeatureSet.DynadimLed.TimeBased);
        }

        // Issue Override only if its supported
        if (MODEL.HasOverride)
        {
            var overrideState = MODEL.OverrideEnabled.Value;
            ExecuteReadWriteFunction(() => { dynadimScript.QueueOverrideEnable(overrideState, WriteNode); }, FeatureSet.DynadimLed.Override);
        }
    }

    // Description from base, refer that
    public override void HandleFeatureDataReceived(string featureName)
    {
        // The table returned here is the one the controller stored under the same feature name
        // used when the request was queued.
        var data = Script.GetData(featureName);

        // Exactly one branch handles each name; a name matching none of them is ignored.
        if (featureName == FeatureSet.DynadimLed.MinDimLevel)
        {
            // Response containing the minimum arc power
            // which needs to be converted to a percentage
            PopulateMinimumBrightness(data, DataModel);
            return;
        }

        if (featureName == FeatureSet.DynadimLed.MidnightLine)
        {
            PopulateToMidnightLine(data, DataModel);
            return;
        }

        // When the hardware has no time-based flag, no TimeBased response will ever arrive, so its
        // derived value is initialised here after the scenes are known.
        if (featureName == FeatureSet.DynadimLed.Scenes)
        {
            PopulateToTimeCommandTable(data, DataModel);
            if (MODEL.TimeBasedType != DynadimTimeBased.Hardware)
            {
                DataModel.InitTimeBasedValue();
            }
            return;
        }

        if (featureName == FeatureSet.DynadimLed.TimeBased)
        {
            // InitTimeBasedValue runs again after PopulateToTimeBasedTable has called it, but only
            // when that method found the column.
            PopulateToTimeBasedTable(data, DataModel);
            DataModel.InitTimeBasedValue();

            return;
        }

        if (featureName == FeatureSet.DynadimLed.Override)
        {
            PopulateToOverrideTable(data, DataModel);
            return;
        }

    }

    private void ChangeLightLevel(object sender, DemoEventArgs e)
    {
        // The state is set to success before the node check, so a demo change reports success even
        // when nothing is sent.
        State = ReadWriteStatus.Success;

        // A null WriteNode yields null from the conditional access, which is not NIGHTLIGHT, so
        // the method returns without sending.
        if (WriteNode?.Type != NodeType.NIGHTLIGHT)
            return;

        var script = (DynadimmerController)Script;
        // The 0 to 100 light level becomes a DALI arc power and is narrowed to a byte for the
        // controller.
        script.SetLightLevel((byte)Dali.LightLevelToArcPower(e.LightLevel), WriteNode);
    }

    #region METHODS TO CONVERT DATA TABLE TO MODEL

    private void PopulateToMidnightLine(DataTable data, DynadimmerViewModelData model)
    {
        var rowCount = data.Rows.Count;
        // The loop body runs at most once because of the break, acting as a check that the table
        // has exactly one row; empty or multi-row tables leave the model unchanged.
        while (rowCount == 1)
        {
            if (data.Columns.Contains(FeatureSet.DynadimLed.MidnightLine))
            {
                model.MidnightOffset.Value = (int) data.Rows[0][FeatureSet.DynadimLed.MidnightLine];
            }
            break;
        }
    }

    private void PopulateMinimumBrightness(DataTable data, DynadimmerViewModelData model)
    {
        var rowCount = data.Rows.Count;
        // As with the other single-row readers, nothing is changed unless there is exactly one row
        // and the expected column exists.
        while (rowCount == 1 &&
               data.Columns.Contains(ColumnNameHelper.jt(30014)))
        {
            var value = (int) data.Rows[0][ColumnNameHelper.jt(30014)];
            // The device reports arc power, so it is converted back to the light-level scale the
            // model stores.
            model.MinDimLevel.Value = Dali.ArcPowerToLightLevel(value);
            break;
        }
    }

    /// <summary>
    /// Reads a data table into the schedule
    /// Scene name            Datatype
    /// --------------------------------
    /// Hour                  int
    /// Minute                int
    /// DimLevel              int
    /// </summary>
    private void PopulateToTimeCommandTable(DataTable data, DynadimmerViewModelData model)
    {
        // The schedule is cloned from Model, not from the target model, and emptied, so only its
        // container settings carry over while every scene comes from the table.
        var newSchedule = (ContainerParameter<DynadimScene>)MODEL.Schedule.Clone();
        {
            // Clear the contents of old schedule
            newSchedule.Parameters.Clear();
        }

        foreach (DataRow row in data.Rows)
        {
            var scene = new DynadimScene();
            {
                try
                {
                    // An hour or minute outside DateTime's range throws, and the catch below sets
                    // the scene to midnight on the first day.
                    scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, (int)row[ColumnNameHelper.jt(29956)], (int)row[ColumnNameHelper.jt(29966)], 0);

                    // Example: a row with hour 2 and minute 30 becomes 02:30 on day two, later
                    // than a 22:00 scene on day one.
                    if (Enumerable.Range(0,7).Contains((int)row[ColumnNameHelper.jt(29956)]))
                    {
                        // Hours 0 to 6 belong to the next day, so they sort after the evening
                        // scenes.
                        scene.Time.Value = scene.Time.Value.AddDays(1);
                    }
                }
                catch (Exception)
                {
                        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, 0, 0, 0);
                }

                // The dim level is read outside the try, so a failure here is not caught by the
                // fallback above.
                scene.DimLevel.Value = (int)row[ColumnNameHelper.jt(29973)];
                scene.FadeTime.Value = 0;
            }
            newSchedule.Parameters.Add(scene);
        }

        // Copy replaces the target schedule's contents, so scenes in the target before the call
        // are not kept.
        model.Schedule.Copy(newSchedule);
    }

    private void PopulateToTimeBasedTable(DataTable data, DynadimmerViewModelData model)
    {
        var rowCount = data.Rows.Count;
        while (rowCount == 1)
        {
            if (data.Columns.Contains(FeatureSet.DynadimLed.TimeBased))
            {
                // The cell must hold a boolean, matching the column type GetTimeBasedTable writes.
                model.TimeBased.Value = (bool)data.Rows[0][FeatureSet.DynadimLed.TimeBased];
                model.InitTimeBasedValue();
            }
            break;
        }
    }

    private void PopulateToOverrideTable(DataTable data, DynadimmerViewModelData model)
    {
        var rowCount = data.Rows.Count;
        while (rowCount == 1)
        {
            if (data.Columns.Contains(FeatureSet.DynadimLed.Override))
            {
                model.OverrideEnabled.Value = (bool) data.Rows[0][FeatureSet.DynadimLed.Override];
            }
            break;
        }
    }
    #endregion


    #region METHODS TO CONVERT MODEL TO DATA TABLE

    /// <summary>
    /// Produces a one-column, one-row table whose column name matches what PopulateToMidnightLine
    /// looks for.
    /// </summary>
    private DataTable GetMidnightLineTable()
    {
        var data = new DataTable();
        {
            data.Columns.Add(FeatureSet.DynadimLed.MidnightLine, typeof(int));
            data.Rows.Add(MODEL.MidnightOffset.Value);
        }
        return data;
    }

    /// <summary>
    /// Written unconditionally, even when the model has no override, so the Override key is always
    /// present for SetFeatureData.
    /// </summary>
    private DataTable GetOverrideTable()
    {
        var data = new DataTable();
        {
            data.Columns.Add(FeatureSet.DynadimLed.Override, typeof(bool));
            data.Rows.Add(MODEL.OverrideEnabled.Value);
        }
        return data;
    }

    /// <summary>
    /// Returns a data table
    /// Scene name            Datatype
    /// --------------------------------
    /// TimedBase             boolean
    /// </summary>
    private DataTable GetTimeBasedTable()
    {
        var data = new DataTable();
            {
                data.Columns.Add(FeatureSet.DynadimLed.TimeBased, typeof (bool));
                data.Rows.Add(MODEL.TimeBased.Value);
            }
        return data;
    }

    /// <summary>
    /// Returns a data table
    /// Scene name            Datatype
    /// --------------------------------
    /// Hour                  int
    /// Minute                int
    /// DimLevel              int
    /// </summary>
    private DataTable GetTimeCommandTable(ContainerParameter<DynadimScene> schedule)
    {
        // Form the data table
        var data = new DataTable(FeatureSet.DynadimLed.Scenes);
        {
            data.Columns.Add(ColumnNameHelper.jt(29956), typeof(int));
            data.Columns.Add(ColumnNameHelper.jt(29966), typeof(int));
            data.Columns.Add(ColumnNameHelper.jt(29973), typeof(int));

            // One row per scene in schedule order, using the same three column names
            // PopulateToTimeCommandTable reads, so a saved schedule round-trips apart from the day
            // offset.
            foreach (var scene in schedule.Parameters)
            {
                data.Rows.Add(scene.Time.Value.Hour, scene.Time.Value.Minute, scene.DimLevel.Value);
            }
        }
        return data;
    }

    #endregion
}
