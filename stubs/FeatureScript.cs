// Stand-in for the host program's script base (FeatureGenerics.Scripts.FeatureScript): a queue of
// reads and writes that run in order against a driver through the communication manager, and the
// tables in which a script leaves what it read.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace FeatureGenerics.Scripts
{
    public abstract class FeatureScript
    {
        private readonly ICommunicationManager _commManager;
        private readonly Queue<QueuedItem> _queue = new Queue<QueuedItem>();
        private QueuedItem _current;

        protected FeatureScript(ICommunicationManager commManager, object specialParametersObject)
        {
            _commManager = commManager;
        }

        /// <summary>Raised with the feature name once an item queued as a read has run.</summary>
        public event EventHandler<string> FeatureDataReceived;

        public Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();

        public DataTable GetData(string featureName)
        {
            return FeatureData.TryGetValue(featureName, out DataTable table) ? table : null;
        }

        public virtual List<ushort> UsedMemoryBanks()
        {
            return new List<ushort>();
        }

        protected void QueueAction(Action action, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            QueueActions(new List<Action> { action }, featureName, status, node);
        }

        protected void QueueActions(List<Action> actions, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            _queue.Enqueue(new QueuedItem(new List<Action>(actions), featureName, status));
            if (_current == null)
                RunQueue();
        }

        /// <summary>Adds the actions to the item being run, after its own.</summary>
        protected void QueueActionsToExistingSubQueue(List<Action> actions, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            _current.Actions.AddRange(actions);
        }

        protected void ReadMemoryBank(ushort bank, byte address, byte length, Action<CommunicationMessage> callback, NetworkNode node)
        {
            callback(_commManager.ReadMemoryBank(bank, address, length, node));
        }

        protected void WriteMemoryBank(ushort bank, byte address, byte[] data, NetworkNode node)
        {
            _commManager.WriteMemoryBank(bank, address, data, node);
        }

        protected void UnlockMemoryBank(ushort bank, NetworkNode node)
        {
            _commManager.SetMemoryBankLock(bank, false, node);
        }

        protected void LockMemoryBank(ushort bank, NetworkNode node)
        {
            _commManager.SetMemoryBankLock(bank, true, node);
        }

        protected void ReadCommand(int command, Action<CommunicationMessage> callback, NetworkNode node)
        {
            callback(_commManager.ReadCommand(command, node));
        }

        protected void WriteCommand(int command, byte[] data, NetworkNode node)
        {
            _commManager.WriteCommand(command, data, node);
        }

        protected void WriteCommandEntry(ushort command, byte entry, byte[] data, NetworkNode node, bool confirm)
        {
            _commManager.WriteCommandEntry(command, entry, data, node, confirm);
        }

        protected void SetReadWriteStatus(bool status)
        {
            _commManager.SetReadWriteStatus(status);
        }

        private void RunQueue()
        {
            try
            {
                while (_queue.Count > 0)
                {
                    _current = _queue.Dequeue();
                    for (int i = 0; i < _current.Actions.Count; i++)
                        _current.Actions[i]();
                    if (_current.Status == ReadWriteStatus.Read || _current.Status == ReadWriteStatus.WriteGetNewSceneRead)
                        FeatureDataReceived?.Invoke(this, _current.FeatureName);
                }
            }
            finally
            {
                _current = null;
                _queue.Clear();
            }
        }

        private sealed record QueuedItem(List<Action> Actions, string FeatureName, ReadWriteStatus Status);
    }
}
