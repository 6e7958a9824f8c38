/*
 * Two int-backed enums: one names the storage format of a value, the other marks a value as
 * regular or as a device identity field.
 */
namespace Configurator.Model.M12
{
    public enum EDataType
    {
        /// <summary>
        /// Unknown is -1 so the known formats keep the codes 0 to 5.
        /// </summary>
        Unknown =   -1,
        Boolean =   0,
        Byte =      1,
        Word =      2,
        DWord =     3,
        Float =     4,
        DateTime =  5
    }

    public enum EValueType:int 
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
