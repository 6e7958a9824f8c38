/*
 * Maps an Entity Framework entity for one output of an FbTemplate. Its database columns are
 * exposed as change-tracked properties, and its links to the owning template, allowed types,
 * grouped outputs and FbOutput rows are navigation properties managed by the RelationshipManager.
 * On top of those columns sits an IFbOutput and IFbLeg facade that converts storage types to the
 * interface's types: the byte becomes DataType, Int16 values become ushort, OutputOrder becomes
 * Order and PreferedTemplate becomes PreferedAddress. The allowed-type set is private and is
 * reached only through AcceptableDataTypes, AddAcceptableDataType and RemoveAcceptableDataType,
 * which Duplicate and AssignLeg reuse. CopyTo mirrors this entity into a second DataModel by Id
 * according to its EntityState, and ClearRelatedData hands child rows to the caller for deletion.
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
using System.Windows.Controls;
using Configurator.Model;
using Renlenor.Arm.Display.Interfaces;

#endregion

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// Every mapped column setter below wraps its assignment in ReportPropertyChanging and
    /// ReportPropertyChanged so the Entity Framework change tracker records the edit. The
    /// properties without Edm attributes further down are a facade over those columns or plain
    /// in-memory values.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "FBDBModel", Name = "FbTemplateOutput")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class FbTemplateOutput : EntityObject, IFbOutput, IFbLeg
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FbTemplateOutput object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="fbTemplateId">Initial value of the FbTemplateId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="outputOrder">Initial value of the OutputOrder property.</param>
        /// <param name="maxArrayLength">Initial value of the MaxArrayLength property.</param>
        /// <param name="dataTypeInt">Initial value of the DataTypeInt property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        public static FbTemplateOutput CreateFbTemplateOutput(global::System.Guid id, global::System.Guid fbTemplateId, global::System.String name, global::System.Int16 outputOrder, global::System.Int16 maxArrayLength, global::System.Byte dataTypeInt, global::System.Int16 arraySize)
        {
            // Goes through the parameterless constructor, so MaxArrayLength and ArraySize start at
            // 1 and Id at a fresh Guid before the arguments overwrite them. PreferedTemplate and
            // Description are left null, as their columns allow.
            FbTemplateOutput fbTemplateOutput = new FbTemplateOutput();
            fbTemplateOutput.Id = id;
            fbTemplateOutput.FbTemplateId = fbTemplateId;
            fbTemplateOutput.Name = name;
            fbTemplateOutput.OutputOrder = outputOrder;
            fbTemplateOutput.MaxArrayLength = maxArrayLength;
            fbTemplateOutput.DataTypeInt = dataTypeInt;
            fbTemplateOutput.ArraySize = arraySize;
            return fbTemplateOutput;
        }

        /// <summary>
        /// Backing fields for the mapped columns. Only _PreferedTemplate and _Description map to
        /// nullable columns, and the constructor seeds _MaxArrayLength and _ArraySize to 1 without
        /// reporting a change.
        /// </summary>
        private Guid _Id;
        private Guid _FbTemplateId;
        private string _Name;
        private Int16 _OutputOrder;
        private string _PreferedTemplate;
        private Int16 _MaxArrayLength;
        private byte _DataTypeInt;
        private string _Description;
        private Int16 _ArraySize;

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
                // The key is the only property that skips change reports when the same value is
                // assigned. The other setters report a change on every assignment.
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
                // Passing false declares Name non-nullable, so SetValidValue throws on null. This
                // is why Duplicate and AssignLeg substitute a fixed placeholder when the source
                // Name is null.
                this._Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 OutputOrder
        {
            get
            {
                return _OutputOrder;
            }
            set
            {
                this.ReportPropertyChanging("OutputOrder");
                this._OutputOrder = StructuralObject.SetValidValue(value, "OutputOrder");
                this.ReportPropertyChanged("OutputOrder");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String PreferedTemplate
        {
            get
            {
                return _PreferedTemplate;
            }
            set
            {
                this.ReportPropertyChanging("PreferedTemplate");
                // Passing true lets PreferedTemplate be null, matching its nullable column.
                this._PreferedTemplate = StructuralObject.SetValidValue(value, true, "PreferedTemplate");
                this.ReportPropertyChanged("PreferedTemplate");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int16 MaxArrayLength
        {
            get
            {
                return _MaxArrayLength;
            }
            set
            {
                this.ReportPropertyChanging("MaxArrayLength");
                this._MaxArrayLength = StructuralObject.SetValidValue(value, "MaxArrayLength");
                this.ReportPropertyChanged("MaxArrayLength");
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                this._Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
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

        #endregion

        #region Navigation Properties

        /// <summary>
        /// The collection is private, so other code changes allowed types only through the methods
        /// of this class. The getter returns the collection held by the RelationshipManager, and
        /// the setter ignores null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_AllowedTypes_FbTemplateOutput", "AllowedTypes")]
        [System.Xml.Serialization.XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        private EntityCollection<AllowedType> AllowedTypes
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AllowedType>("FBDBModel.FK_AllowedTypes_FbTemplateOutput", "AllowedTypes");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AllowedType>("FBDBModel.FK_AllowedTypes_FbTemplateOutput", "AllowedTypes", value);
                }
            }
        }
    
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbTemplateOutput_FbTemplate", "FbTemplate")]
        [System.Xml.Serialization.XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        public FbTemplate FbTemplate
        {
            get
            {
                // Reads the related template through its EntityReference. Value is null when no
                // template is referenced.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateOutput_FbTemplate", "FbTemplate").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateOutput_FbTemplate", "FbTemplate").Value = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        [BrowsableAttribute(false)]
        public EntityReference<FbTemplate> FbTemplateReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateOutput_FbTemplate", "FbTemplate");
            }
            // A null assignment is ignored and leaves the current reference in place.
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplate>("FBDBModel.FK_FbTemplateOutput_FbTemplate", "FbTemplate", value);
                }
            }
        }
    
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbOutput_FbTemplateOutput", "GrouppedFbOutput")]
        [System.Xml.Serialization.XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        public EntityCollection<GrouppedFbOutput> GrouppedFbOutputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbOutput_FbTemplateOutput", "GrouppedFbOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbOutput_FbTemplateOutput", "GrouppedFbOutput", value);
                }
            }
        }
    
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbOutput_FbTemplateOutput", "FbOutput")]
        [System.Xml.Serialization.XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        public EntityCollection<FbOutput> FbOutputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbOutput>("FBDBModel.FK_FbOutput_FbTemplateOutput", "FbOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbOutput>("FBDBModel.FK_FbOutput_FbTemplateOutput", "FbOutput", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Array sizes are written straight to the fields, so no change is reported for them, while
        /// Id goes through its setter. Every instance built here, including those made by CopyTo
        /// and Duplicate, therefore starts with a fresh Guid and both sizes at 1.
        /// </summary>
        public FbTemplateOutput() {
            _MaxArrayLength = 1;
            _ArraySize = 1;

            Id=Guid.NewGuid();
        }

        public IEnumerable<DataType> AcceptableDataTypes
        {
            get
            {
                // This is a lazy projection, so each enumeration re-reads AllowedTypes and casts
                // every stored byte to DataType. Code that changes the set while looping takes a
                // ToList snapshot first.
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
                DataTypeInt=(byte)value;
            }
        }

        public ushort MaxArraySize
        {
            get
            {
                // The casts between short and ushort wrap around in the default unchecked context.
                // For example, a stored -1 reads as 65535, and setting 40000 stores -25536.
                return (ushort)MaxArrayLength;
            }
            set
            {
                MaxArrayLength = (short)value;
            }
        }

        public short Order
        {
            get
            {
                // Order is the interface name for the OutputOrder column and keeps its change
                // reporting.
                return OutputOrder;
            }
            set
            {
                OutputOrder = value;
            }
        }

        public IFB FbItem
        {
            get
            {
                return FbTemplate;
            }
        }

        [Obsolete("Разобраться зачем используется это поле")]
        public Direction Direction { get { return Direction.Out; } }

        public void AddAcceptableDataType(Configurator.Enums.DataType dt)
        {
            // Adds at most one AllowedType per data type, so calling again with the same dt leaves
            // the set unchanged. The new AllowedType is built from this output and dt.
            if (!AllowedTypes.Select(at => at.DataType).Contains(dt))
            {
                AllowedTypes.Add(new AllowedType(this, dt));
            }
        }

        public void RemoveAcceptableDataType(Configurator.Enums.DataType dt, DataModel dm=null)
        {
            // Only the first entry whose DataType equals dt is removed. If dt is absent, nothing
            // changes.
            AllowedType toDelete = AllowedTypes.Where(at => at.DataType==dt).FirstOrDefault();

            if (toDelete != null)
            {
                AllowedTypes.Remove(toDelete);
            }

            // Removing from the collection only drops the link. When a DataModel is passed, the
            // AllowedType entity itself is also marked for deletion in it.
            if (dm != null && toDelete != null)
            {
                dm.DeleteObject(toDelete);
            }
        }

        public IFbLeg Duplicate()
        {
            // The copy stays under the same template as this output.
            return Duplicate(FbTemplate);
        }

        public IFbLeg Duplicate(FbTemplate toFb)
        {
            // The clone receives its own new AllowedType objects for each data type of this
            // output, iterated over a ToList snapshot, instead of sharing the existing ones.
            // Assigning Id a new Guid replaces the one the constructor already gave it.
            FbTemplateOutput clone = new FbTemplateOutput();

            clone.FbTemplate = toFb;
            foreach (DataType dt in AcceptableDataTypes.ToList())
            {
                clone.AddAcceptableDataType(dt);
            }

            clone.ArraySize = ArraySize;
            clone.DataType = DataType;
            clone.Description = Description;
            clone.Id = Guid.NewGuid();
            clone.OutputOrder = OutputOrder;
            clone.MaxArrayLength = MaxArrayLength;
            // Substitutes a fixed placeholder for a null Name, because the clone's Name setter
            // rejects null.
            clone.Name = (Name == null) ? "<имя не задано>" : Name;
            clone.PreferedTemplate = PreferedTemplate;
            return clone;
        }

        public IFbLeg CopyTo(IFB destfb, DataModel dm)
        {
            // Looks for a row in dm with this same Id, so the copy keeps the source key and later
            // calls find the earlier copy.
            FbTemplateOutput targetOutput = dm.FbTemplateOutputs.Where(f => f.Id == Id).FirstOrDefault();

            // The branch depends on the source's own EntityState. Detached or Added sources create
            // a copy only if dm lacks one, and Modified sources update an existing copy or fall
            // through to creation. Deleted sources delete the copy, and Unchanged matches no case
            // and returns whatever was found, possibly null.
            switch (EntityState)
            {
                case EntityState.Detached:
                case EntityState.Added:
                    {
                        // A copy that already exists is returned as found, without its values
                        // being refreshed.
                        if (targetOutput == null)
                        {
                            // The new object is added to dm before FbTemplateId and the other
                            // values are set, so those assignments are tracked on an Added entity.
                            // The destination link is set through the foreign-key column rather
                            // than the FbTemplate navigation.
                            targetOutput = new FbTemplateOutput() {Id=Id };
                            dm.FbTemplateOutputs.AddObject(targetOutput);
                            targetOutput.FbTemplateId = destfb.Id;
                            AssignLeg(targetOutput, dm);
                        }
                        break;
                    }
                case EntityState.Modified:
                    {
                        // The goto reuses the creation branch when a modified source has no copy
                        // in dm yet.
                        if (targetOutput == null)
                            goto case EntityState.Added;
                        AssignLeg(targetOutput, dm);
                        break;
                    }
                case EntityState.Deleted:
                    {
                        if (targetOutput != null)
                            dm.DeleteObject(targetOutput);
                        break;
                    }
            }
            return targetOutput;
        }

        /// <summary>
        /// Synchronises allowed types in two passes, each over a ToList snapshot because the
        /// collections change inside the loops. The first pass removes, and deletes in dm, any type
        /// the target has that this output lacks. The second pass adds every type of this output,
        /// and duplicates are skipped. For example, a target with {A, B} and a source with {B, C}
        /// end with {B, C}, and A's AllowedType is deleted.
        /// </summary>
        private void AssignLeg(FbTemplateOutput to, DataModel dm)
        {
            foreach (DataType dt in to.AcceptableDataTypes.ToList())
            {
                if (!AcceptableDataTypes.Contains(dt))
                {
                    to.RemoveAcceptableDataType(dt, dm);
                }
            }

            foreach (DataType dt in AcceptableDataTypes.ToList())
            {
                to.AddAcceptableDataType(dt);
            }

            // Copies the scalar columns only. The target's Id and FbTemplateId are left as they
            // are.
            to.ArraySize = ArraySize;
            to.DataType = DataType;
            to.Description = Description;
            to.OutputOrder = OutputOrder;
            to.MaxArrayLength = MaxArrayLength;
            to.Name = (Name == null) ? "<имя не задано>" : Name;
            to.PreferedTemplate = PreferedTemplate;
            to.OutputOrder = OutputOrder;
        }

        /// <summary>
        /// PreferedAddress is the interface name for the PreferedTemplate column, and reads and
        /// writes go through that property's change reporting.
        /// </summary>
        public string PreferedAddress
        {
            get
            {
                return PreferedTemplate;
            }
            set
            {
                PreferedTemplate=value;
            }
        }

        /// <summary>
        /// Moves every AllowedType and FbOutput child into entitiestodelete and unlinks it. It
        /// iterates over ToList snapshots because removing from the live collection while
        /// enumerating it would throw. GrouppedFbOutputs are not touched, and the entities are only
        /// collected, so deleting them is left to the caller.
        /// </summary>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
            foreach (var node in AllowedTypes.ToList())
            {
                entitiestodelete.Add(node);
                AllowedTypes.Remove(node);
            }

            foreach (var node in FbOutputs.ToList())
            {
                entitiestodelete.Add(node);
                FbOutputs.Remove(node);
            }
        }

        /// <summary>
        /// Through IFbLeg, ArraySize is a ushort view of the Int16 column, with the same
        /// wrap-around as MaxArraySize.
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
        /// HumanName and Flags carry no Edm mapping attributes, so they live only on the object.
        /// Neither the factory, Duplicate nor AssignLeg sets them.
        /// </summary>
        public string HumanName { get; set; }

        public byte Flags { get; set; }
        #endregion
    }
}
