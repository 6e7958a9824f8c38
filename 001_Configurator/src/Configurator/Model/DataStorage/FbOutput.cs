/*
 * An Entity Framework entity (an EntityObject mapped to the FBDBModel "FbOutput" type) that stores
 * one output of a function-block scheme item. It uses the same change-notifying setter pattern as
 * the input entity. Its navigation properties reach the collection of FbInputs linked through
 * FK_FbInput_FbOutput, the source FbTemplateOutput and the owning SchemeItem. The public
 * constructor fills the columns from a template output. CopyTo and DuplicateTo mirror or clone the
 * output into a DataModel. ClearRelatedData unlinks every connected input before the output is
 * removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.Enums;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using Renlenor.Arm.Display.Interfaces;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// IsReference = true keeps object identity under DataContract serialization, which matters
    /// because outputs and inputs reference each other.
    /// </summary>
    [DataContract(IsReference=true), Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "FBDBModel", Name = "FbOutput")]
    public class FbOutput : EntityObject, IFbOutput, IFbLeg
    {

        #region Factory Method
    
        /// <summary>
        /// Create a new FbOutput object.
        /// </summary>
        /// <param name="schemeItemId">Initial value of the SchemeItemId property.</param>
        /// <param name="dataTypeInt">Initial value of the DataTypeInt property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="templateOutpuId">Initial value of the TemplateOutpuId property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="isStoredRegister">Initial value of the IsStoredRegister property.</param>
        public static FbOutput CreateFbOutput(global::System.Guid schemeItemId, global::System.Byte dataTypeInt, global::System.String name, global::System.Guid templateOutpuId, global::System.Int16 arraySize, global::System.Guid id, global::System.Boolean isStoredRegister)
        {
            // The private constructor's fresh Guid is replaced by the supplied id at the end of
            // this initializer.
            return new FbOutput()
            {
                SchemeItemId = schemeItemId,
                DataTypeInt = dataTypeInt,
                Name = name,
                TemplateOutpuId = templateOutpuId,
                ArraySize = arraySize,
                Id = id,
                IsStoredRegister = isStoredRegister
            };
        }
        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// Foreign key of the owning scheme item; the copy methods set it directly.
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // Non-nullable: assigning null throws, hence the placeholder name used by
                // AssignLeg and DuplicateTo.
                this._Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public global::System.String Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                this._Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;
    
        /// <summary>
        /// Key of the template output this output was created from; the constructor sets it
        /// together with the FbTemplateOutput navigation property.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Guid TemplateOutpuId
        {
            get
            {
                return this._TemplateOutpuId;
            }
            set
            {
                this.ReportPropertyChanging("TemplateOutpuId");
                this._TemplateOutpuId = StructuralObject.SetValidValue(value, "TemplateOutpuId");
                this.ReportPropertyChanged("TemplateOutpuId");
            }
        }
        private global::System.Guid _TemplateOutpuId;
    
        /// <summary>
        /// Nullable column that PreferedAddress reads and writes, so an address set through IFbLeg
        /// is persisted.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public global::System.String Address
        {
            get
            {
                return this._Address;
            }
            set
            {
                this.ReportPropertyChanging("Address");
                this._Address = StructuralObject.SetValidValue(value, true, "Address");
                this.ReportPropertyChanged("Address");
            }
        }
        private global::System.String _Address;
    
        /// <summary>
        /// Stored as Int16; IFbLeg sees it as ushort through the explicit implementation below.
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
                // An assignment of the same key is skipped and raises no change events.
                if (this._Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    this._Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
    
        /// <summary>
        /// Non-nullable flag; the template-based constructor always starts it as false, and the
        /// copy methods carry it over.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public global::System.Boolean IsStoredRegister
        {
            get
            {
                return this._IsStoredRegister;
            }
            set
            {
                this.ReportPropertyChanging("IsStoredRegister");
                this._IsStoredRegister = StructuralObject.SetValidValue(value, "IsStoredRegister");
                this.ReportPropertyChanged("IsStoredRegister");
            }
        }
        private global::System.Boolean _IsStoredRegister;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Inputs on the other end of FK_FbInput_FbOutput. The setter only initializes the
        /// collection from a non-null value, so null is ignored.
        /// </summary>
        [DataMemberAttribute()]
        [XmlIgnore]
        [SoapIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbInput_FbOutput", "FbInput")]
        public EntityCollection<FbInput> FbInputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbInput>("FBDBModel.FK_FbInput_FbOutput", "FbInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbInput>("FBDBModel.FK_FbInput_FbOutput", "FbInput", value);
                }
            }
        }
    
        /// <summary>
        /// Template output; Order, MaxArraySize and AcceptableDataTypes read through it, so it must
        /// be reachable when they are used.
        /// </summary>
        [SoapIgnore]
        [DataMemberAttribute()]
        [XmlIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbOutput_FbTemplateOutput", "FbTemplateOutput")]
        public FbTemplateOutput FbTemplateOutput
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_FbOutput_FbTemplateOutput", "FbTemplateOutput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_FbOutput_FbTemplateOutput", "FbTemplateOutput").Value = value;
            }
        }
        [Browsable(false)]
        [DataMember]
        public EntityReference<FbTemplateOutput> FbTemplateOutputReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_FbOutput_FbTemplateOutput", "FbTemplateOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateOutput>("FBDBModel.FK_FbOutput_FbTemplateOutput", "FbTemplateOutput", value);
                }
            }
        }
    
        /// <summary>
        /// Owning scheme item, also exposed as IFbLeg.FbItem.
        /// </summary>
        [SoapIgnore]
        [DataMemberAttribute()]
        [XmlIgnore]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbOutput_SchemeItem", "SchemeItem")]
        public SchemeItem SchemeItem
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbOutput_SchemeItem", "SchemeItem").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbOutput_SchemeItem", "SchemeItem").Value = value;
            }
        }
        [DataMember]
        [Browsable(false)]
        public EntityReference<SchemeItem> SchemeItemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbOutput_SchemeItem", "SchemeItem");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SchemeItem>("FBDBModel.FK_FbOutput_SchemeItem", "SchemeItem", value);
                }
            }
        }

        #endregion
        /// <summary>
        /// Every instance starts with a new Guid key; the factory and CopyTo overwrite it when
        /// needed.
        /// </summary>
        private FbOutput()
        {
            Id = Guid.NewGuid();
        }
        /// <summary>
        /// Copies type, size, name and description from the template output; outp must not be null
        /// because its Id is read.
        /// </summary>
        public FbOutput(FbTemplateOutput outp, SchemeItem schemeItem) : this()
        {
            FbTemplateOutput = outp;
            TemplateOutpuId = outp.Id;

            SchemeItem = schemeItem;
            ArraySize = outp.ArraySize;
            DataType = outp.DataType;
            Name = outp.Name;
            Description = outp.Description;
            IsStoredRegister = false;
        }
        /// <summary>
        /// Both the getter and the setter go to the template's OutputOrder, so setting Order
        /// changes the shared template rather than a column of this output.
        /// </summary>
        public Int16 Order { get { return FbTemplateOutput.OutputOrder; } set { FbTemplateOutput.OutputOrder = value; } }
        /// <summary>
        /// Read from the template's MaxArrayLength; any assignment throws
        /// InvalidOperationException.
        /// </summary>
        public UInt16 MaxArraySize { get { return (UInt16)FbTemplateOutput.MaxArrayLength; } set { throw new InvalidOperationException(); } }
        /// <summary>
        /// Enum stored as its byte value in DataTypeInt.
        /// </summary>
        public DataType DataType { get { return (DataType)this.DataTypeInt; } set { DataTypeInt = (Byte)value; } }
        [Obsolete("Разобраться зачем используется это поле")]
        public Direction Direction { get { return Direction.Out; } }
        /// <summary>
        /// Delegates to the template; Add/RemoveAcceptableDataType throw NotSupportedException for
        /// scheme-item outputs.
        /// </summary>
        public IEnumerable<DataType> AcceptableDataTypes { get { return FbTemplateOutput.AcceptableDataTypes; } }

        /// <summary>
        /// Calls through IFbLeg always get InvalidOperationException; DuplicateTo is the copying
        /// path.
        /// </summary>
        public IFbLeg Duplicate()
        {
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Explicit IFbLeg member that returns the owning SchemeItem.
        /// </summary>
        IFB IFbLeg.FbItem
        {
            get { return SchemeItem; }
        }
        /// <summary>
        /// Backed by the mapped Address column, unlike the input's auto-property, so its value is
        /// stored and copied.
        /// </summary>
        public string PreferedAddress
        {
            get
            {
                return this.Address;
            }
            set
            {
                this.Address = value;
            }
        }

        public void AddAcceptableDataType(DataType dt)
        {
            throw new NotSupportedException();
        }

        public void RemoveAcceptableDataType(DataType dt, DataModel dm = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Mirrors this output into dm by Id according to its own EntityState. When it is Detached
        /// or Added, a new output with the same Id is added under destfb, and the call throws if
        /// that Id already exists. When it is Modified, the columns are copied onto the existing
        /// output. When it is Deleted, the found output is deleted. Any other state leaves dm
        /// untouched and returns the lookup result, possibly null.
        /// </summary>
        public IFbLeg CopyTo(IFB destfb, DataModel dm)
        {
            var fboutput = dm.FbOutputs.Where(f => f.Id == Id).FirstOrDefault();
            switch (EntityState)
            {
                case System.Data.EntityState.Detached:
                case System.Data.EntityState.Added:
                    if (fboutput == null)
                    {
                        // Keeping the source Id lets later Modified and Deleted calls locate this
                        // copy.
                        fboutput = new FbOutput() { Id = this.Id };
                        dm.FbOutputs.AddObject(fboutput);
                        fboutput.SchemeItemId = destfb.Id;
                        AssignLeg(fboutput, dm);
                    }
                    else
                    {
                        throw new InvalidOperationException("Добавляем уже существующий ФБ!!!");
                    }
                    break;
                case System.Data.EntityState.Modified:
                    AssignLeg(fboutput, dm);
                    break;
                case System.Data.EntityState.Deleted:
                    dm.DeleteObject(fboutput);
                    break;
            }
            return fboutput;
        }
        /// <summary>
        /// Copies scalar columns only; connected inputs and SchemeItemId are not touched.
        /// </summary>
        private void AssignLeg(FbOutput to, DataModel dm)
        {
            to.ArraySize = ArraySize;
            to.DataType = DataType;
            to.Description = this.Description;

            // Placeholder used because the Name setter rejects null.
            to.Name = Name == null ? "<имя не задано>" : Name;
            to.Address = Address;
            
           to.IsStoredRegister = IsStoredRegister;
            // PreferedAddress writes the Address column again, so to.Address ends with this
            // output's Address either way.
            to.PreferedAddress = PreferedAddress;
            to.TemplateOutpuId = TemplateOutpuId;
        }

        /// <summary>
        /// Detaches every input connected to this output by clearing its FbOutput reference. The
        /// list is not used here.
        /// </summary>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
            // ToList takes a snapshot first, because clearing each input's reference removes it
            // from FbInputs while the loop runs.
            foreach (var input in FbInputs.ToList())
            {
                input.FbOutput = null;
            }
        }

        /// <summary>
        /// Clones this output with a new Guid under fb. FbInputs is not copied, so the clone starts
        /// with no connected inputs.
        /// </summary>
        internal void DuplicateTo(SchemeItem fb, DataModel dm)
        {
            var fboutput = new FbOutput() { Id = Guid.NewGuid() };
            dm.FbOutputs.AddObject(fboutput);
            fboutput.SchemeItemId = fb.Id;
            fboutput.ArraySize = ArraySize;
            fboutput.DataType = DataType;
            fboutput.Description = Description;
            fboutput.Name = Name == null ? "<имя не задано>" : Name;
            fboutput.Address = Address;

            fboutput.IsStoredRegister = IsStoredRegister;
            fboutput.PreferedAddress = PreferedAddress;
            fboutput.TemplateOutpuId = TemplateOutpuId;
            // Adding the clone to the scheme item's collection sets the relationship in the object
            // graph, alongside SchemeItemId.
            fb.FbOutputs.Add(fboutput);
        }


        /// <summary>
        /// Unchecked conversion between Int16 and ushort: −1 reads as 65535, and 40000 is stored as
        /// −25536.
        /// </summary>
        ushort IFbLeg.ArraySize
        {
            get { return (UInt16) ArraySize; }
            set { ArraySize = (Int16) value;  }
        }


        /// <summary>
        /// Always returns a fixed placeholder; assignments are discarded.
        /// </summary>
        public string HumanName { get { return "<noname>"; } set { } }

        /// <summary>
        /// Unmapped auto-property: it is not persisted and not copied by AssignLeg or DuplicateTo.
        /// </summary>
        public byte Flags { get; set;}
    }
}
