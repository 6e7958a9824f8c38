/*
 * Holds one received packet's raw bytes in a public field.
 */
namespace MIVOTOR.Model
{
    public class PacketBase
    {
        public byte[] data;
    }
}
