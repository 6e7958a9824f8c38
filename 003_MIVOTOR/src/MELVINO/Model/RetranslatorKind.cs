/*
 * Integer codes for relay link kinds; Missing at -1 lies outside the 0 to 9 range of the named
 * links.
 */
namespace MELVINO.Model
{
    public enum RetranslatorKind:int
    {
        Missing     = -1,
        COMExt      = 0,
        COM0        = 1,
        NearRadio   = 2,
        Line        = 3,
        FarRadio    = 4,
        COM1        = 5,
        Gprs        = 6,
        IntBus      = 7,
        Etnernet    = 8,
        Sms         = 9,
    }
}
