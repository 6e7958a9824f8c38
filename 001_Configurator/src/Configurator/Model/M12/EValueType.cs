/*
 * Kinds of value with explicit numeric codes: REGULAR is zero and the others run from 1 to 8.
 */
namespace Configurator.Model.M12
{
  public enum EValueType
  {
    REGULAR = 0,
    CPU_ID = 1,
    MIVOTOR_ADDRESS = 2,
    IP_ADDRESS = 3,
    DEVICE_NAME = 4,
    DEVICE_ID = 5,
    DEVICE_TYPE = 6,
    DEVICE_REVISION = 7,
    DEVICE_DATE = 8

  }
}
