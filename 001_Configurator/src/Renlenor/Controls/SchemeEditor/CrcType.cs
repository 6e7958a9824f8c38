/*
 * Choice of checksum width: a 16-bit or a 32-bit CRC.
 */
namespace Renlenor.Controls.SchemeEditor
{
  public enum CrcType
  {
    Crc16,
    Crc32
  }
}
