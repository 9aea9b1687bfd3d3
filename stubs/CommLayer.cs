// Stand-in for the host program's communication layer (CommLayer, CommLayerInterface) and its
// network layout (NetworkLayout): what a script sends to a driver and what comes back.
namespace CommLayer
{
    using CommLayerInterface;
    using NetworkLayout;

    public interface ICommunicationManager
    {
        CommunicationMessage ReadMemoryBank(ushort bank, byte address, byte length, NetworkNode node);
        void WriteMemoryBank(ushort bank, byte address, byte[] data, NetworkNode node);
        void SetMemoryBankLock(ushort bank, bool locked, NetworkNode node);
        CommunicationMessage ReadCommand(int command, NetworkNode node);
        void WriteCommand(int command, byte[] data, NetworkNode node);
        void WriteCommandEntry(ushort command, byte entry, byte[] data, NetworkNode node, bool confirm);
        void SetReadWriteStatus(bool status);
    }
}

namespace CommLayerInterface
{
    using NetworkLayout;

    public enum ReadWriteStatus { Idle, Read, Write, WriteEnabled, WriteGetNewSceneRead, Success }

    public enum MessageType { MemoryBank, Command }

    public enum MessageResult { Failed = 0, Success = 1 }

    public class CommunicationMessage
    {
        public byte[] Data { get; set; }
        public MessageResult Result { get; set; }
        public MessageType Type { get; set; }
        public byte Addr { get; set; }
        public NetworkNode Node { get; set; }
    }
}

namespace NetworkLayout
{
    public class NetworkNode
    {
        public string Type { get; set; }
    }

    public static class NodeType
    {
        public const string NIGHTLIGHT = "NIGHTLIGHT";
    }

    public static class LuminaireType
    {
        public const string SingleSpherical = "SingleSpherical";
    }
}
