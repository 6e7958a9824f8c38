/*
 * An Entity Framework entity that records one data type allowed for a template input, output or
 * variable, with a Guid key assigned at construction. The DataType enum is kept in the byte column
 * DataTypeInt, and each scalar setter reports the change to Entity Framework around the write. The
 * three navigation properties and their reference properties resolve the related input, output or
 * variable through the entity's RelationshipManager, using relationship names in the FBDBModel
 * model.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using Configurator.Enums;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// DataContract with IsReference = true keeps object references through serialization, so
    /// shared or circular links among related entities are written once rather than duplicated.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName = "FBDBModel", Name = "AllowedType")]
    public class AllowedType : EntityObject
    {
        public AllowedType()
        {
            // Every constructor chains here, so a new entity has a unique key before it is
            // attached or saved.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Links the entity to an output through the navigation property, not through
        /// TemplateOutputId; the chained parameterless constructor has already set Id.
        /// </summary>
        public AllowedType(FbTemplateOutput templateOutput, DataType dtype)
            : this()
        {
            FbTemplateOutput = templateOutput;
            DataType = dtype;
        }

        /// <summary>
        /// Links the entity to an input through the navigation property; TemplateInputId is not set
        /// here.
        /// </summary>
        public AllowedType(FbTemplateInput fbTemplateInput, DataType dt)
            : this()
        {
            FbTemplateInput = fbTemplateInput;
            DataType = dt;
        }

        /// <summary>
        /// Typed view over DataTypeInt with no storage of its own, so reading or writing it goes
        /// through DataTypeInt's change reporting.
        /// </summary>
        public DataType DataType
        {
            // A stored byte with no matching enum member still casts back, and comes out as an
            // unnamed DataType value.
            get { return (DataType) DataTypeInt; }
            set { DataTypeInt = (byte) value; }
        }

        /// <summary>
        /// Create a new AllowedType object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="dataTypeInt">Initial value of the DataTypeInt property.</param>
        public static AllowedType CreateAllowedType(System.Guid id, byte dataTypeInt)
        {
            // The parameterless constructor runs first and assigns a random Id, which the
            // initializer then replaces with the given id.
            return new AllowedType
                       {
                           Id = id,
                           DataTypeInt = dataTypeInt
                       };
        }

        #region Primitive Properties

        /// <summary>
        /// The change tracker treats this as a nullable non-key column.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<global::System.Guid> TemplateInputId
        {
            get
            {
                return _TemplateInputId;
            }
            set
            {
                // Changing and changed are reported around the write so the tracking context can
                // see the old and new value and mark the entity modified.
                this.ReportPropertyChanging("TemplateInputId");
                // SetValidValue checks the value against the column's nullability before it is
                // stored.
                _TemplateInputId = StructuralObject.SetValidValue(value, "TemplateInputId");
                this.ReportPropertyChanged("TemplateInputId");
            }
        }
        private Nullable<global::System.Guid> _TemplateInputId;

        /// <summary>
        /// Reports changes the same way as TemplateInputId, with no equality check, so assigning
        /// the current value is still reported.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<global::System.Guid> TemplateOutputId
        {
            get
            {
                return _TemplateOutputId;
            }
            set
            {
                this.ReportPropertyChanging("TemplateOutputId");
                _TemplateOutputId = StructuralObject.SetValidValue(value, "TemplateOutputId");
                this.ReportPropertyChanged("TemplateOutputId");
            }
        }
        private Nullable<global::System.Guid> _TemplateOutputId;

        /// <summary>
        /// The entity key; it is non-nullable and changing it on an attached entity changes the
        /// entity's identity.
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
                // Unlike the other scalar setters, this one skips change reporting when the value
                // is unchanged, so reassigning the same key does nothing.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;
        /// <summary>
        /// Backing field for the nullable TemplateVariable Guid.
        /// </summary>
        private System.Nullable<System.Guid> _TemplateVariable;

        /// <summary>
        /// A nullable scalar Guid, separate from the FbTemplateVariable navigation property.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Nullable<global::System.Guid> TemplateVariable
        {
            get
            {
                return _TemplateVariable;
            }
            set
            {
                this.ReportPropertyChanging("TemplateVariable");
                _TemplateVariable = StructuralObject.SetValidValue(value, "TemplateVariable");
                this.ReportPropertyChanged("TemplateVariable");
            }
        }

        /// <summary>
        /// Required byte column that holds the DataType enum value.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte DataTypeInt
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
        private byte _DataTypeInt;

        #endregion


        #region Navigation Properties

        /// <summary>
        /// The relationship and role names must match the model's association exactly, or the
        /// RelationshipManager lookup cannot resolve them.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_AllowedTypes_FbTemplateInput", "FbTemplateInput")]
        [DataMember]
        [System.Xml.Serialization.XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        public FbTemplateInput FbTemplateInput
        {
            get
            {
                // Returns the entity held by the reference, which is null if nothing is linked or
                // the related entity has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_AllowedTypes_FbTemplateInput", "FbTemplateInput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_AllowedTypes_FbTemplateInput", "FbTemplateInput").Value = value;
            }
        }


        /// <summary>
        /// Hidden from property grids; gives direct access to the reference object, for example to
        /// load the related input.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<FbTemplateInput> FbTemplateInputReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_AllowedTypes_FbTemplateInput", "FbTemplateInput");
            }
            set
            {
                // A null assignment is ignored, leaving the existing reference in place; a
                // non-null reference is attached with InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateInput>("FBDBModel.FK_AllowedTypes_FbTemplateInput", "FbTemplateInput", value);
                }
            }
        }


        /// <summary>
        /// Same pattern as FbTemplateInput, for the output association.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_AllowedTypes_FbTemplateOutput", "FbTemplateOutput")]
        [System.Xml.Serialization.SoapIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [DataMember]
        public FbTemplateOutput FbTemplateOutput
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_AllowedTypes_FbTemplateOutput", "FbTemplateOutput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_AllowedTypes_FbTemplateOutput", "FbTemplateOutput").Value = value;
            }
        }


        /// <summary>
        /// Reference object for the output association; its setter ignores null like the input one.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<FbTemplateOutput> FbTemplateOutputReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_AllowedTypes_FbTemplateOutput", "FbTemplateOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateOutput>("FBDBModel.FK_AllowedTypes_FbTemplateOutput", "FbTemplateOutput", value);
                }
            }
        }


        /// <summary>
        /// Navigation to the template variable, resolved through the
        /// FK_AllowedTypes_FbTemplateVariable association.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_AllowedTypes_FbTemplateVariable", "FbTemplateVariable")]
        [System.Xml.Serialization.SoapIgnore]
        [System.Xml.Serialization.XmlIgnore]
        [DataMember]
        public FbTemplateVariable FbTemplateVariable
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateVariable>("FBDBModel.FK_AllowedTypes_FbTemplateVariable", "FbTemplateVariable").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateVariable>("FBDBModel.FK_AllowedTypes_FbTemplateVariable", "FbTemplateVariable").Value = value;
            }
        }


        /// <summary>
        /// Reference object for the variable association, hidden from property grids.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<FbTemplateVariable> FbTemplateVariableReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateVariable>("FBDBModel.FK_AllowedTypes_FbTemplateVariable", "FbTemplateVariable");
            }
            set
            {
                // As with the other reference setters, a null assignment has no effect.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateVariable>("FBDBModel.FK_AllowedTypes_FbTemplateVariable", "FbTemplateVariable", value);
                }
            }
        }

        #endregion
    }
}
