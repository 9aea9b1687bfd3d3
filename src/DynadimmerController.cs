using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommLayer;
using NetworkLayout;
using CommLayerInterface;
using Utility;
using FeatureGenerics;
using FeatureDynadimmer;

internal class DynadimmerController : DynadimmerScriptBase
{
    private int _numberOfScenesRead;
    private readonly byte[] _sceneAddr = new byte[DynadimmerViewModelData.DEFAULT_MAX_NUMBER_OF_SCENES];

    internal DynadimmerController(ICommunicationManager commManager)
        : base(commManager)
    {
        for (int i = 0; i < _sceneAddr.Length; ++i)
        {
            _sceneAddr[i] = (byte)(FeatureList.DYNADIM_SCRIPT_SCENES_MEMORY_BANK_ADDR + i * FeatureList.DYNADIM_SCRIPT_SCENE_SIZE);
        }

        DataTable midnightLine = new DataTable(Utility.FeatureSet.DynadimLed.MidnightLine);
        midnightLine.Columns.Add(Utility.FeatureSet.DynadimLed.MidnightLine, typeof(int));
        FeatureData.Add(Utility.FeatureSet.DynadimLed.MidnightLine, midnightLine);

        DataTable overrideState = new DataTable(Utility.FeatureSet.DynadimLed.Override);
        overrideState.Columns.Add(Utility.FeatureSet.DynadimLed.Override, typeof(bool));
        FeatureData.Add(Utility.FeatureSet.DynadimLed.Override, overrideState);
    }

    #region Override state
    /// <summary> Read the manual override state </summary>
    /// <param name="node"></param>
    internal void QueueOverrideRead(NetworkLayout.NetworkNode node)
    {
        // The table is cleared before queueing so that only the row from this read is present when
        // the response is added.
        this.FeatureData[Utility.FeatureSet.DynadimLed.Override].Clear();
        this.QueueAction(() => this.ReadManualOverrideState(node)
            , Utility.FeatureSet.DynadimLed.Override
            , CommLayerInterface.ReadWriteStatus.Read
            , node);
    }

    /// <summary> Set the manual override state </summary>
    /// <param name="enabled"></param>
    /// <param name="node"></param>
    internal void QueueOverrideEnable(bool enabled, NetworkLayout.NetworkNode node)
    {
        // Cleared so that a later read of the override state is not mixed with earlier rows.
        this.FeatureData[Utility.FeatureSet.DynadimLed.Override].Clear();
        this.QueueAction(() => this.WriteManualOverrideState(enabled, node)
            , Utility.FeatureSet.DynadimLed.Override
            , CommLayerInterface.ReadWriteStatus.Write
            , node);
    }
    #endregion Override state

    #region Overrides
    /// <summary> Returns dynadimmer memory banks </summary>
    /// <returns></returns>
    public override List<UInt16> UsedMemoryBanks()
    {
        List<UInt16> memoryBanks = new List<UInt16>();

        // These are the three banks the feature touches. The override byte lives in the on/off
        // behaviour bank, so it needs no entry of its own.
        memoryBanks.Add((ushort)FeatureList.DYNADIM_SCRIPT_SCENES_MEMORY_BANK);
        memoryBanks.Add((ushort)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK);
        memoryBanks.Add((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK);

        return memoryBanks;
    }

    public override void SetScenes(List<DynadimScriptScene> scenes, NetworkLayout.NetworkNode node, int maxNumberOfScenes)
    {
        List<Action> actions = new List<Action>();
        // Scenes are sorted by time first, so the padding below repeats the latest scene and the
        // device always holds a time-ordered table.
        List<DynadimScriptScene> sortedScenes = scenes.OrderBy(x => x.Hour).ThenBy(x => x.Minute).ToList();

        // The slot number follows sorted order, not the caller's list order.
        int sceneIndex = 0;
        foreach (DynadimScriptScene scene in sortedScenes)
        {
            // All checks run before anything is queued, so an out-of-range scene throws and
            // nothing is written to the node.
            if (scene.Hour < 0 || scene.Hour > 23)
            {
                throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange, "Scene Hour", "[0,23]"));
            }
            else if (scene.Minute < 0 || scene.Minute > 59)
            {
                throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange, "Scene Minute", "[0,59]"));
            }
            else if (scene.DimLevel < 0 || scene.DimLevel > 100)
            {
                throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange, "Scene DimLevel", "[0,100]"));
            }
            DynadimScriptScene sceneToWrite = scene;
            // Converts percent to the device scale 0..254, for example 50 % becomes round(127.0) =
            // 127 and 100 % becomes 254. ProcessSceneDataMessage applies the inverse.
            sceneToWrite.DimLevel = (int)Math.Round((scene.DimLevel * 254.0f) / 100.0f);
            // Copied per iteration so each closure gets its own slot number. Capturing sceneIndex
            // would give every action its final value.
            int sceneNumber = sceneIndex;

            // Use a closure to feed the correct variables to SetScene
            Action sceneWriteAction = new Action(
                () => SetScene(sceneToWrite, sceneNumber, node, maxNumberOfScenes));

            actions.Add(sceneWriteAction);
            ++sceneIndex;
        }

        // Fill the remaining scene slots with the last scene
        while (sceneIndex < maxNumberOfScenes)
        {
            // With an empty scene list and maxNumberOfScenes above zero, Last() throws
            // InvalidOperationException before anything is queued.
            DynadimScriptScene sceneToWrite = sortedScenes.Last();
            int sceneNumber = sceneIndex;

            // Use a closure to feed the correct variables to SetScene
            Action sceneWriteAction = new Action(
                () => SetScene(sceneToWrite, sceneNumber, node, maxNumberOfScenes));

            actions.Add(sceneWriteAction);
            ++sceneIndex;
        }

        // The actions are queued together in slot order. WriteScene depends on that order to
        // unlock at slot 0 and lock at the last slot.
        QueueActions(actions, Utility.FeatureSet.DynadimLed.Scenes, CommLayerInterface.ReadWriteStatus.Write, node);
    }

    #endregion Overrides

    #region Abstracts
    /// <summary>
    /// Read the minimum dim level
    /// </summary>
    /// <param name="node"></param>
    protected override void ReadMinDimLevel(NetworkNode node)
    {
        // Response handler will do the actual work of processing the response
        this.ReadCommand(
            (ushort)FeatureList.DYNADIM_SCRIPT_QUERY_MIN_DIM_LEVEL,
            (message) => this.ProcessMinDimLevelMessage(message, node),
            node);
    }

    /// <summary> Read the midnight line from the device </summary>
    /// <param name="node"></param>
    protected override void ReadMidnightLine(NetworkNode node)
    {
        this.ReadMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK,
                          (byte)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK_ADDR,
                          (byte)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_SIZE,
                          (message) => this.ProcessMidnightLineMessage(message),
                          node);
    }

    /// <summary> Read the ON and OFF behaviour from the device </summary>
    /// <param name="node"></param>
    protected override void ReadTimeBased(NetworkNode node)
    {
        this.ReadMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK,
                          (byte)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK_ADDR,
                          (byte)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_SIZE,
                          (message) => this.ProcessTimeBasedMessage(message),
                          node);
    }

    /// <summary> Read the scene configuration from the device </summary>
    /// <param name="node"></param>
    /// <param name="maxNumberOfScenes"></param>
    protected override void ReadScenes(NetworkNode node, int maxNumberOfScenes)
    {
        // The counter and list are reset before any read is issued, because the responses for this
        // batch add to them.
        this._numberOfScenesRead = 0;
        _scenes = new List<DynadimScriptScene>();

        // One read per slot. Every response goes to ProcessSceneDataMessage, which counts them
        // until maxNumberOfScenes arrive.
        for (int i = 0; i < maxNumberOfScenes; ++i)
        {
            this.ReadMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_SCENES_MEMORY_BANK,
                                _sceneAddr[i],
                                (byte)FeatureList.DYNADIM_SCRIPT_SCENE_SIZE,
                                (message) => ProcessSceneDataMessage(message, maxNumberOfScenes),
                                node);
        }
    }

    /// <summary> Write the midnight line </summary>
    /// <param name="midnightLine"></param>
    /// <param name="node"></param>
    protected override void WriteMidnightLine(int midnightLine, NetworkNode node)
    {
        // The value is stored high byte first, for example 300 is written as 0x01, 0x2C.
        byte upperByte = (byte)((midnightLine >> 8) & 0xFF);
        byte lowerByte = (byte)(midnightLine & 0xFF);
        byte[] data = new byte[] { upperByte, lowerByte };

        // Every write is wrapped in unlock, write and lock, in that order. The bank stays locked
        // between transfers.
        this.UnlockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK, node);
        this.WriteMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK, (byte)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK_ADDR, data, node);
        this.LockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK, node);
    }

    /// <summary> Write the ON and OFF behaviour </summary>
    /// <param name="timeBased"></param>
    /// <param name="node"></param>
    protected override void WriteTimeBased(bool timeBased, NetworkNode node)
    {
        byte[] data = new byte[FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_SIZE];
        // Time-based switching is stored as 0x01, and anything else reads back as off in
        // ProcessTimeBasedMessage.
        data[0] = (byte)(timeBased ? 0x01 : 0x00);

        this.UnlockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK, node);
        this.WriteMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK, (byte)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK_ADDR, data, node);
        this.LockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK, node);
    }

    /// <summary> Write a single scene </summary>
    public override void SetScene(DynadimScriptScene scene,
        int sceneNumber, NetworkNode node, int maxNumberOfScenes)
    {
        byte sceneHour = (byte)scene.Hour,
             sceneMinutes = (byte)scene.Minute,
             sceneDimLevel = (byte)scene.DimLevel;
        // Only the first three bytes carry data (hour, minute, level). The fourth byte stays zero.
        byte[] data = new byte[FeatureList.DYNADIM_SCRIPT_SCENE_SIZE];
        data[0] = sceneHour;
        data[1] = sceneMinutes;
        data[2] = sceneDimLevel;

        // Only trigger unlock at the first scene we start to program
        // in case we supply multiple scenes
        if (sceneNumber == 0)
        {
            this.UnlockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_SCENES_MEMORY_BANK, node);
        }
        // _sceneAddr maps a slot number to its byte address in the scenes bank.
        this.WriteMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_SCENES_MEMORY_BANK, this._sceneAddr[sceneNumber], data, node);

        // Only lock the last scene we actually program
        // in case we supply multiple sccenes
        if (sceneNumber == maxNumberOfScenes - 1)
        {
            this.LockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_SCENES_MEMORY_BANK, node);
        }
    }

    /// <summary> Handle the minimum dim level response </summary>
    protected override void ProcessMinDimLevelMessage(CommunicationMessage message, NetworkNode node)
    {
        AddMinDimLevelRow(message.Data[0]);
    }

    /// <summary> Handle the midnight line response </summary>
    protected override void ProcessMidnightLineMessage(CommunicationMessage message)
    {
        // The bytes are swapped because the device sends high byte first and BitConverter reads in
        // machine order (little-endian here). For example 0x01, 0x2C gives 300.
        byte[] midnightLine = new byte[] { message.Data[1], message.Data[0] };
        this.AddMidnightLineRow(BitConverter.ToInt16(midnightLine, 0));
    }

    /// <summary> Handle the ON and OFF behaviour response </summary>
    protected override void ProcessTimeBasedMessage(CommunicationMessage message)
    {
        this.AddTimeBasedRow(message.Data[0] == 0x01);
    }

    /// <summary> Handle a scene response </summary>
    protected override void ProcessSceneDataMessage(CommunicationMessage message, int maxNumberOfScenes)
    {
        // Inverse of the write scaling, for example 127 / 2.54 = 50 %.
        int sceneDimLevel = (int)Math.Round(message.Data[2] / 2.54f);

        byte sceneHour, sceneMinute;

        sceneHour = message.Data[0];
        sceneMinute = message.Data[1];

        // The first response is always kept. Later ones are only kept if they differ from the
        // previous scene.
        if (_numberOfScenesRead == 0)
        {
            _scenes.Add(new DynadimScriptScene(
                0, sceneDimLevel, sceneHour, sceneMinute));
        }
        else
        {
            DynadimScriptScene scene = new DynadimScriptScene(
                0, sceneDimLevel, sceneHour, sceneMinute);

            // Check that it does not repeat the previous scene
            if (!_scenes[_scenes.Count - 1].Equals(scene))
            {
                _scenes.Add(scene);
            }
        }

        // Counted even when the scene is dropped as a repeat, so completion still fires after
        // every slot has answered.
        ++_numberOfScenesRead;

        // This was the last scene, send data to DeviceLayer
        if (_numberOfScenesRead == maxNumberOfScenes)
        {
            // Rows are only reported once all slots are in, so a partial table is never shown.
            AddSceneRows(_scenes, true);
        }

    }
    #endregion Abstracts
    private void ReadManualOverrideState(NetworkLayout.NetworkNode node)
    {
        // Send request to get manual override state
        // Response handler will do the actual work of processing the response
        this.ReadMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK,
                            (byte)FeatureList.DYNADIM_OVERRIDE_MEMORY_BANK_ADDR,
                            (byte)FeatureList.DYNADIM_OVERRIDE_MEMORY_BANK_SIZE,
                            (message) => this.ReceiveManualOverrideStateResponse(message),
                            node);
    }
    private void WriteManualOverrideState(bool enabled, NetworkLayout.NetworkNode node)
    {
        // Convert bool into byte and send request
        byte[] data = new byte[FeatureList.DYNADIM_OVERRIDE_MEMORY_BANK_SIZE];
        // The override byte is inverted: enabled is stored as 0x00 and disabled as 0x01.
        // ReceiveManualOverrideStateResponse reads it with the same mapping.
        data[0] = (byte)(enabled ? 0x00 : 0x01);

        this.UnlockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK, node);
        this.WriteMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK, (byte)FeatureList.DYNADIM_OVERRIDE_MEMORY_BANK_ADDR, data, node);
        this.LockMemoryBank((ushort)FeatureList.DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK, node);
    }
    private void ReceiveManualOverrideStateResponse(CommunicationMessage message)
    {
        // 0x00 means enabled, which matches WriteManualOverrideState. Any other value reads as
        // disabled.
        bool enabled = message.Data[0] == 0x00;

        AddManualOverrideStateRow(enabled);
    }
    private void AddManualOverrideStateRow(bool enabled)
    {
        // NOTE: Possible issue because responses are received async, but wil end up here in one at a time order.
        // If two responses are received and we don't clear, we lose the info about which response was for this node
        DataRowCollection tableData = FeatureData[Utility.FeatureSet.DynadimLed.Override].Rows;

        // Each response adds one row. The callers clear the table beforehand so it holds a single
        // result.
        tableData.Add(new object[] { enabled });
    }
}
