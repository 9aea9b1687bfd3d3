// Stand-in for a luminaire driver on the bus, reached through the host's communication layer:
// memory banks that reads return and writes change (a bank takes writes only while unlocked),
// queued replies served before memory for reads at one bank and address, replies to query
// commands, and a log of everything sent. It answers only with what it was loaded with or what
// was written to it.
using System.Collections.Generic;
using System.Linq;
using CommLayerInterface;
using NetworkLayout;

namespace CommLayer
{
    public class LuminaireDriver : ICommunicationManager
    {
        private readonly HashSet<ushort> _unlocked = new HashSet<ushort>();

        public SortedDictionary<(ushort Bank, byte Address), byte> Memory { get; } = new SortedDictionary<(ushort, byte), byte>();
        public Dictionary<(ushort Bank, byte Address), Queue<byte[]>> QueuedReplies { get; } = new Dictionary<(ushort, byte), Queue<byte[]>>();
        public Dictionary<int, byte> CommandReplies { get; } = new Dictionary<int, byte>();
        public List<string> Log { get; } = new List<string>();

        public CommunicationMessage ReadMemoryBank(ushort bank, byte address, byte length, NetworkNode node)
        {
            var addresses = Enumerable.Range(address, length).Select(a => (bank, (byte)a)).ToList();
            byte[] data;
            if (QueuedReplies.TryGetValue((bank, address), out Queue<byte[]> queue) && queue.Count > 0)
                data = queue.Dequeue();
            else
                data = addresses.All(Memory.ContainsKey) ? addresses.Select(a => Memory[a]).ToArray() : null;
            Log.Add($"read {bank}@{address} x{length} -> {Bytes(data)}");
            return Reply(MessageType.MemoryBank, address, data, node);
        }

        public void WriteMemoryBank(ushort bank, byte address, byte[] data, NetworkNode node)
        {
            bool unlocked = _unlocked.Contains(bank);
            Log.Add($"write {bank}@{address}: {Bytes(data)}{(unlocked ? "" : " refused, bank locked")}");
            for (int i = 0; unlocked && i < data.Length; i++)
                Memory[(bank, (byte)(address + i))] = data[i];
        }

        public void SetMemoryBankLock(ushort bank, bool locked, NetworkNode node)
        {
            Log.Add($"{(locked ? "lock" : "unlock")} {bank}");
            if (locked)
                _unlocked.Remove(bank);
            else
                _unlocked.Add(bank);
        }

        public CommunicationMessage ReadCommand(int command, NetworkNode node)
        {
            byte[] data = CommandReplies.TryGetValue(command, out byte reply) ? new[] { reply } : null;
            Log.Add($"query {command} -> {Bytes(data)}");
            return Reply(MessageType.Command, 0, data, node);
        }

        public void WriteCommand(int command, byte[] data, NetworkNode node)
        {
            Log.Add($"command {command}: {Bytes(data)}");
        }

        public void WriteCommandEntry(ushort command, byte entry, byte[] data, NetworkNode node, bool confirm)
        {
            Log.Add($"entry {command}/{entry}: {Bytes(data)}");
        }

        public void SetReadWriteStatus(bool status)
        {
            Log.Add($"read/write status {status}");
        }

        private static CommunicationMessage Reply(MessageType type, byte address, byte[] data, NetworkNode node)
        {
            return new CommunicationMessage
            {
                Type = type,
                Addr = address,
                Node = node,
                Data = data ?? new byte[0],
                Result = data == null ? MessageResult.Failed : MessageResult.Success,
            };
        }

        private static string Bytes(byte[] data)
        {
            return data == null ? "no answer" : string.Join(" ", data);
        }
    }
}
