/*
 * Bit flags combined with bitwise OR; None is 0, and the 0x02 bit has no named flag.
 */
namespace MivotorMinoVel_Tcp
{
    using MIVOTOR.Model;
    using System;

    [Flags]
    public enum PacketFlags
    {
        None                    = 0,
        IsAnswer                = 0x01,
        BroadcastPacket         = 0x04,
        PacketFomSlave          = 0x08,
        AllowRepeaterConcats    = 0x10,
        AllowConcatsChildren    = 0x20,
    }
}
