/*
 * Defines the Entity Framework entity for one input of a GrouppedFb. It is keyed by the pair
 * GrouppedFbId and TemplateInputId and carries a GroupLinkId, a default value, a name and an array
 * size. Its scalar setters follow the same Changing, SetValidValue, Changed sequence as
 * GrouppedFb, and the two key setters skip unchanged values. Its navigation properties resolve
 * through the RelationshipManager: references to the owning GrouppedFb, an FbTemplateInput and a
 * GrouppedFbOutput, plus a collection of GroupInput rows. The GrouppedFb and GrouppedFbOutput
 * references are the single-valued ends of GrouppedFb.GrouppedFbInputs and
 * GrouppedFbOutput.GrouppedFbInputs.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FBDBModel", Name="GrouppedFbInput")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class GrouppedFbInput : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new GrouppedFbInput object.
        /// </summary>
        /// <param name="grouppedFbId">Initial value of the GrouppedFbId property.</param>
        /// <param name="templateInputId">Initial value of the TemplateInputId property.</param>
        /// <param name="groupLinkId">Initial value of the GroupLinkId property.</param>
        /// <param name="groupDefaultValue">Initial value of the GroupDefaultValue property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        public static GrouppedFbInput CreateGrouppedFbInput(global::System.Guid grouppedFbId, global::System.Guid templateInputId, global::System.Guid groupLinkId, global::System.String groupDefaultValue, global::System.String name, global::System.Int16 arraySize)
        {
            // All six values pass through their setters. A null groupDefaultValue or name makes
            // SetValidValue throw, so no object is returned. A Guid.Empty key component leaves
            // that key at its default with no notification.
            return new GrouppedFbInput
                       {
                           GrouppedFbId = grouppedFbId, TemplateInputId = templateInputId, GroupLinkId = groupLinkId, GroupDefaultValue = groupDefaultValue, Name = name, ArraySize = arraySize
                       };
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GrouppedFbId
        {
            get
            {
                return _GrouppedFbId;
            }
            set
            {
                // GrouppedFbId is one half of a composite key with TemplateInputId, so inputs are
                // told apart by the pair. For example, (G, T1) and (G, T2) are distinct, while a
                // second (G, T1) has the same key as the first. The guard keeps re-assigning the
                // current value silent.
                if (_GrouppedFbId != value)
                {
                    ReportPropertyChanging("GrouppedFbId");
                    _GrouppedFbId = StructuralObject.SetValidValue(value, "GrouppedFbId");
                    ReportPropertyChanged("GrouppedFbId");
                }
            }
        }
        private global::System.Guid _GrouppedFbId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateInputId
        {
            get
            {
                return _TemplateInputId;
            }
            set
            {
                // Same guard as GrouppedFbId: only an actual change of this key component raises
                // notifications.
                if (_TemplateInputId != value)
                {
                    ReportPropertyChanging("TemplateInputId");
                    _TemplateInputId = StructuralObject.SetValidValue(value, "TemplateInputId");
                    ReportPropertyChanged("TemplateInputId");
                }
            }
        }
        private global::System.Guid _TemplateInputId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GroupLinkId
        {
            get
            {
                return _GroupLinkId;
            }
            set
            {
                // GroupLinkId is a required Guid outside the key. With no equality check,
                // assigning the same value still reports a change.
                ReportPropertyChanging("GroupLinkId");
                _GroupLinkId = StructuralObject.SetValidValue(value, "GroupLinkId");
                ReportPropertyChanged("GroupLinkId");
            }
        }
        private global::System.Guid _GroupLinkId;
        private global::System.String _GroupDefaultValue;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String GroupDefaultValue
        {
            get
            {
                return _GroupDefaultValue;
            }
            set
            {
                ReportPropertyChanging("GroupDefaultValue");
                // The false argument forbids null: SetValidValue throws a ConstraintException
                // naming GroupDefaultValue. The field keeps its old value because the assignment
                // never runs, even though ReportPropertyChanging has already been raised.
                _GroupDefaultValue = StructuralObject.SetValidValue(value, false, "GroupDefaultValue");
                ReportPropertyChanged("GroupDefaultValue");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // Name is required in the same way: null throws before the field is written.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        /// <summary>
        /// An Int16 field, so ArraySize ranges from -32768 to 32767. The setter accepts zero and
        /// negative values as given.
        /// </summary>
        private global::System.Int16 _ArraySize;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int16 ArraySize
        {
            get
            {
                return _ArraySize;
            }
            set
            {
                ReportPropertyChanging("ArraySize");
                _ArraySize = StructuralObject.SetValidValue(value, "ArraySize");
                ReportPropertyChanged("ArraySize");
            }
        }
        
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbInput_FbTemplateInput", "FbTemplateInput")]
        public FbTemplateInput FbTemplateInput
        {
            get
            {
                // Returns the FbTemplateInput related through FK_GrouppedFbInput_FbTemplateInput.
                // It is null when none is related or it has not been loaded. Setting null removes
                // the relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_GrouppedFbInput_FbTemplateInput", "FbTemplateInput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_GrouppedFbInput_FbTemplateInput", "FbTemplateInput").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbTemplateInput> FbTemplateInputReference
        {
            get
            {
                // Exposes the EntityReference so callers can Load it explicitly or test IsLoaded
                // before reading FbTemplateInput.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateInput>("FBDBModel.FK_GrouppedFbInput_FbTemplateInput", "FbTemplateInput");
            }
            set
            {
                // Null is ignored. A non-null reference, as produced by deserialization, is
                // attached through InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateInput>("FBDBModel.FK_GrouppedFbInput_FbTemplateInput", "FbTemplateInput", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GroupInput_GrouppedFbInput", "GroupInput")]
        public EntityCollection<GroupInput> GroupInputs
        {
            get
            {
                // GroupInput rows linked to this input through FK_GroupInput_GrouppedFbInput. The
                // collection can be empty.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GroupInput>("FBDBModel.FK_GroupInput_GrouppedFbInput", "GroupInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GroupInput>("FBDBModel.FK_GroupInput_GrouppedFbInput", "GroupInput", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbInput_GrouppedFb", "GrouppedFb")]
        public GrouppedFb GrouppedFb
        {
            get
            {
                // The owning GrouppedFb is the reference end of FK_GrouppedFbInput_GrouppedFb.
                // Assigning it also places this input in that GrouppedFb's GrouppedFbInputs
                // collection, and assigning null takes it out.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbInput_GrouppedFb", "GrouppedFb").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbInput_GrouppedFb", "GrouppedFb").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<GrouppedFb> GrouppedFbReference
        {
            get
            {
                // Reference object for GrouppedFb. Its setter ignores null, like the other
                // reference setters.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbInput_GrouppedFb", "GrouppedFb");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbInput_GrouppedFb", "GrouppedFb", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbOutput")]
        public GrouppedFbOutput GrouppedFbOutput
        {
            get
            {
                // The GrouppedFbOutput linked through FK_GrouppedFbInput_GrouppedFbOutput. The
                // same association backs GrouppedFbOutput.GrouppedFbInputs, so one output can be
                // linked to several inputs while each input holds at most one output. Setting null
                // removes this input's link.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbOutput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbOutput").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<GrouppedFbOutput> GrouppedFbOutputReference
        {
            get
            {
                // Exposes the EntityReference for the linked output so it can be loaded or
                // inspected without reading Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbOutput");
            }
            set
            {
                // Null is ignored. Otherwise the supplied reference is attached through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbOutput", value);
                }
            }
        }
    
        #endregion
    }
}
