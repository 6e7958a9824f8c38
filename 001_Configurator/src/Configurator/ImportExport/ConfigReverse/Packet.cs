/*
 * Describes one packet as an address array, a byte length and a start address, with IsInit marking
 * an instance built by the constructor.
 */
namespace Configurator.ImportExport.ConfigReverse
{
    public struct Packet
    {
        private int[] adress;
        private int lengthBytes;
        private int start;
        private bool isInit;

        public Packet(int[] adress, int length, int startAdress)
        {
            // The array is stored by reference, so ArrayAdress returns the caller's own array and
            // later edits to it show through.
            this.adress = adress;
            this.lengthBytes = length;
            this.start = startAdress;
            // Only this constructor sets IsInit, so default(Packet) reads false while any
            // constructed packet reads true.
            this.isInit = true;
        }

        public int[] ArrayAdress { get { return adress; } }
        public int Length { get { return lengthBytes; } }
        public int StartAdress { get { return start; } }
        public bool IsInit { get { return isInit; } }
    }
}
