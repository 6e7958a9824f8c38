/*
 * Maps one row of the FBDBModel GroupInput entity into an Entity Framework EntityObject whose key
 * is the triple GroupId, GrouppedFbId and TemplateInputId. Each scalar setter brackets its
 * assignment with ReportPropertyChanging and ReportPropertyChanged so the object's change tracker
 * can record the old and new values. The two navigation properties read and write through the
 * RelationshipManager, which links one GroupInput to one FbGroup and to one GrouppedFbInput.
 * Data-contract attributes let the entity and its related references travel through WCF.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configurator.Model.DataStorage{
	[Serializable] 
	[EdmEntityType(NamespaceName="FBDBModel", Name="GroupInput")]
	[DataContract(IsReference=true)]
	public class GroupInput : EntityObject {

		/// <summary>
		/// Fills the three key parts and the required Name; Description is left null. Because the
		/// key setters skip equal values, passing Guid.Empty for a key part leaves its field at its
		/// default and raises no notifications.
		/// </summary>
		public static GroupInput CreateGroupInput(global::System.Guid groupId, global::System.Guid grouppedFbId, global::System.String name, global::System.Guid templateInputId)
		{
			return new GroupInput {GroupId = groupId, GrouppedFbId = grouppedFbId, Name = name, TemplateInputId = templateInputId};
		}

		#region Primitive Properties
		private global::System.Guid _GroupId;

		/// <summary>
		/// One of three key properties; together with GrouppedFbId and TemplateInputId it
		/// identifies the row, so two objects that share all three refer to the same entity.
		/// </summary>
		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]

		public global::System.Guid GroupId
		{
			get
			{
                return _GroupId;
			}
			set
			{
				// Assigning the value already held returns without reporting a change, so the
				// tracker does not see a modification of a key part.
				if (_GroupId != value)
				{
					// Changing must come before the field is written and Changed after it, so the
					// tracker can take the original value first; swapping them would record the
					// new value as the original.
					ReportPropertyChanging("GroupId");
					_GroupId = StructuralObject.SetValidValue(value, "GroupId");
					ReportPropertyChanged("GroupId");
				}
			}
		}
		private global::System.Guid _GrouppedFbId;

		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]

		public global::System.Guid GrouppedFbId
		{
			get
			{
                return _GrouppedFbId;
			}
			set
			{
				if (_GrouppedFbId != value)
				{
					ReportPropertyChanging("GrouppedFbId");
					_GrouppedFbId = StructuralObject.SetValidValue(value, "GrouppedFbId");
					ReportPropertyChanged("GrouppedFbId");
				}
			}
		}
		private global::System.String _Name;

		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]

		public global::System.String Name
		{
			get
			{
                return _Name;
			}
			set
			{
				// Unlike the key setters there is no equality check, so even assigning the same
				// string reports a change.
				ReportPropertyChanging("Name");
				// Passing false marks the column as non-nullable, so assigning null throws a
				// ConstraintException instead of storing it.
				_Name = StructuralObject.SetValidValue(value, false, "Name");
				ReportPropertyChanged("Name");
			}
		}
		private global::System.String _Description;

		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
		[DataMember]

		public global::System.String Description
		{
			get
			{
                return _Description;
			}
			set
			{
				ReportPropertyChanging("Description");
				// Passing true allows null, matching IsNullable=true on the attribute above.
				_Description = StructuralObject.SetValidValue(value, true, "Description");
				ReportPropertyChanged("Description");
			}
		}
		private global::System.Guid _TemplateInputId;

		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]

		public global::System.Guid TemplateInputId
		{
			get
			{
                return _TemplateInputId;
			}
			set
			{
				if (_TemplateInputId != value)
				{
					ReportPropertyChanging("TemplateInputId");
					_TemplateInputId = StructuralObject.SetValidValue(value, "TemplateInputId");
					ReportPropertyChanged("TemplateInputId");
				}
			}
		}

        #endregion
        #region Navigation Properties
        /// <summary>
        /// XmlIgnore and SoapIgnore keep XML and SOAP serializers from following the link into the
        /// related FbGroup, while DataMember still includes it for data-contract serialization.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]

        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_GroupInput_FbGroup", "FbGroup")]
		public FbGroup FbGroup
		{
			get
			{
			// Value is null when the related FbGroup has not been loaded or attached, so callers
			// may need to load FbGroupReference first.
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GroupInput_FbGroup", "FbGroup").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GroupInput_FbGroup", "FbGroup").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<FbGroup> FbGroupReference
		{
			get
			{
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GroupInput_FbGroup", "FbGroup");
			}
			set
			{
				// A null assignment is ignored and the existing reference stays in place; a
				// non-null reference is attached as this entity's reference for the relationship.
				if ((value != null))
				{
				((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbGroup>("FBDBModel.FK_GroupInput_FbGroup", "FbGroup", value);
				}
			}
		}
        [XmlIgnore]
        [SoapIgnore]

        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_GroupInput_GrouppedFbInput", "GrouppedFbInput")]
		public GrouppedFbInput GrouppedFbInput
		{
			get
			{
			// The relationship name and role string must match the model's
			// FK_GroupInput_GrouppedFbInput association exactly, or the RelationshipManager cannot
			// resolve the reference.
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbInput>("FBDBModel.FK_GroupInput_GrouppedFbInput", "GrouppedFbInput").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbInput>("FBDBModel.FK_GroupInput_GrouppedFbInput", "GrouppedFbInput").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<GrouppedFbInput> GrouppedFbInputReference
		{
			get
			{
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbInput>("FBDBModel.FK_GroupInput_GrouppedFbInput", "GrouppedFbInput");
			}
			set
			{
				if ((value != null))
				{
				((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GrouppedFbInput>("FBDBModel.FK_GroupInput_GrouppedFbInput", "GrouppedFbInput", value);
				}
			}
		}
		#endregion

	}
}
