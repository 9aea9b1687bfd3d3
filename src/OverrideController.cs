/*
 * Keeps a node's override state as a one-column Boolean table in the feature data, and queues
 * reads and writes of that state through the base feature's action queue. Refreshing or setting
 * first clears the table, then queues a memory-bank read or a command write; each read reply is
 * parsed by HandleOverrideReply and appended by AddOverrideRow.
 */
using System;
using System.Data;

using NetworkLayout;
using CommLayer;
using CommLayerInterface;
using Utility;

#region Device defined
internal class OverrideController : DynadimmerFeature
{
   #region Constructors
   /// <summary>
   /// The constructor for the override feature.
   /// 
   /// This creates a data table for the override data and adds it to the feature data.
   /// </summary>
   /// <param name="commManager">Reference to the communication manager object.</param>
   internal OverrideController(ICommunicationManager commManager) : base(commManager)
   {
      System.Data.DataTable newDataTable;

      // The table, its column and its FeatureData key all share one name, and the other methods
      // index FeatureData by that key.
      newDataTable = new DataTable(FeatureSet.Dynadim.Override);
      newDataTable.Columns.Add(FeatureSet.Dynadim.Override, typeof(Boolean));
      FeatureData.Add(FeatureSet.Dynadim.Override, newDataTable);
   }
   #endregion

   #region Data Storage Maintenance
   internal void RefreshOverride(NetworkNode node)
   {
     // Clearing before queueing leaves the table empty until the queued read's reply adds a fresh
     // row.
     FeatureData[FeatureSet.Dynadim.Override].Clear();
     QueueAction(() => ReadOverrideBank(node), FeatureSet.Dynadim.Override, ReadWriteStatus.Read, node);
   }
   internal virtual void SetOverrideEnabled(bool overrideEnabled, NetworkNode node)
   {
     FeatureData[FeatureSet.Dynadim.Override].Clear();
     QueueAction(() => WriteOverrideCommand(overrideEnabled, node), FeatureSet.Dynadim.Override, ReadWriteStatus.Write, node);
   }
   #endregion
   #region CommMessaging
   protected virtual void HandleOverrideReply(CommunicationMessage message)
   {
     // The state is true only when the selected reply byte equals the lookup value used as the
     // enabled marker.
     bool overrideEnabled = (message.Data[LookupTable.GetIntItem(1)] == LookupTable.GetIntItem(1));
     AddOverrideRow(overrideEnabled);
   }
   protected virtual void ReadOverrideBank(NetworkNode node)
   {
     // HandleOverrideReply is passed as the callback, so the parsed row is added only once a reply
     // arrives.
     ReadMemoryBank((ushort) LookupTable.GetIntItem(95), (byte) LookupTable.GetIntItem(30), (byte) LookupTable.GetIntItem(0), 
                     HandleOverrideReply, node);
   }
   protected virtual void WriteOverrideCommand(bool overrideEnabled, NetworkNode node)
   {
     byte[] data = new byte[LookupTable.GetIntItem(0)];
     // The chosen byte gets one of two lookup values depending on overrideEnabled.
     data[LookupTable.GetIntItem(1)]
        = (byte) (overrideEnabled ? LookupTable.GetIntItem(1) : LookupTable.GetIntItem(0));
     WriteCommandEntry((ushort) LookupTable.GetIntItem(96), (byte) LookupTable.GetIntItem(105), data, node, LookupTable.GetIntItem(0) != 0);
   }
   #endregion
   #region Internal Data Storage For Distribution
   protected void AddOverrideRow(bool overrideEnabled)
   {
      System.Data.DataRowCollection rows = FeatureData[FeatureSet.Dynadim.Override].Rows;
      // The row array's length must match the table's column count for rows.Add to accept it.
      object[] values = new object[LookupTable.GetIntItem(0)];
      values[LookupTable.GetIntItem(1)] = overrideEnabled;
      rows.Add(values);
   }
   #endregion
}
#endregion
