/*
 * Holds three byte-sized transaction fields, each limited to 0 through 255.
 */
namespace MivotorMinoVel_Tcp
{
    public class TransasctionInfo
    {
        public byte transactionNumber;
        public byte transactionLength;
        public byte transactionItemNumber;
    }
}
