/*
 * Maps an Entity Framework entity for one variable of an FbTemplate. Its columns are exposed as
 * change-tracked properties, and its links to the owning template, to allowed types and to
 * FbVariable rows are navigation properties managed by the RelationshipManager. It implements
 * IFbVariable and IFbLeg with a facade like that of FbTemplateOutput, converting the byte data
 * type to DataType, VariableOrder to Order and the Int16 ArraySize to ushort. Description,
 * MaxArraySize and the allowed-type members are answered with fixed values or do nothing, so
 * copying and duplicating move only the scalar columns. CopyTo mirrors this entity into a second
 * DataModel by Id according to its EntityState, and ClearRelatedData hands child rows to the
 * caller for deletion.
 */
#region Using directives

using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Data.Objects.DataClasses;
using System;
using Configurator.Interfaces;
using Configurator.Enums;
using Renlenor.Arm.Display.Interfaces;

#endregion

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// Unlike FbTemplateOutput, this entity has no mapped Description or MaxArrayLength column and
    /// no HumanName property. Each mapped setter reports the change to the Entity Framework change
    /// tracker.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "FBDBModel", Name = "FbTemplateVariable")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class FbTemplateVariable : EntityObject, IFbVariable, IFbLeg
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FbTemplateVariable object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="fbTemplateId">Initial value of the FbTemplateId property.</param>
        /// <param name="dataTypeInt">Initial value of the DataTypeInt property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="variableOrder">Initial value of the VariableOrder property.</param>
        public static FbTemplateVariable CreateFbTemplateVariable(global::System.Guid id, global::System.Guid fbTemplateId, global::System.Byte dataTypeInt, global::System.Int16 arraySize, global::System.String name, global::System.Int16 variableOrder)
        {
            // Goes through the parameterless constructor, so ArraySize starts at 1 and Id at a
            // fresh Guid before the arguments overwrite them. PreferedAddress is left null.
            FbTemplateVariable fbTemplateVariable = new FbTemplateVariable();
            fbTemplateVariable.Id = id;
            fbTemplateVariable.FbTemplateId = fbTemplateId;
            fbTemplateVariable.DataTypeInt = dataTypeInt;
            fbTemplateVariable.ArraySize = arraySize;
            fbTemplateVariable.Name = name;
            fbTemplateVariable.VariableOrder = variableOrder;
            return fbTemplateVariable;
        }

        /// <summary>
        /// Backing fields for the mapped columns. _PreferedAddress is the only nullable one, and
        /// the constructor seeds _ArraySize to 1 without reporting a change.
        /// </summary>
        private Guid _Id;
        private Guid _FbTemplateId;
        private string _PreferedAddress;
        private byte _DataTypeInt;
        private Int16 _ArraySize;
        private string _Name;
        private Int16 _VariableOrder;
        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // The key is the only setter that reports nothing when the assigned value equals
                // the current one.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    this._Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid FbTemplateId
        {
            get
            {
                return _FbTemplateId;
            }
            set
            {
                this.ReportPropertyChanging("FbTemplateId");
                this._FbTemplateId = StructuralObject.SetValidValue(value, "FbTemplateId");
                this.ReportPropertyChanged("FbTemplateId");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String PreferedAddress
        {
            get
            {
                return _PreferedAddress;
            }
            set
            {
                this.ReportPropertyChanging("PreferedAddress");
                this._PreferedAddress = StructuralObject.SetValidValue(value, true, "PreferedAddress");
                this.ReportPropertyChanged("PreferedAddress");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte DataTypeInt
        {
            get
            {
                return _DataTypeInt;
            }
            set
            {
                this.ReportPropertyChanging("DataTypeInt");
                this._DataTypeInt = StructuralObject.SetValidValue(value, "DataTypeInt");
                this.ReportPropertyChanged("DataTypeInt");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 ArraySize
        {
            get
            {
                return _ArraySize;
            }
            set
            {
                this.ReportPropertyChanging("ArraySize");
                this._ArraySize = StructuralObject.SetValidValue(value, "ArraySize");
                this.ReportPropertyChanged("ArraySize");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // Name is non-nullable, so SetValidValue throws on null. AssignLeg and Duplicate
                // substitute a placeholder for a null Name for this reason.
                this._Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 VariableOrder
        {
            get
            {
                return _VariableOrder;
            }
            set
            {
                this.ReportPropertyChanging("VariableOrder");
                this._VariableOrder = StructuralObject.SetValidValue(value, "VariableOrder");
                this.ReportPropertyChanged("VariableOrder");
            }
        }
        #endregion

        #region Navigation Properties

        /// <summary>
        /// This collection is private, and within this class it is read only by ClearRelatedData,
        /// since the allowed-type methods here do nothing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_AllowedTypes_FbTemplateVariable", "AllowedTypes")]
        [System.Xml.Serialization.SoapIgnore]
        [System.Xml.Serialization.XmlIgnore]
        private EntityCollection<AllowedType> AllowedTypes
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AllowedType>("FBDBModel.FK_AllowedTypes_FbTemplateVariable", "AllowedTypes");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AllowedType>("FBDBModel.FK_AllowedTypes_FbTemplateVariable", "AllowedTypes", value);
                }
            }
        }
    
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbTemplateVariable_FbTemplate", "FbTemplate")]
        [System.Xml.Serialization.SoapIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public FbTemplate FbTemplate
        {
            get
            {
                // Returns the related template through its EntityReference, or null when none is
                // referenced.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateVariable_FbTemplate", "FbTemplate").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateVariable_FbTemplate", "FbTemplate").Value = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        [BrowsableAttribute(false)]
        public EntityReference<FbTemplate> FbTemplateReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateVariable_FbTemplate", "FbTemplate");
            }
            // A null assignment is ignored and keeps the current reference.
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateVariable_FbTemplate", "FbTemplate", value);
                }
            }
        }
    
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_Variable_FbTemplateVariable1", "FbVariable")]
        [System.Xml.Serialization.SoapIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public EntityCollection<FbVariable> FbVariables
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbVariable>("FBDBModel.FK_Variable_FbTemplateVariable1", "FbVariable");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbVariable>("FBDBModel.FK_Variable_FbTemplateVariable1", "FbVariable", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// _ArraySize is seeded on the field without a change report, while Id goes through its
        /// setter. Each new instance therefore starts with a fresh Guid, which CopyTo and Duplicate
        /// then overwrite.
        /// </summary>
        public FbTemplateVariable()
        {
            _ArraySize = 1;
            Id = Guid.NewGuid();
        }

        public Configurator.Enums.DataType DataType
        {
            get
            {
                // Any stored byte is cast to DataType, even one that matches no named member. The
                // setter narrows the enum value back to a byte.
                return (DataType)DataTypeInt;
            }

            set
            {
                DataTypeInt=(byte)value;
            }
        }

        public IFB FbItem
        {
            get
            {
                return FbTemplate;
            }
        }

        public short Order
        {
            get
            {
                // Order is the interface name for the VariableOrder column.
                return VariableOrder;
            }
            set
            {
                VariableOrder = value;
            }
        }

        [Obsolete("Разобраться зачем используется это поле")]
        public Direction Direction { get { return Direction.None; } }

        public IFbLeg CopyTo(IFB destfb, DataModel dm)
        {
            // Finds a row in dm with the same Id, so the copy keeps the source key and repeated
            // calls reach the same row.
            FbTemplateVariable targetvar = dm.FbTemplateVariables.Where(f => f.Id == Id).FirstOrDefault();

            // The branch depends on the source's own EntityState. Detached or Added sources create
            // a missing copy, and Modified sources update an existing copy or fall back to
            // creation. Deleted sources remove the copy, and Unchanged hits no case and returns
            // the lookup result, possibly null.
            switch (EntityState)
            {
                case EntityState.Detached:
                case EntityState.Added:
                    {
                        // When a copy already exists, it is returned without its values being
                        // refreshed.
                        if (targetvar == null)
                        {
                            // The object joins dm before FbTemplateId and the scalar values are
                            // set, so those writes are tracked on an Added entity. The destination
                            // is linked through the foreign-key column.
                            targetvar = new FbTemplateVariable(){Id=Id };
                            dm.FbTemplateVariables.AddObject(targetvar);
                            targetvar.FbTemplateId = destfb.Id;
                            AssignLeg(targetvar, dm);
                        }
                        break;
                    }
                case EntityState.Modified:
                    {
                        // The goto reuses the creation branch when a modified source has no copy
                        // in dm yet.
                        if (targetvar == null)
                            goto case EntityState.Added;
                        AssignLeg(targetvar, dm);
                        break;
                    }
                case EntityState.Deleted:
                    {
                        if (targetvar != null)
                            dm.DeleteObject(targetvar);
                        break;
                    }
            }
            return targetvar;
        }

        /// <summary>
        /// Copies only the five scalar columns, leaving the target's Id and FbTemplateId untouched.
        /// Unlike FbTemplateOutput, allowed types are not synchronised here.
        /// </summary>
        private void AssignLeg(FbTemplateVariable to, DataModel dm)
        {
            to.ArraySize = ArraySize;
            to.DataType = DataType;
            // Substitutes a fixed placeholder for a null Name, because the target's Name setter
            // rejects null.
            to.Name = (Name == null) ? "<имя не задано>" : Name;
            to.PreferedAddress = PreferedAddress;
            to.VariableOrder = VariableOrder;
        }

        public IFbLeg Duplicate()
        {
            // The copy stays under the same template as this variable.
            return Duplicate(FbTemplate);
        }

        public IFbLeg Duplicate(FbTemplate toFb)
        {
            // The object initializer runs after the constructor, so Id's constructor Guid is
            // replaced by another fresh one. The Description assignment reaches a setter that
            // stores nothing, and no allowed types are copied.
            return new FbTemplateVariable()
            {
                FbTemplate=toFb,
                ArraySize=ArraySize,
                DataType=DataType,
                Description=Description,
                Id=Guid.NewGuid(),
                Name = (Name == null) ? "<имя не задано>" : Name,
                PreferedAddress = PreferedAddress,
                VariableOrder = VariableOrder
            };
        }

        /// <summary>
        /// Moves every AllowedType and FbVariable child into entitiestodelete and unlinks it. It
        /// iterates over ToList snapshots because removing from the live collection while
        /// enumerating it would throw. The entities are only collected, so deleting them is left to
        /// the caller.
        /// </summary>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
            foreach (var node in AllowedTypes.ToList())
            {
                entitiestodelete.Add(node);
                AllowedTypes.Remove(node);
            }

            foreach (var node in FbVariables.ToList())
            {
                entitiestodelete.Add(node);
                FbVariables.Remove(node);
            }
        }

        #region Not intended fields

        /// <summary>
        /// Description is not stored, so reads always return null and writes are dropped.
        /// </summary>
        public string Description
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Reads always return 65535 (ushort.MaxValue), so any ushort ArraySize lies within it, and
        /// writes are ignored.
        /// </summary>
        public ushort MaxArraySize
        {
            get
            {
                return ushort.MaxValue;
            }
            set
            {

            }
        }

        /// <summary>
        /// Returns null rather than an empty sequence, so a caller must check for null before
        /// enumerating.
        /// </summary>
        public IEnumerable<DataType> AcceptableDataTypes
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Both allowed-type methods do nothing, so within this class the AllowedTypes collection
        /// changes only when ClearRelatedData empties it.
        /// </summary>
        public void AddAcceptableDataType(Configurator.Enums.DataType dt)
        {

        }

        public void RemoveAcceptableDataType(Configurator.Enums.DataType dt, DataModel dm = null)
        {

        }
        #endregion
        /// <summary>
        /// Through IFbLeg, ArraySize is a ushort view of the Int16 column. The unchecked casts
        /// wrap, so a stored -1 reads as 65535 and setting 40000 stores -25536.
        /// </summary>
        ushort IFbLeg.ArraySize
        {
            get
            {
                return (ushort)ArraySize;
            }
            set
            {
                ArraySize = (short)value;
            }
        }

        #region Implementation of IFbLeg

        /// <summary>
        /// Flags has no Edm mapping attribute, so it lives only on the object. Neither AssignLeg
        /// nor Duplicate copies it.
        /// </summary>
        public byte Flags { get; set; }
        #endregion
    }
}
