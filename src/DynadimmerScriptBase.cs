/*
 * Abstract base for a dimmer script that keeps a node's schedule settings in named DataTables
 * inside FeatureData. The constructor creates the tables and their columns. Each Request method
 * empties its cached table and then queues a read. The read itself is done by a subclass, which
 * refills the table through the protected Add helpers. Each Set method queues a write tagged with
 * its feature key and a Write status. Because every queued action is a lambda, it runs later with
 * the node and arguments captured at the time of the call.
 */
using CommLayerInterface;
using FeatureDynadimmer;
using FeatureGenerics.Scripts;
using NetworkLayout;
using System;
using System.Collections.Generic;
using System.Data;

internal abstract class DynadimmerScriptBase : FeatureScript
{
    /// <summary>
    /// Handed to WriteCommand as the command id by SetLightLevel, while the requested level travels
    /// as the single payload byte.
    /// </summary>
    private const int DIRECT_ARC_POWER_CONTROL = -1;

    protected List<DynadimScriptScene> _scenes;

    /// <summary>
    /// Subclasses implement the scene write and use maxNumberOfScenes as the node's scene capacity.
    /// </summary>
    public abstract void SetScenes(List<DynadimScriptScene> scenes, NetworkNode node, int maxNumberOfScenes);

    public abstract void SetScene(DynadimScriptScene scene, int sceneNumber, NetworkNode node, int maxNumberOfScenes);

    protected abstract void ReadMinDimLevel(NetworkNode node);

    protected abstract void ReadMidnightLine(NetworkNode node);

    protected abstract void ReadTimeBased(NetworkNode node);

    protected abstract void ReadScenes(NetworkNode node, int maxNumberOfScenes);

    protected abstract void WriteMidnightLine(int midnightLine, NetworkNode node);

    protected abstract void WriteTimeBased(bool timeBased, NetworkNode node);

    protected abstract void ProcessMinDimLevelMessage(CommunicationMessage message, NetworkNode node);

    protected abstract void ProcessMidnightLineMessage(CommunicationMessage message);

    protected abstract void ProcessTimeBasedMessage(CommunicationMessage message);

    protected abstract void ProcessSceneDataMessage(CommunicationMessage message, int maxNumberOfScenes);

    protected DynadimmerScriptBase(CommLayer.ICommunicationManager commManager)
        : base(commManager, null)
    {
        // Column order matters: AddSceneRows adds rows by position as fade, dim level, hour,
        // minute and validity flag. Reordering these columns without changing that array puts
        // values in the wrong columns.
        DataTable scenes = new DataTable(Utility.FeatureSet.Dynadim.Scenes);
        scenes.Columns.Add(ColumnNameHelper.jt(29961), typeof(int));
        scenes.Columns.Add(ColumnNameHelper.jt(29973), typeof(int));
        scenes.Columns.Add(ColumnNameHelper.jt(29956), typeof(int));
        scenes.Columns.Add(ColumnNameHelper.jt(29966), typeof(int));
        scenes.Columns.Add(ColumnNameHelper.jt(29982), typeof(bool));
        FeatureData.Add(Utility.FeatureSet.Dynadim.Scenes, scenes);

        DataTable minDimLevel = new DataTable(Utility.FeatureSet.Dynadim.MinDimLevel);
        minDimLevel.Columns.Add(ColumnNameHelper.jt(30014), typeof(int));
        FeatureData.Add(Utility.FeatureSet.Dynadim.MinDimLevel, minDimLevel);

        DataTable timeBased = new DataTable(Utility.FeatureSet.Dynadim.TimeBased);
        // This column is named with the table key itself rather than through ColumnNameHelper.
        timeBased.Columns.Add(Utility.FeatureSet.Dynadim.TimeBased, typeof(bool));
        FeatureData.Add(Utility.FeatureSet.Dynadim.TimeBased, timeBased);

        DataTable numberOfScenes = new DataTable(Utility.FeatureSet.Dynadim.NumberOfScenes);
        numberOfScenes.Columns.Add(ColumnNameHelper.jt(28742), typeof(int));
        FeatureData.Add(Utility.FeatureSet.Dynadim.NumberOfScenes, numberOfScenes);
    }

    public void RequestScenes(NetworkNode node, int maxNumberOfScenes)
    {
        // The scene count table is cleared together with the scenes, so a new read never mixes
        // with rows from an earlier one.
        FeatureData[Utility.FeatureSet.Dynadim.Scenes].Clear();
        FeatureData[Utility.FeatureSet.Dynadim.NumberOfScenes].Clear();
        // ReadScenes does not run here. It runs when the queue reaches this action, tagged with
        // the Scenes key and Read status.
        QueueAction(() => ReadScenes(node, maxNumberOfScenes), Utility.FeatureSet.Dynadim.Scenes, ReadWriteStatus.Read, node);
    }

    public void RequestMinDimLevel(NetworkNode node)
    {
        FeatureData[Utility.FeatureSet.Dynadim.MinDimLevel].Clear();
        QueueAction(() => ReadMinDimLevel(node), Utility.FeatureSet.Dynadim.MinDimLevel, ReadWriteStatus.Read, node);
    }

    public void RequestMidnightLine(NetworkNode node)
    {
        FeatureData[Utility.FeatureSet.Dynadim.MidnightLine].Clear();
        QueueAction(() => ReadMidnightLine(node), Utility.FeatureSet.Dynadim.MidnightLine, ReadWriteStatus.Read, node);
    }

    public void RequestTimeBased(NetworkNode node)
    {
        FeatureData[Utility.FeatureSet.Dynadim.TimeBased].Clear();
        QueueAction(() => ReadTimeBased(node), Utility.FeatureSet.Dynadim.TimeBased, ReadWriteStatus.Read, node);
    }

    public void SetLightLevel(byte lightLevel, NetworkNode node)
    {
        // No table is touched, since the light level is not cached. For example, level 128 is sent
        // as the payload { 128 }.
        QueueAction(() => WriteCommand(DIRECT_ARC_POWER_CONTROL, new byte[] { lightLevel }, node), Utility.FeatureSet.Dynadim.LightLevel, ReadWriteStatus.Write, node);
    }

    public virtual void SetTimeBased(bool timeBased, NetworkNode node)
    {
        // Clearing before the write leaves the table empty until a later RequestTimeBased refills
        // it.
        FeatureData[Utility.FeatureSet.Dynadim.TimeBased].Rows.Clear();
        QueueAction(() => WriteTimeBased(timeBased, node), Utility.FeatureSet.Dynadim.TimeBased, ReadWriteStatus.Write, node);
    }

    public void SetMidnightLine(int midnightLine, NetworkNode node)
    {
        FeatureData[Utility.FeatureSet.Dynadim.MidnightLine].Rows.Clear();
        // Both bounds come from the lookup table and are inclusive, so a value equal to either
        // bound passes. An out-of-range value throws here and nothing is queued, although the rows
        // above are already cleared.
        int maxMidnightLine = LookupTable.GetIntItem(84);
        int minMidnightLine = LookupTable.GetIntItem(83);
        if (midnightLine > maxMidnightLine || midnightLine < minMidnightLine)
        {
            throw new ArgumentException(string.Format(FeatureGenerics.FeatureGenericStrings.Script_FeatureValueNotWithinRange, ColumnNameHelper.jt(28757), ColumnNameHelper.jt(28834)));
        }
        QueueAction(() => WriteMidnightLine(midnightLine, node), Utility.FeatureSet.Dynadim.MidnightLine, ReadWriteStatus.Write, node);
    }

    public void AddSceneRows(List<DynadimScriptScene> scenes, bool configurationValid)
    {
        // Every row from one call gets the same configurationValid flag. Rows are appended, so
        // existing rows stay unless a Request cleared them first. An empty list adds nothing.
        foreach (DynadimScriptScene scene in scenes)
        {
            FeatureData[Utility.FeatureSet.Dynadim.Scenes].Rows.Add(new object[] { scene.Fade, scene.DimLevel, scene.Hour, scene.Minute, configurationValid });
        }
    }

    /// <summary>
    /// Each call appends one row, so calling it twice without a RequestMinDimLevel in between
    /// leaves two rows.
    /// </summary>
    protected void AddMinDimLevelRow(int minDimLevel)
    {
        FeatureData[Utility.FeatureSet.Dynadim.MinDimLevel].Rows.Add(new object[] { minDimLevel });
    }

    protected void AddMidnightLineRow(int midnightLine)
    {
        FeatureData[Utility.FeatureSet.Dynadim.MidnightLine].Rows.Add(new object[] { midnightLine });
    }

    protected void AddTimeBasedRow(bool timeBased)
    {
        FeatureData[Utility.FeatureSet.Dynadim.TimeBased].Rows.Add(new object[] { timeBased });
    }

    /// <summary>
    /// Adds the scene count as one row, which RequestScenes clears together with the scene rows.
    /// </summary>
    protected void AddNumberOfScenesRow(int numberOfScenes)
    {
        FeatureData[Utility.FeatureSet.Dynadim.NumberOfScenes].Rows.Add(new object[] { numberOfScenes });
    }
}
