/*
 * Packet type adding a route, flags, transaction details and 16-bit sender and receiver addresses
 * to PacketBase.
 */
using MIVOTOR.Model;
using MELVINO.Model;

namespace MivotorMinoVel_Tcp
{
    public class MivotorMwPacket : PacketBase
    {
        public Route route;
        public PacketFlags packetFlags;
        public TransasctionInfo transasctionInfo;
        public ushort senderAddress;
        public ushort receiverAddress;
    }
}
