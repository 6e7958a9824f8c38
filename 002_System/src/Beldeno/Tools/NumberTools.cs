/*
 * Splits a 16-bit value into two bytes, low byte first, so 0x1234 gives {0x34, 0x12}.
 */
namespace Beldeno.Tools
{
  public static class NumberTools
  {
    //---------------------------------------------------------------------------
    public static byte[] ToBytes(this ushort value)
    {
      return new[] { (byte)value, (byte)(value >> 8) };
    }
  }
}
