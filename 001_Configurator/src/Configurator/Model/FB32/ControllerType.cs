/*
 * Plain data describing a controller type as a list of network variables. Each variable has a
 * name, two addresses, an index, a system flag, a data type and an array length. DisplayName
 * attributes give Russian captions for display by property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Configurator.Enums;

namespace Configurator.Model.FB32
{
    public class ControllerType
    {
        public List<NetvarDescription> NetVars { get; set; }
    }

    public class NetvarDescription
    {
        [DisplayName("Название")]
        public string Name { get; set; }
        [DisplayName("Адрес РТМ")]
        public uint Address { get; set; }
        [DisplayName("Адрес MB")]
        public uint AddressMB { get; set; }
        [DisplayName("Индекс")]
        public uint Index { get; set; }
        [DisplayName("Системная")]
        public bool IsSystem { get; set; }
        [DisplayName("Тип данных")]
        public DataType DataType { get; set; }
        [DisplayName("Длина массива")]
        public ushort ArrayLength { get; set; }
    }
}
