/*
 * Represents the FBDBModel GroupOutput entity, the output-side counterpart of GroupInput, keyed by
 * GroupId, GrouppedFbId and TemplateOutputId. Scalar setters raise change notifications around
 * each write so the object's change tracking sees the edit. Navigation properties resolve the
 * owning FbGroup and the linked GrouppedFbOutput through the RelationshipManager, using
 * association names that must match the model. Attributes mark the type for binary, WCF
 * data-contract and Entity Framework mapping.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Configurator.Model.DataStorage{
	[Serializable] 
	[EdmEntityType(NamespaceName="FBDBModel", Name="GroupOutput")]
	[DataContract(IsReference=true)]
	public class GroupOutput : EntityObject {

		/// <summary>
		/// Argument order differs from GroupInput's factory: the template key comes before the
		/// name. Swapping two Guid arguments still compiles, so callers must pass them in this
		/// order.
		/// </summary>
		public static GroupOutput CreateGroupOutput(global::System.Guid groupId, global::System.Guid grouppedFbId, global::System.Guid templateOutputId, global::System.String name)
		{
			return new GroupOutput {GroupId = groupId, GrouppedFbId = grouppedFbId, TemplateOutputId = templateOutputId, Name = name};
		}

		#region Primitive Properties
		private global::System.Guid _GroupId;

		/// <summary>
		/// Key part; the row is identified only by the combination of GroupId, GrouppedFbId and
		/// TemplateOutputId.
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
				// The equality check means re-assigning the current key, for example while copying
				// values, produces no change notifications.
				if (_GroupId != value)
				{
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
					// Reporting the change before the write lets the tracker capture the previous
					// value; the write then goes through SetValidValue, and the completion notice
					// follows.
					ReportPropertyChanging("GrouppedFbId");
					_GrouppedFbId = StructuralObject.SetValidValue(value, "GrouppedFbId");
					ReportPropertyChanged("GrouppedFbId");
				}
			}
		}
		private global::System.Guid _TemplateOutputId;

		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]

		public global::System.Guid TemplateOutputId
		{
			get
			{
                return _TemplateOutputId;
			}
			set
			{
				if (_TemplateOutputId != value)
				{
					ReportPropertyChanging("TemplateOutputId");
					_TemplateOutputId = StructuralObject.SetValidValue(value, "TemplateOutputId");
					ReportPropertyChanged("TemplateOutputId");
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
				ReportPropertyChanging("Name");
				// Name is required: SetValidValue with false rejects null by throwing, so a
				// GroupOutput cannot hold a null Name.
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
				// Notifications fire on every assignment, including when the new description
				// equals the old one or is null.
				ReportPropertyChanging("Description");
				_Description = StructuralObject.SetValidValue(value, true, "Description");
				ReportPropertyChanged("Description");
			}
		}

        #endregion
        #region Navigation Properties
        /// <summary>
        /// Excluded from XML and SOAP output so serializing a GroupOutput does not also serialize
        /// the whole FbGroup graph; data-contract serialization still carries it.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]

        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_GroupOutput_FbGroup", "FbGroup")]
		public FbGroup FbGroup
		{
			get
			{
			// Returns null if the FbGroup has not been loaded; setting null here detaches the
			// current group from this entity.
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GroupOutput_FbGroup", "FbGroup").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GroupOutput_FbGroup", "FbGroup").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<FbGroup> FbGroupReference
		{
			get
			{
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_GroupOutput_FbGroup", "FbGroup");
			}
			set
			{
				// Skipping null keeps an already attached reference intact when a serializer or
				// caller supplies nothing.
				if ((value != null))
				{
				((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbGroup>("FBDBModel.FK_GroupOutput_FbGroup", "FbGroup", value);
				}
			}
		}
        [XmlIgnore]
        [SoapIgnore]

        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_GroupOutput_GrouppedFbOutput", "GrouppedFbOutput")]
		public GrouppedFbOutput GrouppedFbOutput
		{
			get
			{
			// Reads through the FK_GroupOutput_GrouppedFbOutput association; the result is null
			// until the related GrouppedFbOutput is loaded or attached.
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GroupOutput_GrouppedFbOutput", "GrouppedFbOutput").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GroupOutput_GrouppedFbOutput", "GrouppedFbOutput").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<GrouppedFbOutput> GrouppedFbOutputReference
		{
			get
			{
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GroupOutput_GrouppedFbOutput", "GrouppedFbOutput");
			}
			set
			{
				// Only a non-null EntityReference is attached, so this setter cannot be used to
				// clear the relationship; assign null to GrouppedFbOutput for that.
				if ((value != null))
				{
				((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GrouppedFbOutput>("FBDBModel.FK_GroupOutput_GrouppedFbOutput", "GrouppedFbOutput", value);
				}
			}
		}
		#endregion

	}
}
