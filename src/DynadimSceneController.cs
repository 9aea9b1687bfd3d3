using System;
using System.Collections.Generic;
using System.Linq;

using Utility;

using NetworkLayout;

using CommLayerInterface;

using FeatureDynadimmer;

internal class DynadimSceneController : OverrideController
{
    internal DynadimSceneController(CommLayer.ICommunicationManager commManager) : base(commManager) { }
    protected int SceneCount { get; set; }

    private bool _timeBasedBuffer;
    private bool _overrideModeBuffer;

    #region Update In-Store Data

    #region Update By Value
    /// <summary>
    /// Writes a single scene and its configuration data to the node's memory.
    /// </summary>        
    /// <param name="scene"></param>
    /// <param name="sceneNumber"></param>
    /// <param name="node"></param>
    /// <param name="maxNumberOfScenes"></param>
    public override void SetScene(DynadimScriptScene scene, int sceneNumber, NetworkNode node, int maxNumberOfScenes)
    {
        Byte[] sceneBuffer = new Byte[LookupTable.GetIntItem(11)];
        // Each scene occupies a fixed-size slot after a base address. The Byte cast wraps if the
        // computed address exceeds 255.
        Byte memoryAddr = (Byte)(LookupTable.GetIntItem(17) + (sceneNumber * LookupTable.GetIntItem(11)));

        sceneBuffer[LookupTable.GetIntItem(1)] = (Byte)(scene.Hour & LookupTable.GetIntItem(86));
        sceneBuffer[LookupTable.GetIntItem(0)] = (Byte)(scene.Minute & LookupTable.GetIntItem(86));
        sceneBuffer[LookupTable.GetIntItem(2)] = (Byte)(scene.DimLevel & LookupTable.GetIntItem(86));
        sceneBuffer[LookupTable.GetIntItem(3)] = (Byte)(scene.Fade & LookupTable.GetIntItem(86));
        // The fade value is split across two bytes, low part then shifted high part, so fades
        // wider than one byte survive the round trip.
        sceneBuffer[LookupTable.GetIntItem(4)] = (Byte)((scene.Fade >> LookupTable.GetIntItem(13)) & LookupTable.GetIntItem(86));

        // This method does not unlock or lock the bank itself. Callers must do that around it.
        WriteMemoryBank((ushort)LookupTable.GetIntItem(95), memoryAddr, sceneBuffer, node);
    }

    /// <summary>
    /// Queues the write of the given scenes to the node.
    /// </summary>
    /// <param name="scenes"></param>
    /// <param name="node"></param>
    /// <param name="maxNumberOfScenes"></param>
    public override void SetScenes(List<DynadimScriptScene> scenes, NetworkNode node, int maxNumberOfScenes)
    {
        QueueAction(() => WriteCommissioningScenes(scenes, node, maxNumberOfScenes), Utility.FeatureSet.Dynadim.Scenes, ReadWriteStatus.Write, node);
    }
    #endregion

    #region Update By Action
    /// <summary>
    /// Queues a read of the flags followed by a write of the global "time-based" value.
    /// </summary>
    /// <param name="timeBased"></param>
    /// <param name="node"></param>
    public override void SetTimeBased(bool timeBased, NetworkNode node)
    {
        // Clears rows from earlier reads so the table reflects only the outcome of this queued
        // sequence.
        FeatureData[Utility.FeatureSet.Dynadim.TimeBased].Clear();

        List<Action> actions = new List<Action>();

        actions.Add(() => ReadTimeBasedFlags(node));

        // The lambda reads _overrideModeBuffer when it runs, not when it is queued. It therefore
        // writes back the override flag that ReadTimeBasedFlags just buffered, and this only works
        // because that read is queued first.
        actions.Add(() => WriteTimeBasedFlag(node, timeBased, this._overrideModeBuffer));

        QueueActions(actions, Utility.FeatureSet.Dynadim.TimeBased, ReadWriteStatus.Write, node);
    }

    /// <summary>
    /// Queues a read of the flags followed by a write of the global "scripting override enabled" value.
    /// </summary>
    /// <param name="overrideEnabled"></param>
    /// <param name="node"></param>
    internal override void SetOverrideEnabled(bool overrideEnabled, NetworkNode node)
    {
        // Clears earlier rows for the same reason as in SetTimeBased.
        FeatureData[Utility.FeatureSet.Dynadim.Override].Clear();

        List<Action> actions = new List<Action>();

        actions.Add(() => ReadTimeBasedFlags(node));

        // Same pattern as SetTimeBased: the time-based flag comes from the buffer filled
        // by the preceding read. Both flags share one byte, so changing one must preserve the
        // other.
        actions.Add(() => WriteTimeBasedFlag(node, this._timeBasedBuffer, overrideEnabled));

        QueueActions(actions, Utility.FeatureSet.Dynadim.Override, ReadWriteStatus.Write, node);
    }

    /// <summary>
    /// Writes the enabled state to the feature.
    /// </summary>
    /// <param name="enabled"></param>
    /// <param name="node"></param>
    protected override void WriteEnabledCommand(bool enabled, NetworkNode node)
    {
        // Unlock, write and lock are kept together so the bank is not left unlocked after this
        // call.
        UnlockMemoryBank((ushort)LookupTable.GetIntItem(95), node);

        // A single-byte buffer holding the enabled state.
        Byte[] enabledBuffer = new Byte[LookupTable.GetIntItem(0)];
        enabledBuffer[LookupTable.GetIntItem(1)] = Conversion.ToByte(enabled);

        WriteMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(3), enabledBuffer, node);
        LockMemoryBank((ushort)LookupTable.GetIntItem(95), node);
    }

    /// <summary>
    /// Writes the midnight line to the feature.
    /// </summary>
    /// <param name="midnightLine"></param>
    /// <param name="node"></param>
    protected override void WriteMidnightLine(int midnightLine, NetworkNode node)
    {
        UnlockMemoryBank((ushort)LookupTable.GetIntItem(95), node);
        // The midnight line is truncated to a short and sent as two bytes in ShortToBytes order.
        WriteMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(11), ShortToBytes((short)midnightLine), node);
        LockMemoryBank((ushort)LookupTable.GetIntItem(95), node);
    }
    #endregion

    #region Value Conversion

    /// <summary>
    /// Converts a short value to a byte array.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static byte[] ShortToBytes(short value)
    {
        byte[] bytes = new byte[LookupTable.GetIntItem(2)];

        // The low byte comes first, then the byte shifted by the table's shift amount.
        bytes[LookupTable.GetIntItem(0)] = (byte)value;
        bytes[LookupTable.GetIntItem(1)] = (byte)(value >> LookupTable.GetIntItem(13));

        return bytes;
    }
    #endregion

    /// <summary>
    /// Writes the "time-based" and "scripting override enabled" flags to the feature.
    /// </summary>
    /// <param name="node"></param>
    /// <param name="timeBased"></param>
    /// <param name="overrideEnabled"></param>
    private void WriteTimeBasedFlag(NetworkNode node, bool timeBased = false, bool overrideEnabled = false)
    {
        // Encodes both flags into one byte. Each flag adds its own table item depending on its
        // state.
        int flags = (timeBased ? LookupTable.GetIntItem(0) : LookupTable.GetIntItem(1));

        flags += (overrideEnabled ? LookupTable.GetIntItem(1) : LookupTable.GetIntItem(2));

        // The bank is unlocked only around the write and locked again right after.
        UnlockMemoryBank((ushort)LookupTable.GetIntItem(95), node);

        Byte[] flagBuffer = new Byte[LookupTable.GetIntItem(0)];
        flagBuffer[LookupTable.GetIntItem(1)] = (Byte)flags;

        WriteMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(14), flagBuffer, node);
        LockMemoryBank((ushort)LookupTable.GetIntItem(95), node);
    }
    #endregion

    protected override void ReadTimeBased(NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(14), (Byte)LookupTable.GetIntItem(0),
            (message) => ProcessTimeBasedMessage(message), node);
    }

    protected override void ReadSceneCount(NetworkNode node, int maxNumberOfScenes)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(13), (Byte)LookupTable.GetIntItem(0),
            (message) => HandleSceneCountMessage(message, maxNumberOfScenes), node);
    }

    protected override void ReadMidnightLine(NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(11), (Byte)LookupTable.GetIntItem(2),
            (message) => ProcessMidnightLineMessage(message), node);
    }

    protected override void ReadOverrideBank(NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(14), (Byte)LookupTable.GetIntItem(0),
            (message) => HandleOverrideReply(message), node);
    }

    protected override void ReadEnabledState(NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(3), (Byte)LookupTable.GetIntItem(0),
            (message) => ApplyEnabledState(message), node);
    }

    protected override void ReadMinDimLevel(NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(106), (Byte)LookupTable.GetIntItem(3), (Byte)LookupTable.GetIntItem(0),
            (message) => ProcessMinDimLevelMessage(message, node), node);
    }

    protected override void ReadSceneData(NetworkNode node, int maxNumberOfScenes)
    {
        // The read length depends on SceneCount, which HandleSceneCountMessage sets before queuing
        // this read. The Byte cast truncates lengths above 255.
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(17), (Byte)(LookupTable.GetIntItem(11) * SceneCount),
            (message) => ProcessSceneDataMessage(message, maxNumberOfScenes), node);
    }

    protected override void ProcessTimeBasedMessage(CommunicationMessage message)
    {
        // Only one bit of the flag byte is tested, so the override bit does not affect this row.
        AddTimeBasedRow(Convert.ToBoolean(message.Data[LookupTable.GetIntItem(1)] & LookupTable.GetIntItem(0)));
    }

    protected override void HandleOverrideReply(CommunicationMessage message)
    {
        AddOverrideRow((message.Data[LookupTable.GetIntItem(1)] & LookupTable.GetIntItem(2)) == LookupTable.GetIntItem(1));
    }

    protected override void ApplyEnabledState(CommunicationMessage message)
    {
        AddEnabledRow(Convert.ToBoolean(message.Data[LookupTable.GetIntItem(1)]));
    }

    /// <summary>
    /// Stores the scene count read from the feature and queues the read of the scenes themselves.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="maxNumberOfScenes"></param>
    protected void HandleSceneCountMessage(CommunicationMessage message, int maxNumberOfScenes)
    {
        // The whole reply byte becomes the count, with no bound check here.
        // ProcessSceneDataMessage compares it against maxNumberOfScenes.
        SceneCount = message.Data[LookupTable.GetIntItem(1)];

        AddNumberOfScenesRow(SceneCount);

        List<Action> actions = new List<Action>();

        // The scene read goes into the existing Scenes sub-queue, so it runs after the count reply
        // that set SceneCount and not in parallel with it.
        actions.Add(() => ReadSceneData(message.Node, maxNumberOfScenes));

        QueueActionsToExistingSubQueue(actions, Utility.FeatureSet.Dynadim.Scenes, ReadWriteStatus.Read, message.Node);
    }

    /// <summary>
    /// Parses the scenes read from the feature, keeps the valid ones and adds them to the store.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="maxNumberOfScenes"></param>
    protected override void ProcessSceneDataMessage(CommunicationMessage message, int maxNumberOfScenes)
    {
        bool scenesWithinLimit = (SceneCount > maxNumberOfScenes ? 1 : 0) == LookupTable.GetIntItem(1);
        int dataOffset = LookupTable.GetIntItem(1);

        if (scenesWithinLimit)
        {
            for (int sceneIndex = LookupTable.GetIntItem(1); sceneIndex < SceneCount; sceneIndex += LookupTable.GetIntItem(0))
            {
                int hour = message.Data[dataOffset];
                int minute = message.Data[LookupTable.GetIntItem(0) + dataOffset];
                int dimLevel = message.Data[LookupTable.GetIntItem(2) + dataOffset];
                // Rebuilds fade from two bytes, high byte first in the expression, mirroring how
                // SetScene splits it.
                int fade = (message.Data[LookupTable.GetIntItem(4) + dataOffset] << LookupTable.GetIntItem(13)) + message.Data[LookupTable.GetIntItem(3) + dataOffset];

                // Slots whose hour or minute holds the empty marker are skipped. The offset and
                // index still advance, so sceneIndex keeps matching the slot position on the node.
                if (hour != LookupTable.GetIntItem(101) && minute != LookupTable.GetIntItem(101))
                {
                    _scenes.Add(new DynadimScriptScene(fade, dimLevel, hour, minute, sceneIndex));
                }

                dataOffset += LookupTable.GetIntItem(11);
            }
        }

        AddSceneRows(_scenes, scenesWithinLimit);
    }

    #region Read Collection    
    /// <summary>
    /// Resets the scenes and starts reading them from the feature.
    /// </summary>
    /// <param name="maxNumberOfScenes"></param>
    /// <param name="node"></param>
    protected override void ReadScenes(NetworkNode node, int maxNumberOfScenes)
    {
        // Starts a fresh list so scenes from an earlier read are not duplicated when the new reply
        // is added.
        _scenes = new List<DynadimScriptScene>();

        // SceneCount is reset here and only becomes meaningful once the count reply arrives.
        SceneCount = LookupTable.GetIntItem(1);

        this.ReadSceneCount(node, maxNumberOfScenes);
    }
    #endregion

    /// <summary>
    /// Reads the "time-based" and "scripting override enabled" flags from the feature.
    /// </summary>
    /// <param name="node"></param>
    private void ReadTimeBasedFlags(NetworkNode node)
    {
        ReadMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(14), (Byte)LookupTable.GetIntItem(0), this.StoreTimeBasedFlags, node);
    }

    /// <summary>
    /// Buffers the "time-based" and "scripting override enabled" flags read from the feature.
    /// </summary>
    /// <param name="message"></param>
    private void StoreTimeBasedFlags(CommunicationMessage message)
    {
        byte readAddr = message.Addr;

        // Both flags live in the same byte at the same address. A reply from any other address
        // leaves both buffers unchanged, so a later write would reuse their previous values.
        if (readAddr == LookupTable.GetIntItem(14))
        {
            // The time-based flag and the override flag are taken from different bits of the same
            // byte.
            _timeBasedBuffer = (message.Data[LookupTable.GetIntItem(1)] & LookupTable.GetIntItem(0)) == LookupTable.GetIntItem(0);
        }

        if (readAddr == LookupTable.GetIntItem(14))
        {
            _overrideModeBuffer = (message.Data[LookupTable.GetIntItem(1)] & LookupTable.GetIntItem(2)) == LookupTable.GetIntItem(1);
        }
    }

    /// <summary>
    /// Writes the scene count to the feature.
    /// </summary>
    /// <param name="scenesCount"></param>
    /// <param name="node"></param>
    private void WriteCommissionedScenesCount(int scenesCount, NetworkNode node)
    {
        Byte[] countBuffer = new Byte[LookupTable.GetIntItem(0)];
        countBuffer[LookupTable.GetIntItem(1)] = (Byte)scenesCount;

        // This write does not unlock the bank. WriteCommissioningScenes unlocks it before calling
        // this.
        WriteMemoryBank((ushort)LookupTable.GetIntItem(95), (Byte)LookupTable.GetIntItem(13), countBuffer, node);
    }

    /// <summary>
    /// Writes scenes supporting QueueActions.
    /// </summary>
    /// <param name="scenes"></param>
    /// <param name="node"></param>
    /// <param name="maxNumberOfScenes"></param>
    private void WriteCommissioningScenes(List<DynadimScriptScene> scenes, NetworkNode node, int maxNumberOfScenes)
    {
        int scenesCount;

        // Every scene is validated before the bank is unlocked or anything is written.
        foreach (DynadimScriptScene scene in scenes) this.ValidateScene(scene);

        this.UnlockMemoryBank((ushort)LookupTable.GetIntItem(95), node);

        scenesCount = scenes.Count;
        
        // The count is written before padding, so it covers only the real scenes and not the
        // placeholders.
        this.WriteCommissionedScenesCount(scenesCount, node);

        // Pads the caller's list in place with placeholder scenes up to the fixed slot count. This
        // way every slot is rewritten and stale entries on the node are overwritten. The
        // placeholders use the same hour and minute marker that ProcessSceneDataMessage skips on
        // read-back.
        while (scenesCount < LookupTable.GetIntItem(11))
        {
            scenes.Add(new DynadimScriptScene(LookupTable.GetIntItem(1), LookupTable.GetIntItem(1), LookupTable.GetIntItem(101), LookupTable.GetIntItem(101)));
            scenesCount += LookupTable.GetIntItem(0);
        }

        // Existing scene rows are dropped before the new scenes are written.
        FeatureData[FeatureSet.Dynadim.Scenes].Rows.Clear();

        // Scenes are stored in chronological order by hour, then minute. The placeholders sort
        // according to their marker value, not their list position.
        List<DynadimScriptScene> sortedScenes = scenes.OrderBy(x => x.Hour).ThenBy(x => x.Minute).ToList();

        for (int sceneIndex = LookupTable.GetIntItem(1); sceneIndex < sortedScenes.Count; sceneIndex += LookupTable.GetIntItem(0))
        {
            SetScene(sortedScenes[sceneIndex], sceneIndex, node, maxNumberOfScenes);
        }

        // Relocks the bank that was unlocked at the start of this method once all slots are
        // written.
        this.LockMemoryBank((ushort)LookupTable.GetIntItem(95), node);
    }

}
