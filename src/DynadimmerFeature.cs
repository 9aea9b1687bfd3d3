using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayerInterface;
using FeatureDynadimmer;
using Utility;

/// <summary>
/// Dynadimmer Feature
/// </summary>
internal class DynadimmerFeature : DynadimmerScriptBase
{
    private int _numberOfScenes;
    private int _numberOfScenesRetrieved;

    /// <summary class="overloads">
    /// This is a constructor for the class. This constructor uses an ICommunicationManager parameter to communicate to a device on the network.
    /// </summary>
    /// <param name="commManager">The communications manager used to communicate to a device.</param>
    public DynadimmerFeature(CommLayer.ICommunicationManager commManager)
        : base(commManager)
    {
        // Create Data Tables for queued commands
        var enabledDataTable = new DataTable(Utility.FeatureSet.Dynadim.Enabled);

        enabledDataTable.Columns.Add(ColumnNameHelper.jt(28831), typeof(bool));
        FeatureData.Add(Utility.FeatureSet.Dynadim.Enabled, enabledDataTable);

        // Create Data Table for queued commands
        var midnightLineDataTable = new DataTable(Utility.FeatureSet.Dynadim.MidnightLine);

        midnightLineDataTable.Columns.Add(ColumnNameHelper.jt(30007), typeof(int));
        FeatureData.Add(Utility.FeatureSet.Dynadim.MidnightLine, midnightLineDataTable);
    }

    /// <summary>
    /// This method returns a list of the used memory banks by this feature.
    /// </summary>
    public override List<ushort> UsedMemoryBanks()
    {
        return new List<ushort> { (ushort)LookupTable.GetIntItem(95) };
    }

    /// <summary>
    /// This method queues reading the Dynadim Enabled state from a device.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    internal void QueueEnabledRead(NetworkLayout.NetworkNode node)
    {
        // Clears Feature Data of "FeatureData"
        FeatureData[FeatureSet.Dynadim.Enabled].Clear();

        // Queues ReadEnabledState method.
        QueueAction(() =>
        {
            // The read runs later from the queue. Its reply reaches ApplyEnabledState, which adds
            // the row.
            ReadEnabledState(node);
        },
        FeatureSet.Dynadim.Enabled,
        ReadWriteStatus.WriteGetNewSceneRead, node);
    }

    /// <summary>
    /// This method writes Dynadim Enabled data to a device in queue.
    /// </summary>
    /// <param name="enabled">The boolean value of whether to enable or disable the dynadimmer feature.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    internal void QueueEnabledWrite(bool enabled, NetworkLayout.NetworkNode node)
    {
        // Clears Feature Data of "FeatureData"
        FeatureData[FeatureSet.Dynadim.Enabled].Rows.Clear();

        // Queues WriteEnabledCommand method.
        QueueAction(() =>
        {
            WriteEnabledCommand(enabled, node);
        },
        FeatureSet.Dynadim.Enabled,
        ReadWriteStatus.WriteEnabled, node);
    }

    /// <summary>
    /// This method writes Dynadim scripting scene data to a device in queue.
    /// </summary>
    /// <param name="scenes">The list of dynadimmer scenes to be queued.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    public override void SetScenes(List<DynadimScriptScene> scenes, NetworkLayout.NetworkNode node, 
        int maxNumberOfScenes)
    {
        var actionList = new List<Action>();

        // Clear Rows
        FeatureData[FeatureSet.Dynadim.Scenes].Rows.Clear();

        // The clear command is the first action in the list, so it always runs before any scene
        // entry is written.
        actionList.Add(() =>
        {
            WriteSceneClear(node);
        });

        // Order the scenes to be sent so that certain features work.
        var sortedScenes = scenes.OrderBy(x => x.Hour).ThenBy(x => x.Minute).ToList();
        var index = 0;

        foreach (var scene in sortedScenes)
        {
            // Every scene is validated while the action list is still being built, so one invalid
            // scene throws before QueueActions runs and nothing is written. The scene rows have
            // already been cleared by then.
            ValidateScene(scene);

            // Copy the loop counter into a local so each queued action keeps its own scene number.
            // The actions run later, after the loop has finished.
            var sceneNumber = index;

            actionList.Add(() =>
            {
                SetScene(scene, sceneNumber, node, maxNumberOfScenes);
            });

            index++;
        }

        // Unused slots up to maxNumberOfScenes are filled with empty scenes. If scenes holds
        // maxNumberOfScenes or more entries, no padding is added and every scene is still queued.
        while (index < maxNumberOfScenes)
        {
            // A per-iteration copy for the same reason: a lambda that captured index directly
            // would see its final value.
            var sceneNumber = index;

            actionList.Add(() =>
            {
                // The constructor arguments are fade 0, dim level 0, then the marker value for
                // both hour and minute. The read side drops any scene whose hour or minute equals
                // this marker.
                var emptyScene = new DynadimScriptScene(0, 0, LookupTable.GetIntItem(101), LookupTable.GetIntItem(101));

                SetScene(emptyScene, sceneNumber, node, maxNumberOfScenes);
            });

            index++;
        }

        QueueActions(actionList, FeatureSet.Dynadim.Scenes, ReadWriteStatus.WriteEnabled, node);
    }

    /// <summary>
    /// This method writes Dynadim scripting scene data to a device.
    /// </summary>
    /// <param name="scene">The dynadimmer scene to be written.</param>
    /// <param name="sceneNumber">The scene number corresponding to the scene.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    public override void SetScene(DynadimScriptScene scene, int sceneNumber, NetworkLayout.NetworkNode node, 
        int maxNumberOfScenes)
    {
        var data = new byte[LookupTable.GetIntItem(14)];

        // Write data using the scene feature values.
        data[0] = (byte)((scene.Fade >> LookupTable.GetIntItem(13)) & LookupTable.GetIntItem(86));
        data[1] = (byte)(scene.Fade & LookupTable.GetIntItem(86));
        // The dim level is multiplied by the scale factor before it is split into a high byte and
        // a low byte. The read side divides by the same factor with integer division, so any
        // remainder is lost.
        data[LookupTable.GetIntItem(2)] = (byte)(((scene.DimLevel * LookupTable.GetIntItem(85)) >> LookupTable.GetIntItem(13)) & LookupTable.GetIntItem(86));
        data[LookupTable.GetIntItem(4)] = (byte)((scene.DimLevel * LookupTable.GetIntItem(85)) & LookupTable.GetIntItem(86));
        data[LookupTable.GetIntItem(3)] = (byte)(scene.Minute & LookupTable.GetIntItem(86));
        data[LookupTable.GetIntItem(11)] = (byte)(scene.Hour & LookupTable.GetIntItem(86));
        // The scene number is masked to one byte, so scene numbers wrap once they go past the
        // mask.
        data[LookupTable.GetIntItem(12)] = (byte)(sceneNumber & LookupTable.GetIntItem(86));

        WriteCommandEntry((ushort)LookupTable.GetIntItem(96), (byte)LookupTable.GetIntItem(97), data, node, true);
    }

    /// <summary>
    /// This method checks whether the scene written is acceptable per the settings allowed in the device. If the 
    /// scene does not meet the criteria, then an exception is thrown.
    /// </summary>
    /// <param name="scene">The dynadimmer scene to be queued.</param>
    /// <exception cref="ArgumentException">Argument Exception is thrown when the feature value is not within 
    /// acceptable values.</exception> 
    protected void ValidateScene(DynadimScriptScene scene)
    {
        // Checks if values are valid.

        // Fade amount condition.
        if (scene.Fade > LookupTable.GetIntItem(86) || scene.Fade < 0)
        {
            throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange,
                ColumnNameHelper.jt(28903), ColumnNameHelper.jt(28914)));
        }

        // Dim Level condition.
        if (scene.DimLevel > LookupTable.GetIntItem(85) || scene.DimLevel < 0)
        {
            throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange,
            ColumnNameHelper.jt(28920), ColumnNameHelper.jt(28825)));
        }

        // Hour Condition
        if (scene.Hour > LookupTable.GetIntItem(34) || scene.Hour < 0)
        {
            throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange,
            ColumnNameHelper.jt(28868), ColumnNameHelper.jt(28863)));
        }

        // Minute Condition
        if (scene.Minute > LookupTable.GetIntItem(77) || scene.Minute < 0)
        {
            throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange,
            ColumnNameHelper.jt(28879), ColumnNameHelper.jt(28811)));
        }
    }

    /// <summary>
    /// This method adds the dynadimmer enabled value to the feature data.
    /// </summary>
    /// <param name="enabled">A bool representing whether the dynadimmer feature is enabled.</param>
    protected void AddEnabledRow(bool enabled)
    {
        FeatureData[FeatureSet.Dynadim.Enabled].Rows.Add(new object[] { enabled });
    }

    /// <summary>
    /// This method queues reading the dynadim enabled value from the device.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected virtual void ReadEnabledState(NetworkLayout.NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(98), (byte)LookupTable.GetIntItem(11), 1, ApplyEnabledState, node);
    }

    /// <summary>
    /// This method queues data to retrieve the minimum dim level.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected override void ReadMinDimLevel(NetworkLayout.NetworkNode node)
    {
        ReadCommand(LookupTable.GetIntItem(94), message => ProcessMinDimLevelMessage(message, node), node);
    }

    /// <summary>
    /// This method queues data to retrieve the midnight line.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected override void ReadMidnightLine(NetworkLayout.NetworkNode node)
    {
        // The two bytes read here are decoded by ProcessMidnightLineMessage, with the high byte first.
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (byte)LookupTable.GetIntItem(3), (byte)LookupTable.GetIntItem(2), ProcessMidnightLineMessage, node);
    }

    /// <summary>
    /// This method queues data to retrieve the dynadim scene configuration.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected override void ReadTimeBased(NetworkLayout.NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (byte)LookupTable.GetIntItem(25), 1, ProcessTimeBasedMessage, node);
    }

    /// <summary>
    /// This method queues data to retrieve scene data.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    protected override void ReadScenes(NetworkLayout.NetworkNode node, int maxNumberOfScenes)
    {
        // Reset the collected scenes and both counters before a new read. ProcessSceneDataMessage
        // compares the counters to decide when the whole set has arrived.
        _scenes = new List<DynadimScriptScene>();
        _numberOfScenesRetrieved = 0;
        _numberOfScenes = 0;
        ReadSceneCount(node, maxNumberOfScenes);
    }

    /// <summary>
    /// This method queues data to write the dynadim enabled value.
    /// </summary>
    /// <param name="enabled">The boolean value of whether to enable or disable the dynadimmer feature.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected virtual void WriteEnabledCommand(bool enabled, NetworkLayout.NetworkNode node)
    {
        var data = new byte[LookupTable.GetIntItem(2)];

        data[1] = (byte)LookupTable.GetIntItem(4);
        // The flag byte is 1 for enabled and 0 for disabled. The second byte is a fixed value.
        data[0] = enabled ? (byte)1 : (byte)0;
        WriteCommandEntry((ushort)LookupTable.GetIntItem(96), 1, data, node, true);
    }

    /// <summary>
    /// This method queues data to write the dynadim's midnight line to a device.
    /// </summary>
    /// <param name="midnightLine">The hour marked at the start of the day.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected override void WriteMidnightLine(int midnightLine, NetworkLayout.NetworkNode node)
    {
        // MSB goes to the first byte
        var msb = (byte)((midnightLine >> LookupTable.GetIntItem(13)) & LookupTable.GetIntItem(86));

        // LSB goes to the second byte
        var lsb = (byte)midnightLine;
        var data = new byte[LookupTable.GetIntItem(2)];

        data[0] = msb;
        data[1] = lsb;

        WriteCommandEntry((ushort)LookupTable.GetIntItem(96), (byte)LookupTable.GetIntItem(99), data, node, true);
    }

    /// <summary>
    /// This method queues data to write the dynadim scene configuration.
    /// </summary>
    /// <param name="timeBased">The boolean value of whether the dynadim scene configuration should be time based or 
    /// sunlight adjusting.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected override void WriteTimeBased(bool timeBased, NetworkLayout.NetworkNode node)
    {
        // Check if timebased parameter is true. If true, write 1.
        var data = timeBased ? new byte[1] { 1 } : new byte[1];

        WriteCommandEntry((ushort)LookupTable.GetIntItem(96), (byte)LookupTable.GetIntItem(100), data, node, true);
    }

    /// <summary>
    /// This method retrieves the dynadim enabled value from the device message and sets it to feature data.
    /// </summary>
    /// <param name="message">The CommunicationMessage used to change values from the device.</param>
    protected virtual void ApplyEnabledState(CommunicationMessage message)
    {
        // Set dynadimmer feature value to device's values.
        AddEnabledRow((message.Data[0] & LookupTable.GetIntItem(13)) > 0);
    }

    /// <summary>
    /// This method retrieves the midnight line from the device message and sets it to feature data.
    /// </summary>
    /// <param name="message">The CommunicationMessage used to change values from the device.</param>
    protected override void ProcessMidnightLineMessage(CommunicationMessage message)
    {
        // The device sends the value high byte first. BitConverter follows the machine's byte
        // order, which is little-endian on the usual platforms, so the two bytes are swapped
        // before converting. For example, device bytes 0x01, 0x2C give 0x012C = 300.
        var midnightLineAsBytes = new byte[LookupTable.GetIntItem(2)];
        midnightLineAsBytes[0] = message.Data[1];
        midnightLineAsBytes[1] = message.Data[0];

        // Set midnight line to device's values.
        AddMidnightLineRow(BitConverter.ToInt16(midnightLineAsBytes, 0));
    }

    /// <summary>
    /// This method retrieves the dynadim scene configuration from the device message and sets it to feature data.
    /// </summary>
    /// <param name="message">The CommunicationMessage used to change values from the device.</param>
    protected override void ProcessTimeBasedMessage(CommunicationMessage message)
    {
        // Any nonzero byte counts as time-based.
        AddTimeBasedRow(Convert.ToBoolean(message.Data[0]));
    }

    /// <summary>
    /// This method reads one scene from the device message and adds it to the list of read scenes.
    /// </summary>
    /// <param name="message">The CommunicationMessage used to read values from the device.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    protected override void ProcessSceneDataMessage(CommunicationMessage message, int maxNumberOfScenes)
    {
        // Every reply is counted, including empty scenes that are not kept. This lets the count
        // reach _numberOfScenes even when some slots are empty.
        _numberOfScenesRetrieved++;

        // Convert the lsb and msb sent from the device and convert it to its actual value.
        var sceneNumber = message.Data[0];
        var hour = message.Data[1];
        var minute = message.Data[LookupTable.GetIntItem(2)];
        var fadeAmount = (message.Data[LookupTable.GetIntItem(11)] << LookupTable.GetIntItem(13)) + message.Data[LookupTable.GetIntItem(12)];
        var dimLevel = ((message.Data[LookupTable.GetIntItem(4)] << LookupTable.GetIntItem(13)) + message.Data[LookupTable.GetIntItem(3)]) / LookupTable.GetIntItem(85);

        // Empty scenes are not added.
        if (hour != LookupTable.GetIntItem(101) && minute != LookupTable.GetIntItem(101))
        {
            _scenes.Add(new DynadimScriptScene(fadeAmount, dimLevel, hour, minute, sceneNumber));
        }

        // Until the last expected reply arrives, scenes are only collected. When the device
        // reports zero scenes, no scene reads are queued, this point is never reached and no scene
        // rows are added.
        if (_numberOfScenesRetrieved != _numberOfScenes)
        {
            return;
        }

        // Sort read scenes by hour and minutes
        _scenes = _scenes.OrderBy(x => x.Hour).ThenBy(x => x.Minute).ToList();

        // Check whether the scene numbers follow the sorted order.
        var expectedIndex = 0;
        var inOrder = true;

        // The scene indices must run 0, 1, 2, … without gaps in time order. The first mismatch
        // marks the set as out of order.
        foreach (var scene in _scenes)
        {
            if (scene.SceneIndex != expectedIndex)
            {
                inOrder = false;
                break;
            }

            expectedIndex++;
        }

        AddSceneRows(_scenes, inOrder);
    }

    /// <summary>
    /// This method queues reading each scene from a node.
    /// </summary>
    /// <param name="message">The CommunicationMessage holding the number of scenes on the device.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    protected virtual void QueueSceneReads(CommunicationMessage message, NetworkLayout.NetworkNode node, 
        int maxNumberOfScenes)
    {
        // The scene count is a single byte, so at most 255 reads are queued. Each queued read is
        // identical. They go into the existing sub-queue so they run as part of the current scenes
        // operation.
        _numberOfScenes = message.Data[0];
        AddNumberOfScenesRow(_numberOfScenes);

        var actionList = new List<Action>();

        // Update read amount.
        for (var sceneIndex = 0; sceneIndex < _numberOfScenes; sceneIndex++)
        {
            actionList.Add(() =>
            {
                ReadSceneData(node, maxNumberOfScenes);
            });
        }

        QueueActionsToExistingSubQueue(actionList, FeatureSet.Dynadim.Scenes, ReadWriteStatus.WriteGetNewSceneRead, node);
    }

    /// <summary>
    /// This method sets the minimum dim level feature value to the value found on the device.
    /// </summary>
    /// <param name="message">The CommunicationMessage used to read minDimLevel values from the device.</param>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected override void ProcessMinDimLevelMessage(CommunicationMessage message, NetworkLayout.NetworkNode node)
    {
        // A failed command is read again from the memory bank.
        if ((int)message.Result != 1 && message.Type == MessageType.Command)
        {
            // Set Read/Write status to true.
            SetReadWriteStatus(true);

            // Queue min Dim level
            QueueActionsToExistingSubQueue(new List<Action>() { () =>
                {
                    ReadMinDimLevelBank(node);
                }
            }, FeatureSet.Dynadim.MinDimLevel, ReadWriteStatus.WriteGetNewSceneRead, node);

            // Return here so the failed reply's data is never added as a row.
            return;
        }

        int lightLevel = message.Data[0];

        // Only command replies carry arc power and are converted. A reply of any other type is
        // stored as read.
        if (message.Type == MessageType.Command)
        {
            // Convert arc power to feature value.
            lightLevel = Dali.ArcPowerToLightLevel(lightLevel);
        }

        AddMinDimLevelRow(lightLevel);
    }

    /// <summary>
    /// This method queues MinDimLevel information to read.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected virtual void ReadMinDimLevelBank(NetworkLayout.NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(102), (byte)LookupTable.GetIntItem(103), 1, message =>
        {
            ProcessMinDimLevelMessage(message, node);
        }, node);
    }

    /// <summary>
    /// This method queues reading the number of scenes.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    protected virtual void ReadSceneCount(NetworkLayout.NetworkNode node, int maxNumberOfScenes)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (byte)LookupTable.GetIntItem(14), 1, message =>
        {
            QueueSceneReads(message, node, maxNumberOfScenes);
        }, node);
    }

    /// <summary>
    /// This method queues scene information to read.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    /// <param name="maxNumberOfScenes">The maximum amount of scenes allowed to queue.</param>
    protected virtual void ReadSceneData(NetworkLayout.NetworkNode node, int maxNumberOfScenes)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (byte)LookupTable.GetIntItem(13), (byte)LookupTable.GetIntItem(14), message =>
        {
            ProcessSceneDataMessage(message, maxNumberOfScenes);
        }, node);
    }

    /// <summary>
    /// This method writes the command that precedes writing the scenes.
    /// </summary>
    /// <param name="node">The NetworkNode of the node to be queued.</param>
    protected void WriteSceneClear(NetworkLayout.NetworkNode node)
    {
        WriteCommandEntry((ushort)LookupTable.GetIntItem(96), (byte)LookupTable.GetIntItem(104), new byte[1], node, true);
    }
}
