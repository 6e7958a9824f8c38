/*
 * Defines the Entity Framework entity for one GrouppedFb row. A row holds an X/Y position, input
 * and output counts, an optional note and an optional order, and links to an owning group, an
 * optional template and a group item. Each scalar setter wraps SetValidValue between
 * ReportPropertyChanging and ReportPropertyChanged, so the context's change tracker sees every
 * edit. The navigation properties store nothing themselves: each asks the RelationshipManager for
 * the reference or collection under a fixed association name. The GrouppedFbInputs and
 * GrouppedFbOutputs collections are the other ends of GrouppedFbInput.GrouppedFb and
 * GrouppedFbOutput.GrouppedFb, so edits on either side show up on both.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// There are no comments for Model.DataStorage.GrouppedFb in the schema.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FBDBModel", Name="GrouppedFb")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class GrouppedFb : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new GrouppedFb object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="fbGroupId">Initial value of the FbGroupId property.</param>
        /// <param name="positionX">Initial value of the PositionX property.</param>
        /// <param name="positionY">Initial value of the PositionY property.</param>
        /// <param name="inputsCount">Initial value of the InputsCount property.</param>
        /// <param name="outputsCount">Initial value of the OutputsCount property.</param>
        public static GrouppedFb CreateGrouppedFb(Guid id, Guid fbGroupId, double positionX, double positionY, byte inputsCount, byte outputsCount)
        {
            // Each value goes through its property setter in the order listed, so the usual change
            // notifications fire. FbTemplateItemId, FbGroupItemId, UserNote and ItemOrder are not
            // set and stay null. If id is Guid.Empty, the Id setter sees no change from the
            // field's default, skips both notifications and leaves Id as Guid.Empty.
            return new GrouppedFb
                       {
                           Id = id, FbGroupId = fbGroupId, PositionX = positionX, PositionY = positionY, InputsCount = inputsCount, OutputsCount = outputsCount
                       };
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// There are no comments for Id in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Id is the entity key, and this equality guard keeps re-assignments of the
                // current key silent. Re-assigning the key, as the factory does with Guid.Empty or
                // a serializer may do on an unchanged object, raises no notification. Only a real
                // change reaches the change tracker.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    // For a non-nullable Guid, SetValidValue returns the value unchanged. Calling
                    // it keeps every scalar setter on the same pattern.
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// The backing fields hold what the properties expose. Writing a field directly bypasses
        /// ReportPropertyChanging/Changed, so the context would not know the value changed.
        /// </summary>
        private global::System.Guid _Id;
        private global::System.Guid _FbGroupId;

        /// <summary>
        /// There are no comments for FbGroupId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid FbGroupId
        {
            get
            {
                return _FbGroupId;
            }
            set
            {
                // Unlike Id, this setter has no equality check, so assigning the current FbGroupId
                // again still raises both notifications. The Changing and Changed calls must
                // bracket the field write so the tracker sees the value before and after.
                ReportPropertyChanging("FbGroupId");
                _FbGroupId = StructuralObject.SetValidValue(value, "FbGroupId");
                ReportPropertyChanged("FbGroupId");
            }
        }
        private global::System.Guid? _FbTemplateItemId;

        /// <summary>
        /// There are no comments for FbTemplateItemId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> FbTemplateItemId
        {
            get
            {
                return _FbTemplateItemId;
            }
            set
            {
                ReportPropertyChanging("FbTemplateItemId");
                // The Nullable<Guid> overload of SetValidValue accepts null, so assigning null
                // clears FbTemplateItemId without an exception.
                _FbTemplateItemId = StructuralObject.SetValidValue(value, "FbTemplateItemId");
                ReportPropertyChanged("FbTemplateItemId");
            }
        }
    
        /// <summary>
        /// There are no comments for FbGroupItemId in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> FbGroupItemId
        {
            get
            {
                return _FbGroupItemId;
            }
            set
            {
                ReportPropertyChanging("FbGroupItemId");
                // Same nullable pattern as FbTemplateItemId: null is accepted and stored.
                _FbGroupItemId = StructuralObject.SetValidValue(value, "FbGroupItemId");
                ReportPropertyChanged("FbGroupItemId");
            }
        }
        private Nullable<global::System.Guid> _FbGroupItemId;
    
        /// <summary>
        /// There are no comments for PositionX in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double PositionX
        {
            get
            {
                return _PositionX;
            }
            set
            {
                // Positions are plain doubles. SetValidValue does no range check here, so
                // negative, NaN or infinite values are stored as given.
                ReportPropertyChanging("PositionX");
                _PositionX = StructuralObject.SetValidValue(value, "PositionX");
                ReportPropertyChanged("PositionX");
            }
        }
        private global::System.Double _PositionX;
    
        /// <summary>
        /// There are no comments for PositionY in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double PositionY
        {
            get
            {
                return _PositionY;
            }
            set
            {
                ReportPropertyChanging("PositionY");
                _PositionY = StructuralObject.SetValidValue(value, "PositionY");
                ReportPropertyChanged("PositionY");
            }
        }
        private global::System.Double _PositionY;
    
        /// <summary>
        /// There are no comments for UserNote in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String UserNote
        {
            get
            {
                return _UserNote;
            }
            set
            {
                ReportPropertyChanging("UserNote");
                // The true argument permits null, so a GrouppedFb may have no note. The required
                // strings in GrouppedFbInput and GrouppedFbOutput pass false and reject null.
                _UserNote = StructuralObject.SetValidValue(value, true, "UserNote");
                ReportPropertyChanged("UserNote");
            }
        }
        private global::System.String _UserNote;
        /// <summary>
        /// Because this is a nullable double, a row with no ordering value keeps null rather than
        /// 0.
        /// </summary>
        private Nullable<double> _ItemOrder;

        /// <summary>
        /// There are no comments for ItemOrder in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> ItemOrder
        {
            get
            {
                return _ItemOrder;
            }
            set
            {
                ReportPropertyChanging("ItemOrder");
                // Any double is stored, including fractional values such as 1.5 between 1 and 2.
                // The setter does not touch ItemOrder on any other row.
                _ItemOrder = StructuralObject.SetValidValue(value, "ItemOrder");
                ReportPropertyChanged("ItemOrder");
            }
        }
        /// <summary>
        /// A byte field, so InputsCount ranges from 0 to 255. A caller converting from int must
        /// stay in that range, because an unchecked cast of 256 wraps to 0.
        /// </summary>
        private global::System.Byte _InputsCount;

        /// <summary>
        /// There are no comments for InputsCount in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte InputsCount
        {
            get
            {
                return _InputsCount;
            }
            set
            {
                ReportPropertyChanging("InputsCount");
                // Only the number is stored. The setter neither adds nor removes entries in
                // GrouppedFbInputs, so the caller must keep the count and that collection in step.
                _InputsCount = StructuralObject.SetValidValue(value, "InputsCount");
                ReportPropertyChanged("InputsCount");
            }
        }
        private global::System.Byte _OutputsCount;

        /// <summary>
        /// There are no comments for OutputsCount in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte OutputsCount
        {
            get
            {
                return _OutputsCount;
            }
            set
            {
                ReportPropertyChanging("OutputsCount");
                // Same as InputsCount: the value is not tied to the size of GrouppedFbOutputs by
                // this setter.
                _OutputsCount = StructuralObject.SetValidValue(value, "OutputsCount");
                ReportPropertyChanged("OutputsCount");
            }
        }

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// There are no comments for FbGroupFb in the schema.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbGroupFb_FbGroup", "FbGroup")]
        public FbGroup FbGroup
        {
            get
            {
                // Returns the FbGroup at the other end of FK_FbGroupFb_FbGroup. Value is null when
                // no group is related or the related one has not been loaded into the context.
                // Setting null removes the relationship. The association and role strings must
                // match the FBDBModel metadata exactly for the relationship manager to resolve
                // them.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_FbGroupFb_FbGroup", "FbGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_FbGroupFb_FbGroup", "FbGroup").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for FbGroupFb in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbGroup> FbGroupReference
        {
            get
            {
                // Exposes the EntityReference itself so callers can call Load or check IsLoaded
                // before reading FbGroup. Browsable(false) hides it from property grids.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_FbGroupFb_FbGroup", "FbGroup");
            }
            set
            {
                // Assigning null is silently ignored. A non-null reference, such as one rebuilt by
                // the data-contract deserializer, is attached to this entity through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbGroup>("FBDBModel.FK_FbGroupFb_FbGroup", "FbGroup", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for FbGroupItemFb in the schema.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFb_FbGroup", "FbGroup")]
        public FbGroup FbGroupItem
        {
            get
            {
                // FbGroupItem also points at an FbGroup, but through the separate association
                // FK_GrouppedFb_FbGroup. Setting it does not change the FbGroup property above,
                // and setting FbGroup does not change it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GrouppedFb_FbGroup", "FbGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GrouppedFb_FbGroup", "FbGroup").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for FbGroupItemFb in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbGroup> FbGroupItemReference
        {
            get
            {
                // The reference object for FbGroupItem. Its setter ignores null just like
                // FbGroupReference's.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GrouppedFb_FbGroup", "FbGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbGroup>("FBDBModel.FK_GrouppedFb_FbGroup", "FbGroup", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for FbTemplateItemFb in the schema.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFb_FbTemplate", "FbTemplate")]
        public FbTemplate FbTemplateItem
        {
            get
            {
                // Optional template reached through FK_GrouppedFb_FbTemplate. XmlIgnore and
                // SoapIgnore stop XML and SOAP serializers from following the link. DataMember
                // lets the data-contract serializer include it, and IsReference=true on the class
                // lets shared instances and cycles round-trip.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_GrouppedFb_FbTemplate", "FbTemplate").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_GrouppedFb_FbTemplate", "FbTemplate").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for FbTemplateItemFb in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbTemplate> FbTemplateItemReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_GrouppedFb_FbTemplate", "FbTemplate");
            }
            set
            {
                // Null is ignored. A non-null reference is attached by InitializeRelatedReference,
                // as for the other references.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplate>("FBDBModel.FK_GrouppedFb_FbTemplate", "FbTemplate", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for FK_GrouppedFbInput_GrouppedFb in the schema.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbInput_GrouppedFb", "GrouppedFbInput")]
        public EntityCollection<GrouppedFbInput> GrouppedFbInputs
        {
            get
            {
                // Collection end of FK_GrouppedFbInput_GrouppedFb. Adding an input here and
                // setting that input's GrouppedFb property are two views of one relationship, and
                // the relationship manager keeps both in step.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFbInput>("FBDBModel.FK_GrouppedFbInput_GrouppedFb", "GrouppedFbInput");
            }
            set
            {
                // A null collection is ignored. A non-null one, typically produced by
                // deserialization, is attached through InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFbInput>("FBDBModel.FK_GrouppedFbInput_GrouppedFb", "GrouppedFbInput", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for FK_GrouppedFbOutput_GrouppedFb in the schema.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbOutput_GrouppedFb", "GrouppedFbOutput")]
        public EntityCollection<GrouppedFbOutput> GrouppedFbOutputs
        {
            get
            {
                // Collection end of FK_GrouppedFbOutput_GrouppedFb, paired with
                // GrouppedFbOutput.GrouppedFb in the same way the inputs are paired.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbOutput_GrouppedFb", "GrouppedFbOutput");
            }
            set
            {
                // Same null-ignoring rule as GrouppedFbInputs.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFbOutput>("FBDBModel.FK_GrouppedFbOutput_GrouppedFb", "GrouppedFbOutput", value);
                }
            }
        }

        #endregion
    }
}
