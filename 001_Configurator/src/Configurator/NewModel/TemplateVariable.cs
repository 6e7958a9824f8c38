/*
 * Holds the serializable description of a template variable (id, preferred address, data type,
 * array size, name, description, order and optional allowed types) and exposes it through two
 * interfaces. Interface members map onto these stored properties rather than keeping state of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Configurator.Enums;
using Newtonsoft.Json;
using Renlenor.Arm.Display.Interfaces;

namespace Configurator.NewModel
{
    [DataContract(Namespace="aaa")]
    public class TemplateVariable : Interfaces.IFbVariable, Model.IFbLeg

    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string PreferedAddress { get; set; }
        [DataMember]
        public DataType DataType { get; set; }

        [DataMember]
        public UInt16 ArraySize { get; set; }
        /// <summary>
        /// Reading always returns ArraySize, and assignments are discarded.
        /// </summary>
        public UInt16 MaxArraySize { get => ArraySize; set { } }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public byte Order { get; set; }

        /// <summary>
        /// Null unless set, and a null value is not emitted, so after deserialization this list may
        /// still be null.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [DataMember(EmitDefaultValue = false)]
        public List<DataType> AllowedTypes { get; set; } 

        /// <summary>
        /// Casts the short to byte; for example, 300 becomes 44 under the default unchecked
        /// arithmetic.
        /// </summary>
        short Model.IFbLeg.Order { get => Order; set { Order = (byte)value; } }
        public Interfaces.IFB FbItem => throw new NotImplementedException();

        /// <summary>
        /// Returns the same list instance, so later Add and Remove calls show through.
        /// </summary>
        public IEnumerable<DataType> AcceptableDataTypes => AllowedTypes;

        public void AddAcceptableDataType(DataType dt)
        {
            AllowedTypes.Add(dt);
        }

        /// <summary>
        /// The dm argument is unused, and Remove drops only the first matching entry.
        /// </summary>
        public void RemoveAcceptableDataType(DataType dt, Model.DataStorage.DataModel dm = null)
        {
            AllowedTypes.Remove(dt);
        }

        public Direction Direction => Direction.None;

        public Model.IFbLeg CopyTo(Interfaces.IFB destfb, Model.DataStorage.DataModel dm)
        {
            throw new NotImplementedException();
        }

        public Model.IFbLeg Duplicate()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Excluded from Json.NET output and not a data member.
        /// </summary>
        [JsonIgnore]
        public byte Flags { get; set; }
    }
}
