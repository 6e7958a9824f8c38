/*
 * An Entity Framework entity (an EntityObject mapped to the FBDBModel "FbInput" type) that stores
 * one input of a function-block scheme item. Every mapped scalar setter calls
 * ReportPropertyChanging before the write and ReportPropertyChanged after it, so the object
 * context can record original and current values. The navigation properties reach the connected
 * FbOutput, the source FbTemplateInput and the owning SchemeItem through the relationship manager.
 * The public constructor fills the columns from a template input. Wrapper properties such as
 * DefValue, Order and DataType translate between the stored columns and the IFbInput/IFbLeg view.
 * CopyTo mirrors this input into another DataModel according to its own EntityState, and
 * DuplicateTo adds a copy with a new Id to a given scheme item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.Enums;
using System.Data.Objects.DataClasses;
using Renlenor.Interfaces.Client;
using Renlenor.Arm.Display.Interfaces;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// IsReference = true makes DataContract serialization keep object identity, so references
    /// shared between inputs, outputs and scheme items are written once instead of being repeated
    /// or looping.
    /// </summary>
    [DataContract(IsReference = true), Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "FBDBModel", Name = "FbInput")]
    public class FbInput : EntityObject, IFbInput, IFbLeg, ITrackable
    {

        #region Factory Method

        /// <summary>
        /// Create a new FbInput object.
        /// </summary>
        /// <param name="schemeItemId">Initial value of the SchemeItemId property.</param>
        /// <param name="dataTypeInt">Initial value of the DataTypeInt property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="inputOrder">Initial value of the InputOrder property.</param>
        /// <param name="defaultValue">Initial value of the DefaultValue property.</param>
        /// <param name="templateInputId">Initial value of the TemplateInputId property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        /// <param name="id">Initial value of the Id property.</param>
        public static FbInput CreateFbInput(global::System.Guid schemeItemId, global::System.Byte dataTypeInt, global::System.String name, global::System.Byte inputOrder, global::System.String defaultValue, global::System.Guid templateInputId, global::System.Int16 arraySize, global::System.Guid id)
        {
            // The private constructor has already assigned a fresh Guid, so the Id assignment at
            // the end of this initializer replaces it with the caller's id.
            return new FbInput()
            {
                SchemeItemId = schemeItemId,
                DataTypeInt = dataTypeInt,
                Name = name,
                InputOrder = inputOrder,
                DefaultValue = defaultValue,
                TemplateInputId = templateInputId,
                ArraySize = arraySize,
                Id = id
            };
        }
        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// Foreign key of the owning scheme item; CopyTo and DuplicateTo set this column directly
        /// instead of the SchemeItem navigation property.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Guid SchemeItemId
        {
            get
            {
                return this._SchemeItemId;
            }
            set
            {
                this.ReportPropertyChanging("SchemeItemId");
                this._SchemeItemId = StructuralObject.SetValidValue(value, "SchemeItemId");
                this.ReportPropertyChanged("SchemeItemId");
            }
        }
        private global::System.Guid _SchemeItemId;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Byte DataTypeInt
        {
            get
            {
                return this._DataTypeInt;
            }
            set
            {
                this.ReportPropertyChanging("DataTypeInt");
                this._DataTypeInt = StructuralObject.SetValidValue(value, "DataTypeInt");
                this.ReportPropertyChanged("DataTypeInt");
            }
        }
        private global::System.Byte _DataTypeInt;
    
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // The false argument marks the column as non-nullable, so assigning null to Name
                // throws instead of storing it; this is why the copy methods substitute a
                // placeholder name.
                this._Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.String Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                // The true argument allows null, so Description may be left unset.
                this._Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Byte InputOrder
        {
            get
            {
                return this._InputOrder;
            }
            set
            {
                this.ReportPropertyChanging("InputOrder");
                this._InputOrder = StructuralObject.SetValidValue(value, "InputOrder");
                this.ReportPropertyChanged("InputOrder");
            }
        }
        private global::System.Byte _InputOrder;
    
        /// <summary>
        /// The only nullable Guid column here, so an input may have no value in it; the copy
        /// methods pass it through unchanged.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<global::System.Guid> OutputId
        {
            get
            {
                return this._OutputId;
            }
            set
            {
                this.ReportPropertyChanging("OutputId");
                this._OutputId = StructuralObject.SetValidValue(value, "OutputId");
                this.ReportPropertyChanged("OutputId");
            }
        }
        private Nullable<global::System.Guid> _OutputId;
    
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.String DefaultValue
        {
            get
            {
                return this._DefaultValue;
            }
            set
            {
                this.ReportPropertyChanging("DefaultValue");
                // Non-nullable string that holds the default value in text form; DefValue is the
                // Variant view of the same column.
                this._DefaultValue = StructuralObject.SetValidValue(value, false, "DefaultValue");
                this.ReportPropertyChanged("DefaultValue");
            }
        }
        private global::System.String _DefaultValue;
    
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Guid TemplateInputId
        {
            get
            {
                return this._TemplateInputId;
            }
            set
            {
                this.ReportPropertyChanging("TemplateInputId");
                this._TemplateInputId = StructuralObject.SetValidValue(value, "TemplateInputId");
                this.ReportPropertyChanged("TemplateInputId");
            }
        }
        private global::System.Guid _TemplateInputId;
    
        /// <summary>
        /// Stored as Int16 while IFbLeg exposes it as ushort; see the explicit IFbLeg.ArraySize
        /// implementation at the end of the class.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Int16 ArraySize
        {
            get
            {
                return this._ArraySize;
            }
            set
            {
                this.ReportPropertyChanging("ArraySize");
                this._ArraySize = StructuralObject.SetValidValue(value, "ArraySize");
                this.ReportPropertyChanged("ArraySize");
            }
        }
        private global::System.Int16 _ArraySize;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public global::System.Guid Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // The equality check skips an assignment of the same key, so no change events are
                // raised for it.
                if (this._Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    this._Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        #endregion

        #region Navigation Properties
     
        /// <summary>
        /// Resolves the related FbOutput by relationship and role name; Value is null when no
        /// output is attached or the reference is not loaded. XmlIgnore and SoapIgnore keep this
        /// graph out of those serializers, while DataMember still includes it for DataContract
        /// serialization.
        /// </summary>
        [DataMemberAttribute()]
        [XmlIgnore]
        [SoapIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbInput_FbOutput", "FbOutput")]
        public FbOutput FbOutput
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbOutput>("FBDBModel.FK_FbInput_FbOutput", "FbOutput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbOutput>("FBDBModel.FK_FbInput_FbOutput", "FbOutput").Value = value;
            }
        }
        /// <summary>
        /// Exposes the EntityReference itself (for example for Load or IsLoaded); the setter only
        /// initializes the reference when given a non-null value, so assigning null is ignored.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public EntityReference<FbOutput> FbOutputReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbOutput>("FBDBModel.FK_FbInput_FbOutput", "FbOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbOutput>("FBDBModel.FK_FbInput_FbOutput", "FbOutput", value);
                }
            }
        }
    
        /// <summary>
        /// Template input this input was created from; Order, MaxArraySize and AcceptableDataTypes
        /// read through it, so it must be reachable when they are used.
        /// </summary>
        [DataMemberAttribute()]
        [XmlIgnore]
        [SoapIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbInput_FbTemplateInput", "FbTemplateInput")]
        public FbTemplateInput FbTemplateInput
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_FbInput_FbTemplateInput", "FbTemplateInput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_FbInput_FbTemplateInput", "FbTemplateInput").Value = value;
            }
        }
        [DataMember]
        [Browsable(false)]
        public EntityReference<FbTemplateInput> FbTemplateInputReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_FbInput_FbTemplateInput", "FbTemplateInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateInput>("FBDBModel.FK_FbInput_FbTemplateInput", "FbTemplateInput", value);
                }
            }
        }
    
        /// <summary>
        /// Owning scheme item; also returned as IFbLeg.FbItem.
        /// </summary>
        [SoapIgnore]
        [DataMemberAttribute()]
        [XmlIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbInput_SchemeItem", "SchemeItem")]
        public SchemeItem SchemeItem
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbInput_SchemeItem", "SchemeItem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbInput_SchemeItem", "SchemeItem").Value = value;
            }
        }
        [DataMember]
        [Browsable(false)]
        public EntityReference<SchemeItem> SchemeItemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbInput_SchemeItem", "SchemeItem");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SchemeItem>("FBDBModel.FK_FbInput_SchemeItem", "SchemeItem", value);
                }
            }
        }

        #endregion
        /// <summary>
        /// Every instance starts with a new Guid key; the factory and CopyTo overwrite it when they
        /// need a specific Id.
        /// </summary>
        private FbInput()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Builds a scheme-item input from a template input; inp is dereferenced right away, so it
        /// must not be null.
        /// </summary>
        public FbInput(FbTemplateInput inp, SchemeItem schemeItem)
            : this()
        {
            FbTemplateInput = inp;
            // The key column is set alongside the navigation property so that the foreign key
            // value holds the template's Id from the start.
            TemplateInputId = inp.Id;

            SchemeItem = schemeItem;
            // These go through the wrapper properties: the Variant is converted to the
            // DefaultValue string, and the Int16 order is narrowed to the Byte InputOrder column.
            DefValue = inp.DefValue;
            Order = inp.Order;
            ArraySize = inp.ArraySize;
            DataType = inp.DataType;
            Name = inp.Name;
            Description = inp.Description;
        }

        /// <summary>
        /// Converts between the stored string and Variant through Variant's conversion operators in
        /// both directions.
        /// </summary>
        public Variant DefValue { get { return (Variant)DefaultValue; } set { DefaultValue = (String)value; } }

        /// <summary>
        /// The getter reads the template's InputOrder, while the setter writes this entity's own
        /// InputOrder column. The setter casts unchecked, so for example 300 is stored as 44 (300 −
        /// 256).
        /// </summary>
        public Int16 Order { get { return FbTemplateInput.InputOrder; } set { InputOrder = (Byte)value; } }
        /// <summary>
        /// Read from the template's MaxArrayLength and cast to UInt16; any assignment throws
        /// InvalidOperationException.
        /// </summary>
        public UInt16 MaxArraySize { get { return (UInt16) FbTemplateInput.MaxArrayLength; } set { throw new InvalidOperationException(); } }
        /// <summary>
        /// The enum is stored as its byte value in DataTypeInt and cast back on read.
        /// </summary>
        public DataType DataType { get { return (DataType)this.DataTypeInt; } set { DataTypeInt = (Byte) value; } }
        /// <summary>
        /// Inputs always report Direction.In.
        /// </summary>
        [Obsolete("Разобраться зачем используется это поле")]
        public Direction Direction { get { return Direction.In; } }

        /// <summary>
        /// Delegates to the template; scheme-item inputs cannot change this set, since
        /// AddAcceptableDataType and RemoveAcceptableDataType throw.
        /// </summary>
        public IEnumerable<DataType> AcceptableDataTypes { get { return FbTemplateInput.AcceptableDataTypes; } }
                   
        /// <summary>
        /// Calls through IFbLeg always get InvalidOperationException; DuplicateTo is the copying
        /// path for inputs.
        /// </summary>
        public IFbLeg Duplicate()
        {
            throw new System.InvalidOperationException();
        }

        #region ITracking
        /// <summary>
        /// Plain auto-properties with no EDM mapping, so Entity Framework does not store them.
        /// </summary>
        public bool Tracking { get; set; }
        public ETrackingInfo TrackingState { get; set; }

        public void DropChangesRecursive()
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Explicit IFbLeg member that returns the owning SchemeItem as the leg's function block.
        /// </summary>
        IFB IFbLeg.FbItem
        {
            get { return SchemeItem; }
        }

        public void AddAcceptableDataType(DataType dt)
        {
            throw new InvalidOperationException("Нельзя добавлять доступные типы элементам схемы");
        }



        public void RemoveAcceptableDataType(DataType dt, DataModel dm = null)
        {
            throw new InvalidOperationException("Нельзя удалять доступные типы у элементов схемы");
        }



        /// <summary>
        /// Mirrors this input into dm by Id, choosing the action from this entity's own state. When
        /// it is Detached or Added, a new FbInput with the same Id is added under destfb and its
        /// columns are copied; it throws if dm already holds that Id. When it is Modified, the
        /// columns are copied onto the input found in dm. When it is Deleted, that input is deleted
        /// from dm. In any other state nothing is done, and the returned value is whatever the
        /// lookup found, possibly null.
        /// </summary>
        public IFbLeg CopyTo(IFB destfb, DataModel dm)
        {
            var fbnput = dm.FbInputs.Where(f => f.Id == Id).FirstOrDefault();
            switch (EntityState)
            {
                case System.Data.EntityState.Detached:
                case System.Data.EntityState.Added:
                    if (fbnput == null)
                    {
                        // Reusing this.Id keeps the copy findable by the same key, which the
                        // Modified and Deleted branches of later calls depend on.
                        fbnput = new FbInput() { Id = this.Id };
                        dm.FbInputs.AddObject(fbnput);
                        // Only the foreign key column is set; no navigation references are copied
                        // to the new entity.
                        fbnput.SchemeItemId = destfb.Id;
                        AssignLeg(fbnput, dm);
                    }
                    else
                    {
                        throw new InvalidOperationException("Добавляем уже существующий ФБ!!!");
                    }
                    break;
                case System.Data.EntityState.Modified:
                    AssignLeg(fbnput, dm);
                    break;
                case System.Data.EntityState.Deleted:
                    dm.DeleteObject(fbnput);
                    break;
            }
            return fbnput;
        }
        /// <summary>
        /// Copies the scalar columns only; SchemeItemId is left to the caller, and the navigation
        /// properties are left alone.
        /// </summary>
        private void AssignLeg(FbInput to, DataModel dm)
        {
          
            to.ArraySize = ArraySize;
            to.DataType = DataType;
            to.DefValue = DefValue;
            to.Description = Description;
            to.InputOrder = InputOrder;
            // A null Name is replaced with a fixed placeholder because the Name setter rejects
            // null.
            to.Name = Name == null ? "<имя не задано>" : Name;
            to.OutputId = this.OutputId;
            to.TemplateInputId = this.TemplateInputId;
        }



        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {

        }

        /// <summary>
        /// Adds a copy of this input to dm under the scheme item fb. Unlike CopyTo, the copy gets a
        /// new Guid key, so it can live alongside the source. OutputId is copied as well, so the
        /// duplicate keeps the same value in that column.
        /// </summary>
        internal void DuplicateTo(SchemeItem fb, DataModel dm)
        {
            var fbnput = new FbInput() { Id = Guid.NewGuid() };
            dm.FbInputs.AddObject(fbnput);
            fbnput.SchemeItemId = fb.Id;
            fbnput.ArraySize = ArraySize;
            fbnput.DataType = DataType;
            fbnput.DefValue = DefValue;
            fbnput.Description = Description;
            fbnput.InputOrder = InputOrder;
            fbnput.Name = Name == null ? "<имя не задано>" : Name;
            fbnput.OutputId = this.OutputId;
            fbnput.TemplateInputId = this.TemplateInputId;
            // Adding the copy to the scheme item's collection also sets the relationship in the
            // object graph, next to the SchemeItemId column set above.
            fb.FbInputs.Add(fbnput);
        }


        /// <summary>
        /// Converts between the stored Int16 and IFbLeg's ushort without checks: −1 reads as 65535,
        /// and 40000 is stored as −25536.
        /// </summary>
        ushort IFbLeg.ArraySize
        {
            get { return (UInt16) ArraySize; }
            set { ArraySize = (Int16) value; }
        }
        /// <summary>
        /// Unmapped auto-properties, so they are not persisted; AssignLeg and DuplicateTo do not
        /// copy them.
        /// </summary>
        public string PreferedAddress { get; set; }
        public Byte Flags { get;set; }
    }
}
