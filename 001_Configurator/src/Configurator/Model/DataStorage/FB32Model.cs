/*
 * Maps two database tables onto Entity Framework classes that track their own changes. The first
 * is a folder that forms a tree through a relationship with itself and holds groups and templates.
 * The second is a group that records its folder's Guid and owns several collections of related
 * records. Scalar values live in private fields, and each setter wraps the write between
 * ReportPropertyChanging and ReportPropertyChanged so the EntityObject base can track edits.
 * Navigation properties keep no fields of their own: each one asks the entity's
 * RelationshipManager for one end of a named relationship, so what they return depends on what the
 * context has loaded or attached. The static Create methods build a new instance with the
 * non-nullable scalars already set.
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
    [EdmEntityTypeAttribute(NamespaceName="FBDBModel", Name="FbDictionaryFolder")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class FbDictionaryFolder : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FbDictionaryFolder object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static FbDictionaryFolder CreateFbDictionaryFolder(global::System.Guid id, global::System.String name)
        {
            // The factory calls the parameterless constructor and then the property setters, so
            // each initial value passes through the same validation and change notifications as
            // any later edit. ParentFolderId and Description are left null, so a new folder has no
            // parent until one is assigned.
            FbDictionaryFolder fbDictionaryFolder = new FbDictionaryFolder();
            fbDictionaryFolder.Id = id;
            // The value goes through the Name setter, which rejects null because Name is
            // non-nullable, so a null name makes the factory throw before it returns an object.
            fbDictionaryFolder.Name = name;
            return fbDictionaryFolder;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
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
                // Only the key property compares before writing, so assigning the current Id
                // raises no notifications. The other setters report every assignment, even when
                // the value is unchanged.
                if (_Id != value)
                {
                    // The two reports must stay paired around the write, Changing before it and
                    // Changed after. The change tracker records the original value between them,
                    // and it refuses key edits on an entity it is already tracking, so Id should
                    // be set before the object is attached.
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Backing field for the entity key; the setter above is the only path that writes it.
        /// </summary>
        private global::System.Guid _Id;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ParentFolderId
        {
            get
            {
                return _ParentFolderId;
            }
            set
            {
                // ParentFolderId is nullable, so null is a legal value here and marks a folder
                // with no parent id.
                ReportPropertyChanging("ParentFolderId");
                _ParentFolderId = StructuralObject.SetValidValue(value, "ParentFolderId");
                ReportPropertyChanged("ParentFolderId");
            }
        }
        private Nullable<global::System.Guid> _ParentFolderId;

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
                // The false argument turns a null name into a constraint error, matching
                // IsNullable=false on the attribute. Description below passes true and accepts
                // null.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // Passing true lets null through, so a description is optional both here and in
                // the factory, which never sets it.
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbDictionary_FbDictionary", "FbDictionaryFolder1")]
        public EntityCollection<FbDictionaryFolder> ChildrenFolders
        {
            get
            {
                // Children and parent use the same self-referencing relationship from opposite
                // ends. The FbDictionaryFolder1 role gives the child collection and the
                // FbDictionaryFolder role gives the single parent, so adding a folder here and
                // setting that folder's ParentFolder to this one describe the same link. The
                // collection holds only children that the context has loaded or that were added.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbDictionaryFolder>("FBDBModel.FK_FbDictionary_FbDictionary", "FbDictionaryFolder1");
            }
            set
            {
                // A null assignment is ignored rather than clearing the children. A non-null
                // collection is wired to this entity through InitializeRelatedCollection, which
                // serves to attach a collection that was created separately, for example during
                // deserialization.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbDictionaryFolder>("FBDBModel.FK_FbDictionary_FbDictionary", "FbDictionaryFolder1", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbDictionary_FbDictionary", "FbDictionaryFolder")]
        public FbDictionaryFolder ParentFolder
        {
            get
            {
                // Returns the Value of the parent reference. It is null both for a folder with no
                // parent and for a parent that has not been loaded, so use ParentFolderReference
                // to check IsLoaded or call Load.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbDictionary_FbDictionary", "FbDictionaryFolder").Value;
            }
            // Assigning null removes the link to the current parent. Assigning a folder places
            // this folder under it, and the relationship manager then shows this folder in that
            // folder's ChildrenFolders.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbDictionary_FbDictionary", "FbDictionaryFolder").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbDictionaryFolder> ParentFolderReference
        {
            get
            {
                // Returns the EntityReference wrapper rather than the parent itself.
                // Browsable(false) hides it from designers, while DataMember still serializes it
                // with the entity.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbDictionary_FbDictionary", "FbDictionaryFolder");
            }
            set
            {
                // As with the collections, null is ignored; a non-null reference is attached with
                // InitializeRelatedReference instead of replacing the parent's Value.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbDictionary_FbDictionary", "FbDictionaryFolder", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbGroup_FbDictionaryFolder", "FbGroup")]
        public EntityCollection<FbGroup> FbGroupItems
        {
            get
            {
                // Groups in this folder are read through the FbGroup role of
                // FK_FbGroup_FbDictionaryFolder. Each group reaches this folder back through its
                // FbDictionaryFolder property, which uses the other end of that relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbGroup>("FBDBModel.FK_FbGroup_FbDictionaryFolder", "FbGroup");
            }
            set
            {
                // Null is ignored here too, so assigning null leaves the existing group links
                // untouched.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbGroup>("FBDBModel.FK_FbGroup_FbDictionaryFolder", "FbGroup", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbTemplate_FbDictionaryFolder1", "FbTemplate")]
        public EntityCollection<FbTemplate> FbTemplateItems
        {
            get
            {
                // Templates come from the FbTemplate role of FK_FbTemplate_FbDictionaryFolder1.
                // Like the other collections, it holds only related templates that were loaded or
                // added.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbTemplate>("FBDBModel.FK_FbTemplate_FbDictionaryFolder1", "FbTemplate");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbTemplate>("FBDBModel.FK_FbTemplate_FbDictionaryFolder1", "FbTemplate", value);
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FBDBModel", Name="FbGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class FbGroup : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FbGroup object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="dictFolderId">Initial value of the DictFolderId property.</param>
        /// <param name="color">Initial value of the Color property.</param>
        public static FbGroup CreateFbGroup(global::System.Guid id, global::System.String name, global::System.Guid dictFolderId, global::System.Int64 color)
        {
            // The four parameters are the group's non-nullable scalars. DictFolderId is stored as
            // a raw Guid, and the FbDictionaryFolder navigation property is not set by this
            // factory. Description stays null.
            FbGroup fbGroup = new FbGroup();
            fbGroup.Id = id;
            // The non-nullable Name setter runs here, so a null name throws before DictFolderId
            // and Color are assigned.
            fbGroup.Name = name;
            fbGroup.DictFolderId = dictFolderId;
            // Color is stored exactly as given, and no range check is applied to the Int64.
            fbGroup.Color = color;
            return fbGroup;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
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
                // Same key rule as the folder: the setter skips notification when the value is
                // unchanged, and the key should be fixed before the entity is attached.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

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
                // A null Name is refused here just as it is for folders, because of the false
                // nullability argument.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // The true argument makes Description optional; null and non-null values are both
                // stored as given.
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
            }
        }
        private global::System.String _Description;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid DictFolderId
        {
            get
            {
                return _DictFolderId;
            }
            set
            {
                ReportPropertyChanging("DictFolderId");
                // DictFolderId is non-nullable, so every group carries a folder Guid. Unlike Id,
                // this setter reports even an assignment of the same value.
                _DictFolderId = StructuralObject.SetValidValue(value, "DictFolderId");
                ReportPropertyChanged("DictFolderId");
            }
        }
        private global::System.Guid _DictFolderId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 Color
        {
            get
            {
                return _Color;
            }
            set
            {
                ReportPropertyChanging("Color");
                // Change reports surround the write here as well, so edits to Color are tracked
                // the same way as edits to the other scalars.
                _Color = StructuralObject.SetValidValue(value, "Color");
                ReportPropertyChanged("Color");
            }
        }
        private global::System.Int64 _Color;

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbGroup_FbDictionaryFolder", "FbDictionaryFolder")]
        public FbDictionaryFolder FbDictionaryFolder
        {
            get
            {
                // Returns the folder at the FbDictionaryFolder end of
                // FK_FbGroup_FbDictionaryFolder. It is null until that folder is loaded or
                // assigned, even when DictFolderId holds a value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbGroup_FbDictionaryFolder", "FbDictionaryFolder").Value;
            }
            // Assigning a folder links this group into that folder's FbGroupItems collection;
            // assigning null removes the link.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbGroup_FbDictionaryFolder", "FbDictionaryFolder").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FbDictionaryFolder> FbDictionaryFolderReference
        {
            get
            {
                // Exposes the reference object itself, so callers can test IsLoaded or call Load
                // before reading FbDictionaryFolder.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbGroup_FbDictionaryFolder", "FbDictionaryFolder");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbGroup_FbDictionaryFolder", "FbDictionaryFolder", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_FbGroupFb_FbGroup", "GrouppedFb")]
        public EntityCollection<GrouppedFb> GrouppedFbs
        {
            get
            {
                // GrouppedFbs and GrouppedFbs1 both return GrouppedFb entities but use different
                // relationships, FK_FbGroupFb_FbGroup here and FK_GrouppedFb_FbGroup below. They
                // are separate sets, and adding an item to one does not place it in the other.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFb>("FBDBModel.FK_FbGroupFb_FbGroup", "GrouppedFb");
            }
            set
            {
                // Null is ignored; a non-null collection is attached through
                // InitializeRelatedCollection rather than replacing current members.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFb>("FBDBModel.FK_FbGroupFb_FbGroup", "GrouppedFb", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GroupInput_FbGroup", "GroupInput")]
        public EntityCollection<GroupInput> GroupInputs
        {
            get
            {
                // Inputs are read through the GroupInput role of FK_GroupInput_FbGroup and hold
                // only loaded or added items.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GroupInput>("FBDBModel.FK_GroupInput_FbGroup", "GroupInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GroupInput>("FBDBModel.FK_GroupInput_FbGroup", "GroupInput", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GroupOutput_FbGroup", "GroupOutput")]
        public EntityCollection<GroupOutput> GroupOutputs
        {
            get
            {
                // Outputs mirror the inputs but use FK_GroupOutput_FbGroup, so an entity on one of
                // these two lists is not on the other.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GroupOutput>("FBDBModel.FK_GroupOutput_FbGroup", "GroupOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GroupOutput>("FBDBModel.FK_GroupOutput_FbGroup", "GroupOutput", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_GrouppedFb_FbGroup", "GrouppedFb")]
        public EntityCollection<GrouppedFb> GrouppedFbs1
        {
            get
            {
                // This second GrouppedFb collection uses FK_GrouppedFb_FbGroup. Pick the property
                // whose relationship matches the link you mean, since the two are not
                // interchangeable.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFb>("FBDBModel.FK_GrouppedFb_FbGroup", "GrouppedFb");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFb>("FBDBModel.FK_GrouppedFb_FbGroup", "GrouppedFb", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FBDBModel", "FK_Fb_FbGroup", "SchemeItem")]
        public EntityCollection<SchemeItem> SchemeItems
        {
            get
            {
                // SchemeItems come from the SchemeItem role of FK_Fb_FbGroup and, like the other
                // collections, reflect only what the context holds for this group.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SchemeItem>("FBDBModel.FK_Fb_FbGroup", "SchemeItem");
            }
            set
            {
                // A null assignment leaves the scheme item links as they are; only a non-null
                // collection is initialized against this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SchemeItem>("FBDBModel.FK_Fb_FbGroup", "SchemeItem", value);
                }
            }
        }

        #endregion
    }
}
