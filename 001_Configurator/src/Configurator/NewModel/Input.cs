/*
 * Holds one function block input as stored in the configuration and exposes it through IFbInput
 * and IFbLeg. The template constructor copies type, array size, default and description from a
 * TemplateInput, assigns a fresh Id, records the owning template's id and the template input's id,
 * and leaves the input unlinked. Among the explicit IFbLeg members, Direction reports In. In the
 * UNUSED region, AcceptableDataTypes returns null and Flags is a plain property, while every other
 * member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Configurator.Enums;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.Model.DataStorage;
using Renlenor.Arm.Display.Interfaces;
using Newtonsoft.Json;

namespace Configurator.NewModel
{
    /// <summary>
    ///     Вход ФБ из файла конфигурации
    /// </summary>
    [DataContract]
    public class Input : IFbInput, IFbLeg
    {
        /// <summary>
        /// Обязательно для десериализации.
        /// </summary>
        [Obsolete("Только для использования JsonConverter")]
        public Input()
        {
            
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public DataType DataType { get; set; }

        [Obsolete("Теперь так нельзя. Использовать LinkOutput.")]
        [DataMember]
        public string Output { get; set; }

        [DataMember]
        public Link LinkOutput { get; set; }

        [DataMember]
        public string DefaultValue { get; set; }
        [DataMember]
        public Guid TemplateId { get; set; }
        [DataMember]
        public Guid TemplateInputId { get; set; }
        [DataMember]
        public ushort ArraySize { get; set; }

        /// <summary>
        /// Converts between the Variant the interface uses and the stored string: reading relies on
        /// a conversion from string to Variant, and writing keeps only value.AsString, so only the
        /// string form is persisted.
        /// </summary>
        Variant IFbInput.DefValue
        {
            get { return DefaultValue; }
            set { DefaultValue = value.AsString; }
        }
       
        public Input(TemplateInput tinp, Guid templateFbId)
        {
            ArraySize = tinp.ArraySize;
            DataType = tinp.DataType;
            DefaultValue = tinp.DefaultValue;
            Description = tinp.Description;
            // Id has no DataMember, so under the opt-in data contract it is not written out, and a
            // reloaded input does not get back the Id assigned here.
            Id = Guid.NewGuid();
            Name = tinp.Name;
            LinkOutput = null;
            TemplateId = templateFbId;
            TemplateInputId = tinp.Id;
        }

        public Guid Id { get; set; }

        Direction IFbLeg.Direction { get { return Direction.In; } }

        #region UNUSED

        
        [JsonIgnore]
        ushort IFbLeg.MaxArraySize
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        [JsonIgnore]
        short IFbLeg.Order
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        [JsonIgnore]
        IFB IFbLeg.FbItem
        {
            get { throw new NotSupportedException(); }
        }

        [JsonIgnore]
        IEnumerable<DataType> IFbLeg.AcceptableDataTypes
        {
            // Returns null instead of throwing, so callers iterating AcceptableDataTypes must
            // check for null first.
            get { return null; }
        }

        [JsonIgnore]
        public string PreferedAddress
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Flags carries no DataMember and is marked JsonIgnore, so any value set here is lost on
        /// save.
        /// </summary>
        [JsonIgnore]
        public byte Flags { get; set; }

        IFbLeg IFbLeg.Duplicate()
        {
            throw new NotSupportedException();
        }

        void IFbLeg.AddAcceptableDataType(DataType dt)
        {
            throw new NotSupportedException();
        }

        void IFbLeg.RemoveAcceptableDataType(DataType dt, DataModel dm)
        {
            throw new NotSupportedException();
        }

        IFbLeg IFbLeg.CopyTo(IFB destfb, DataModel dm)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
