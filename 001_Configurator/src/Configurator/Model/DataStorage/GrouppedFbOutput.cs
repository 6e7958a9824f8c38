/*
 * Defines the Entity Framework entity for one output of a GrouppedFb. It is keyed by the pair
 * GroupprdFbId and TemplateOutputId and carries a required name and an array size. Its scalar
 * setters use the Changing, SetValidValue, Changed sequence shown in GrouppedFb, and the key
 * setters skip unchanged values. Through the RelationshipManager it reaches its owning GrouppedFb
 * and its FbTemplateOutput, and it exposes collections of GroupOutput rows and of the
 * GrouppedFbInput rows linked to it. It is the collection side of the input-to-output link whose
 * single-valued side is GrouppedFbInput.GrouppedFbOutput.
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
    [EdmEntityTypeAttribute(NamespaceName="FBDBModel", Name="GrouppedFbOutput")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class GrouppedFbOutput : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new GrouppedFbOutput object.
        /// </summary>
        /// <param name="groupprdFbId">Initial value of the GroupprdFbId property.</param>
        /// <param name="templateOutputId">Initial value of the TemplateOutputId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="arraySize">Initial value of the ArraySize property.</param>
        public static GrouppedFbOutput CreateGrouppedFbOutput(global::System.Guid groupprdFbId, global::System.Guid templateOutputId, global::System.String name, global::System.Int16 arraySize)
        {
            // The four values go through their setters in order. A null name throws a
            // ConstraintException before the object is returned, and a Guid.Empty key component
            // stays at its default with no notification.
            return new GrouppedFbOutput
                       {
                           GroupprdFbId = groupprdFbId, TemplateOutputId = templateOutputId, Name = name, ArraySize = arraySize
                       };
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GroupprdFbId
        {
            get
            {
                return _GroupprdFbId;
            }
            set
            {
                // GroupprdFbId is one half of the composite key with TemplateOutputId, so outputs
                // of the same GrouppedFb must differ in TemplateOutputId. Assigning the current
                // value again raises no notification.
                if (_GroupprdFbId != value)
                {
                    ReportPropertyChanging("GroupprdFbId");
                    _GroupprdFbId = StructuralObject.SetValidValue(value, "GroupprdFbId");
                    ReportPropertyChanged("GroupprdFbId");
                }
            }
        }
        private global::System.Guid _GroupprdFbId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TemplateOutputId
        {
            get
            {
                return _TemplateOutputId;
            }
            set
            {
                // Same guard as GroupprdFbId: the tracker hears only about a real change of this
                // key component.
                if (_TemplateOutputId != value)
                {
                    ReportPropertyChanging("TemplateOutputId");
                    _TemplateOutputId = StructuralObject.SetValidValue(value, "TemplateOutputId");
                    ReportPropertyChanged("TemplateOutputId");
                }
            }
        }
        private global::System.Guid _TemplateOutputId;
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
                // The false argument rejects null with a ConstraintException, so every saved
                // output has a Name.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        /// <summary>
        /// An Int16 field, so ArraySize ranges from -32768 to 32767, with no further check in the
        /// setter.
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
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbOutput_FbTemplateOutput", "FbTemplateOutput")]
        public FbTemplateOutput FbTemplateOutput
        {
            get
            {
                // Returns the FbTemplateOutput related through
                // FK_GrouppedFbOutput_FbTemplateOutput. It is null when none is related or it has
                // not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_GrouppedFbOutput_FbTemplateOutput", "FbTemplateOutput").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_GrouppedFbOutput_FbTemplateOutput", "FbTemplateOutput").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbTemplateOutput> FbTemplateOutputReference
        {
            get
            {
                // Exposes the EntityReference so callers can Load the template output or check
                // IsLoaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateOutput>("FBDBModel.FK_GrouppedFbOutput_FbTemplateOutput", "FbTemplateOutput");
            }
            set
            {
                // Null is ignored. A non-null reference is attached through
                // InitializeRelatedReference, as during deserialization.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateOutput>("FBDBModel.FK_GrouppedFbOutput_FbTemplateOutput", "FbTemplateOutput", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GroupOutput_GrouppedFbOutput", "GroupOutput")]
        public EntityCollection<GroupOutput> GroupOutputs
        {
            get
            {
                // GroupOutput rows linked to this output through FK_GroupOutput_GrouppedFbOutput.
                // The collection can be empty.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GroupOutput>("FBDBModel.FK_GroupOutput_GrouppedFbOutput", "GroupOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GroupOutput>("FBDBModel.FK_GroupOutput_GrouppedFbOutput", "GroupOutput", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbOutput_GrouppedFb", "GrouppedFb")]
        public GrouppedFb GrouppedFb
        {
            get
            {
                // The owning GrouppedFb is the reference end of FK_GrouppedFbOutput_GrouppedFb.
                // Assigning it also adds this output to that GrouppedFb's GrouppedFbOutputs
                // collection.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbOutput_GrouppedFb", "GrouppedFb").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbOutput_GrouppedFb", "GrouppedFb").Value = value;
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
                // Reference object for GrouppedFb. Assigning null is ignored, and a non-null value
                // is attached through InitializeRelatedReference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbOutput_GrouppedFb", "GrouppedFb");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GrouppedFb>("FBDBModel.FK_GrouppedFbOutput_GrouppedFb", "GrouppedFb", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbInput")]
        public EntityCollection<GrouppedFbInput> GrouppedFbInputs
        {
            get
            {
                // Inputs linked to this output through FK_GrouppedFbInput_GrouppedFbOutput. Adding
                // an input here sets that input's GrouppedFbOutput to this object, and removing it
                // clears that reference.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFbInput>("FBDBModel.FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbInput");
            }
            set
            {
                // A null collection is ignored. A non-null one is attached through
                // InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFbInput>("FBDBModel.FK_GrouppedFbInput_GrouppedFbOutput", "GrouppedFbInput", value);
                }
            }
        }
    
        #endregion
    }
}
