/*
 * Represents one input of a function-block template as an Entity Framework entity, whose scalar
 * columns raise change notifications through ReportPropertyChanging/ReportPropertyChanged and
 * whose links to AllowedType, FbTemplate, GrouppedFbInput and FbInput rows go through the
 * RelationshipManager. Wrapper properties convert the stored byte and short columns to the
 * DataType, Variant and unsigned types that IFbInput and IFbLeg expect. Duplicate builds a new,
 * separate copy with a fresh Id. CopyTo instead matches a row with the same Id in another
 * DataModel and adds, updates or deletes it according to this entity's EntityState, using
 * AssignLeg to copy the values. ClearRelatedData gathers dependent rows so the caller can delete
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Configurator.Interfaces;
using System.ComponentModel;
using System.Data;
using System.Data.Objects;
using Renlenor.Arm.Display.Interfaces;
using Configurator.Enums;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// The EDM attribute ties this class to the FbTemplateInput entity type of the FBDBModel model,
    /// and IsReference lets the data contract serializer keep shared references and cycles, such as
    /// input to template and back.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "FBDBModel", Name = "FbTemplateInput")]    
    public class FbTemplateInput : EntityObject, IFbInput, IFbLeg
    {
        #region Fileds
        /// <summary>
        /// These backing fields should be written through their properties, so that the object
        /// context sees every change; the constructor is the only place that sets two of them
        /// directly.
        /// </summary>
        private System.Guid _Id;
        private System.Guid _FbTemplateId;
        private string _Name;
        private short _InputOrder;
        private short _MaxArrayLength;
        private string _DefaultValue;
        private string _Description;
        private Byte _DataTypeInt;
        private Int16 _ArraySize;
        #endregion
        #region Public Methods
        /// <summary>
        /// Create a new FbTemplateInput object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="fbTemplateId">Initial value of the FbTemplateId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="inputOrder">Initial value of the InputOrder property.</param>
        /// <param name="maxArrayLength">Initial value of the MaxArrayLength property.</param>
        /// <param name="dataTypeInt">Initial value of the DataTypeInt property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        public static FbTemplateInput CreateFbTemplateInput(global::System.Guid id, global::System.Guid fbTemplateId, global::System.String name, global::System.Int16 inputOrder, global::System.Int16 maxArrayLength, global::System.Byte dataTypeInt, global::System.Int16 arraySize)
        {
            // The initializer goes through the property setters, so each value is checked and
            // reported; DefaultValue and Description are not set here and stay null.
            return new FbTemplateInput()
            {
                Id = id,
                FbTemplateId = fbTemplateId,
                Name = name,
                InputOrder = inputOrder,
                MaxArrayLength = maxArrayLength,
                DataTypeInt = dataTypeInt,
                ArraySize = arraySize,
            };
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// EntityKeyProperty marks Id as the entity key, which is what CopyTo matches on across
        /// contexts.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Only the key setter skips an unchanged value, so assigning the same Id to an
                // attached entity does not report a key change, which Entity Framework rejects
                // once the entity is tracked.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Foreign key column for the owning template; CopyTo sets it directly from destfb.Id
        /// instead of through the FbTemplate reference.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]    
        public global::System.Guid FbTemplateId
        {
            get
            {
                return _FbTemplateId;
            }
            set
            {
                this.ReportPropertyChanging("FbTemplateId");
                _FbTemplateId = StructuralObject.SetValidValue(value, "FbTemplateId");
                this.ReportPropertyChanged("FbTemplateId");
            }
        }
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // The false argument makes SetValidValue throw a ConstraintException on null, so
                // Name can never be null; AssignLeg uses a placeholder for that reason.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int16 InputOrder
        {
            get
            {
                return _InputOrder;
            }
            set
            {
                this.ReportPropertyChanging("InputOrder");
                _InputOrder = StructuralObject.SetValidValue(value, "InputOrder");
                this.ReportPropertyChanged("InputOrder");
            }
        }
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int16 MaxArrayLength
        {
            get
            {
                return _MaxArrayLength;
            }
            set
            {
                this.ReportPropertyChanging("MaxArrayLength");
                _MaxArrayLength = StructuralObject.SetValidValue(value, "MaxArrayLength");
                this.ReportPropertyChanged("MaxArrayLength");
            }
        }
        /// <summary>
        /// Protected, so callers read and write the default only through DefValue; with IsNullable
        /// false, assigning null throws here too.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        protected global::System.String DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
            set
            {
                this.ReportPropertyChanging("DefaultValue");
                _DefaultValue = StructuralObject.SetValidValue(value, false, "DefaultValue");
                this.ReportPropertyChanged("DefaultValue");
            }
        }
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                // Passing true allows null, matching the nullable column.
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Byte DataTypeInt
        {
            get
            {
                return _DataTypeInt;
            }
            set
            {
                this.ReportPropertyChanging("DataTypeInt");
                _DataTypeInt = StructuralObject.SetValidValue(value, "DataTypeInt");
                this.ReportPropertyChanged("DataTypeInt");
            }
        }
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int16 ArraySize
        {
            get
            {
                return _ArraySize;
            }
            set
            {
                this.ReportPropertyChanging("ArraySize");
                _ArraySize = StructuralObject.SetValidValue(value, "ArraySize");
                this.ReportPropertyChanged("ArraySize");
            }
        }
        /// <summary>
        /// Private, so allowed types change only through AddAcceptableDataType and
        /// RemoveAcceptableDataType and are read as plain DataType values through
        /// AcceptableDataTypes.
        /// </summary>
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_AllowedTypes_FbTemplateInput", "AllowedTypes"), XmlIgnore]
        private EntityCollection<AllowedType> AllowedTypes
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AllowedType>("FBDBModel.FK_AllowedTypes_FbTemplateInput", "AllowedTypes");
            }
            set
            {
                // A null value is ignored, so a serializer that assigns null leaves the existing
                // collection in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AllowedType>("FBDBModel.FK_AllowedTypes_FbTemplateInput", "AllowedTypes", value);
                }
            }
        }
        [XmlIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbTemplateInput_FbTemplate", "FbTemplate"), SoapIgnore]
        [DataMember]
        public Configurator.Model.DataStorage.FbTemplate FbTemplate
        {
            get
            {
                // Returns the Value of the reference, which is null when no template is set or
                // loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Configurator.Model.DataStorage.FbTemplate>("FBDBModel.FK_FbTemplateInput_FbTemplate", "FbTemplate").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Configurator.Model.DataStorage.FbTemplate>("FBDBModel.FK_FbTemplateInput_FbTemplate", "FbTemplate").Value = value;
            }
        }
        /// <summary>
        /// Hidden from property grids; the setter only attaches a non-null reference object, as the
        /// collection setters do.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<Configurator.Model.DataStorage.FbTemplate> FbTemplateReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Configurator.Model.DataStorage.FbTemplate>("FBDBModel.FK_FbTemplateInput_FbTemplate", "FbTemplate");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Configurator.Model.DataStorage.FbTemplate>("FBDBModel.FK_FbTemplateInput_FbTemplate", "FbTemplate", value);
                }
            }
        }
        [DataMember]
        [XmlIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbInput_FbTemplateInput", "GrouppedFbInput"), SoapIgnore]
        public EntityCollection<Configurator.Model.DataStorage.GrouppedFbInput> GrouppedFbInputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Configurator.Model.DataStorage.GrouppedFbInput>("FBDBModel.FK_GrouppedFbInput_FbTemplateInput", "GrouppedFbInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Configurator.Model.DataStorage.GrouppedFbInput>("FBDBModel.FK_GrouppedFbInput_FbTemplateInput", "GrouppedFbInput", value);
                }
            }
        }
        /// <summary>
        /// The FbInput rows created from this template input; ClearRelatedData queues all of them
        /// for deletion.
        /// </summary>
        [SoapIgnore]
        [XmlIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbInput_FbTemplateInput", "FbInput"), DataMember]
        public EntityCollection<Configurator.Model.DataStorage.FbInput> FbInputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Configurator.Model.DataStorage.FbInput>("FBDBModel.FK_FbInput_FbTemplateInput", "FbInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Configurator.Model.DataStorage.FbInput>("FBDBModel.FK_FbInput_FbTemplateInput", "FbInput", value);
                }
            }
        }
        #endregion
        #region Additional Properties

        public FbTemplateInput()
        {
            // Both array sizes start at 1 by writing the fields directly, with no change reports;
            // Id goes through its setter so a new Guid is recorded for the detached object.
            _MaxArrayLength = 1;
            _ArraySize = 1;
            Id = Guid.NewGuid();
        }


        /// <summary>
        /// Relies on explicit conversion operators between Variant and string in both directions,
        /// so the default is stored as text in DefaultValue.
        /// </summary>
        public Variant DefValue
        {
            get
            {
                return (Variant)DefaultValue;
            }
            set
            {
                DefaultValue = (string)value;
            }
        }
        public IEnumerable<DataType> AcceptableDataTypes
        {
            get
            {
                // Deferred query: each enumeration reads the current AllowedTypes and casts each
                // DataTypeInt byte to DataType, which is why callers that change the collection
                // take a ToList snapshot first.
                return AllowedTypes.Select(at => (DataType)at.DataTypeInt);
            }
        }
        public DataType DataType
        {
            get
            {
                return (DataType)DataTypeInt;
            }
            set
            {
                DataTypeInt = (byte)value;
            }
        }
        /// <summary>
        /// Plain casts between short and ushort: in an unchecked context a stored -1 reads as
        /// 65535, and setting 40000 stores -25536.
        /// </summary>
        public UInt16 MaxArraySize
        {
            get
            {
                return (UInt16)MaxArrayLength;
            }
            set
            {
                MaxArrayLength = (Int16)value;
            }
        }
        /// <summary>
        /// Alias of InputOrder for the interface; it reports the same change.
        /// </summary>
        public Int16 Order
        {
            get
            {
                return InputOrder;
            }
            set
            {
                InputOrder = value;
            }
        }
        /// <summary>
        /// Returns the owning template through the IFB interface, or null when none is set.
        /// </summary>
        public IFB FbItem
        {
            get
            {
                return this.FbTemplate;
            }
        }
        /// <summary>
        /// An input always reports Direction.In, whatever its data.
        /// </summary>
        [Obsolete("Разобраться зачем используется это поле")]
        public Direction Direction
        {
            get
            {
                return Direction.In;
            }
        }


        public void AddAcceptableDataType(DataType dt)
        {
            // Adding a type already present does nothing, so each DataType appears at most once
            // per input.
            if (!this.AllowedTypes.Select(at => at.DataType).Contains(dt))
            {
                AllowedTypes.Add(new AllowedType(this, dt));               
            }
        }
        public void RemoveAcceptableDataType(DataType dt, DataModel dm = null)
        {
            // Removes only the first match; without a DataModel the row is only unlinked, and with
            // one it is also marked for deletion in that context.
            AllowedType at = this.AllowedTypes.Where(at1 => at1.DataType == dt).FirstOrDefault();
            if (at != null)
                AllowedTypes.Remove(at);

            if (dm != null && at != null)
                dm.DeleteObject(at);
        }
        #endregion
        #region IFbPin Members

        /// <summary>
        /// Copies the input into its own template, so the copy sits beside the source.
        /// </summary>
        public IFbLeg Duplicate()
        {
            return this.Duplicate(this.FbTemplate);
        }

        #endregion
        #region IFbLeg Members

        public IFbLeg Duplicate(FbTemplate toFb)
        {
            // Allowed types are copied from a ToList snapshot first, then the scalar values; the
            // copy gets its own new Id, so it never collides with the source key.
            FbTemplateInput newIfb = new FbTemplateInput();
            newIfb.FbTemplate = toFb;
            foreach (DataType dtTemplate in this.AcceptableDataTypes.ToList())
            {
                newIfb.AddAcceptableDataType(dtTemplate);
            }
            newIfb.ArraySize = this.ArraySize;
            newIfb.DataType = this.DataType;
            newIfb.Description = this.Description;
            newIfb.Id = Guid.NewGuid();
            newIfb.InputOrder = this.InputOrder;
            newIfb.MaxArrayLength = this.MaxArrayLength;
            newIfb.Name = this.Name;
            newIfb.DefValue = this.DefValue;
            newIfb.InputOrder = this.InputOrder;
            return newIfb;
        }

        public IFbLeg CopyTo(IFB destfb, DataModel dm)
        {
            // Finds the counterpart with the same Id in dm, which may be null before the switch
            // decides what to do.
            FbTemplateInput i = dm.FbTemplateInputs.FirstOrDefault(f => f.Id == this.Id);
            // The branch depends on this entity's state, not the counterpart's; Unchanged matches
            // no case, so an existing counterpart (or null) is returned untouched.
            switch (EntityState)
            {
                case EntityState.Added:
                case EntityState.Detached:
                    // For Added or Detached the counterpart is created only if missing, keeping
                    // the same Id and setting FbTemplateId from destfb; an existing one is left
                    // unchanged.
                    if (i == null)
                    {
                        i = new FbTemplateInput() { Id = this.Id };
                        dm.FbTemplateInputs.AddObject(i);
                        i.FbTemplateId = destfb.Id;
                        this.AssignLeg(i, dm);
                    }
                    break;
                case EntityState.Modified:
                    // A modified source with no counterpart is treated like a new one and created.
                    if (i == null)
                        goto case EntityState.Added;
                    this.AssignLeg(i, dm);
                    break;
                case EntityState.Deleted:
                    // The counterpart is marked deleted in dm and still returned, so the caller
                    // gets the deleted entity or null.
                    if (i != null)
                        dm.DeleteObject(i);
                    break;
            }
            return i;
        }

        /// <summary>
        /// Makes the target's allowed types equal to this entity's, removing surplus ones with dm
        /// so they are deleted, then adding missing ones; it copies the scalar values last.
        /// </summary>
        private void AssignLeg(FbTemplateInput to, DataModel dm)
        {
            // The ToList snapshot is needed because RemoveAcceptableDataType changes the
            // collection being read, which would otherwise throw during enumeration.
            foreach (DataType dtTemplate in to.AcceptableDataTypes.ToList())
            {
                if (!this.AcceptableDataTypes.Contains(dtTemplate)) // если в образце отсутствует, то удалить из приёмника
                    to.RemoveAcceptableDataType(dtTemplate, dm);
            }
            foreach (DataType dt in this.AcceptableDataTypes.ToList())
            {
                to.AddAcceptableDataType(dt);
            }
            to.ArraySize = this.ArraySize;
            to.DataType = this.DataType;
            to.DefValue = this.DefValue;
            to.Description = this.Description;
            to.InputOrder = this.InputOrder;
            to.MaxArrayLength = this.MaxArrayLength;
            // A null source name is replaced by a fixed placeholder, because the target's Name
            // setter rejects null.
            to.Name = this.Name == null ? "<имя не задано>" : this.Name;
        }        

        /// <summary>
        /// The caller deletes the gathered entities later; each collection is copied with ToList
        /// before removal because removing while enumerating the live collection throws.
        /// </summary>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
            foreach (AllowedType at in this.AllowedTypes.ToList())
            {
                entitiestodelete.Add(at);
                this.AllowedTypes.Remove(at);
            }
            foreach (FbInput fi in this.FbInputs.ToList())
            {
                entitiestodelete.Add(fi);
                this.FbInputs.Remove(fi);
            }
        }
        #endregion

        #region IFbLeg Members
        /// <summary>
        /// Explicit IFbLeg member that exposes the short column as ushort; for example, a stored -1
        /// reads as 65535.
        /// </summary>
        ushort IFbLeg.ArraySize
        {
            get
            {
                return (ushort)this.ArraySize;
            }
            set
            {
                this.ArraySize = (short)value;
            }
        }
        #endregion

        #region Group Related
        /// <summary>
        /// These plain auto-properties carry neither EDM nor DataMember attributes, so the entity
        /// model does not map them and the data contract serializer skips them.
        /// </summary>
        public string PreferedAddress
        {
            get;
            set;
        }

        public byte Flags
        {
            get;
            set;
        }
        #endregion
    }
}
