using Configurator.Enums;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Тип ноги ФБ в бинарной конфигурации FB32: байт типа и размеры данных
    /// </summary>
    public struct FBValueType
    {
        public RegType RegisterType;
        public DataType DataType;
        public ushort ArrayLen;

        public bool IsArray
        {
            get { return ArrayLen > 1; }
        }

        /// <summary>
        /// Размер одного элемента в байтах
        /// </summary>
        private int ElementSize
        {
            get
            {
                switch (DataType)
                {
                    case DataType.BIT:
                    case DataType.UINT_08:
                        return 1;
                    case DataType.UINT_16:
                        return 2;
                    default:
                        return 4;
                }
            }
        }

        /// <summary>
        /// Размер данных в памяти
        /// </summary>
        public ushort DataSize
        {
            get { return (ushort)(ElementSize * (IsArray ? ArrayLen : 1)); }
        }

        /// <summary>
        /// Размер ноги в пакете после байта типа: [длина массива] и значение константы или адрес
        /// </summary>
        public int PacketDataSize
        {
            get { return (IsArray ? 2 : 0) + (RegisterType == RegType.Const ? DataSize : 2); }
        }

        /// <summary>
        /// Байт типа: биты 0-1 — тип регистра, бит 2 — массив, биты 5-7 — тип данных
        /// </summary>
        public static explicit operator byte(FBValueType vt)
        {
            return (byte)(((int)vt.RegisterType & 3) | (vt.IsArray ? 4 : 0) | (((int)vt.DataType & 7) << 5));
        }
    }
}
