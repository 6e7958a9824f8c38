/*
 * Maps a function block variable placed on a scheme as an Entity Framework entity. The entity
 * itself keeps only its key, the owning scheme item id, the template variable id and the
 * stored-register flag. Name, data type, array size, address and order are read through the
 * FbTemplateVariable reference, so that relation must be loaded before those members are used.
 * CopyTo makes the target DataModel match this object's EntityState. DuplicateTo adds a new
 * variable with a new key under another scheme item in the same context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Configurator.Enums;
using Configurator.Interfaces;
using Renlenor.Arm.Display.Interfaces;

namespace Configurator.Model.DataStorage{
	[Serializable] 
	[DataContract(IsReference=true)]
	[EdmEntityType(NamespaceName="FBDBModel", Name="FbVariable")]
	public class FbVariable : EntityObject, Configurator.Interfaces.IFbVariable, IFbLeg {
		
		#region Primitive Properties
		private global::System.Guid _Id;
		/// <summary>
		/// Goes through the private constructor, which first assigns a fresh Guid; the object
		/// initializer then replaces it with the given id and sets the other three non-nullable
		/// scalars.
		/// </summary>
		public static FbVariable CreateFbVariable(global::System.Guid id, global::System.Guid schemeItemId, global::System.Guid templateVariableId, global::System.Boolean isStoredRegister)
		{
		return new FbVariable {Id = id, SchemeItemId = schemeItemId, TemplateVariableId = templateVariableId, IsStoredRegister = isStoredRegister};
		}
        
		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]
		public global::System.Guid Id
		{
			get
			{
			return _Id;
			}
			set
			{
				// Changing notifications for the key are raised only when the value really
				// differs; the other scalar setters report on every assignment, even with an equal
				// value.
				if (_Id != value)
				{
					ReportPropertyChanging("Id");
					_Id = StructuralObject.SetValidValue(value, "Id");
					ReportPropertyChanged("Id");
				}
			}
		}
		private global::System.Guid _SchemeItemId;
        
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public global::System.Guid SchemeItemId
		{
			get
			{
			return _SchemeItemId;
			}
			set
			{
				// No equality check here, so assigning the current value still raises both change
				// notifications.
				ReportPropertyChanging("SchemeItemId");
				_SchemeItemId = StructuralObject.SetValidValue(value, "SchemeItemId");
				ReportPropertyChanged("SchemeItemId");
			}
		}
		private global::System.Guid _TemplateVariableId;
        
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public global::System.Guid TemplateVariableId
		{
			get
			{
			return _TemplateVariableId;
			}
			set
			{
				ReportPropertyChanging("TemplateVariableId");
				_TemplateVariableId = StructuralObject.SetValidValue(value, "TemplateVariableId");
				ReportPropertyChanged("TemplateVariableId");
			}
		}
		private global::System.Boolean _IsStoredRegister;
        
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public global::System.Boolean IsStoredRegister
		{
			get
			{
			return _IsStoredRegister;
			}
			set
			{
				ReportPropertyChanging("IsStoredRegister");
				_IsStoredRegister = StructuralObject.SetValidValue(value, "IsStoredRegister");
				ReportPropertyChanged("IsStoredRegister");
			}
		}

        #endregion
        #region Navigation Properties
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_Variable_FbTemplateVariable1", "FbTemplateVariable")]
		public FbTemplateVariable FbTemplateVariable
		{
			get
			{
			// Yields null when no related template variable is attached or loaded; getters below
			// that read through it then throw NullReferenceException.
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateVariable>("FBDBModel.FK_Variable_FbTemplateVariable1", "FbTemplateVariable").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateVariable>("FBDBModel.FK_Variable_FbTemplateVariable1", "FbTemplateVariable").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<FbTemplateVariable> FbTemplateVariableReference
		{
			get
			{
			return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplateVariable>("FBDBModel.FK_Variable_FbTemplateVariable1", "FbTemplateVariable");
			}
			set
			{
				// A null assignment is ignored and the current reference object stays in place; a
				// non-null one is attached through InitializeRelatedReference.
				if ((value != null))
				{
				((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplateVariable>("FBDBModel.FK_Variable_FbTemplateVariable1", "FbTemplateVariable", value);
				}
			}
		}
		[XmlIgnore]
		[SoapIgnore]
		[DataMember]
		[EdmRelationshipNavigationProperty("FBDBModel", "FK_FbVariable_SchemeItem", "SchemeItem")]
		public SchemeItem SchemeItem
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbVariable_SchemeItem", "SchemeItem").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbVariable_SchemeItem", "SchemeItem").Value = value;
			}
		}
		[Browsable(false)]
		[DataMember]
		public EntityReference<SchemeItem> SchemeItemReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SchemeItem>("FBDBModel.FK_FbVariable_SchemeItem", "SchemeItem");
			}
			set
			{
				// Same null rule as FbTemplateVariableReference: only a non-null reference is
				// attached.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SchemeItem>("FBDBModel.FK_FbVariable_SchemeItem", "SchemeItem", value);
				}
			}
		}
		#endregion
        #region User defined
        /// <summary>
        /// Every instance built through this constructor starts with a new Guid key, including
        /// those made by CreateFbVariable, CopyTo and DuplicateTo before their initializers
        /// overwrite Id.
        /// </summary>
        private FbVariable()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// var must not be null because var.Id is read. SchemeItemId is not assigned here; only the
        /// SchemeItem relationship is set.
        /// </summary>
        public FbVariable(FbTemplateVariable var,SchemeItem schemeItem)
            : this()
        {
            FbTemplateVariable = var;
            TemplateVariableId = var.Id;
            SchemeItem = schemeItem;
        }

        #region ITemplateLeg Members

        #region ITemplateLeg Members

        public DataType DataType
        {
            get { return FbTemplateVariable.DataType; }
            // Data type belongs to the template, so the setter always throws
            // InvalidOperationException.
            set { throw new InvalidOperationException("Нельзя задавать тип данных для переменной функционального блока на схеме."); }
        }
        /// <summary>
        /// Размер массива. Если равен 1 - массивом не является
        /// </summary>
        public Int16 ArraySize
        {
            get
            {
                // Value comes from the template as Int16; the explicit IFbLeg.ArraySize below
                // exposes it as UInt16.
                return FbTemplateVariable.ArraySize;
            }
            set { throw new InvalidOperationException("Нельзя задавать размер массива переменной на схеме!"); }
        }

        /// <summary>
        /// ФБ, в состав которой входит эта клемма 
        /// </summary>
        public IFB FbItem
        {
            // Returns the SchemeItem navigation value, which is null when that relation is not
            // loaded.
            get { return SchemeItem; }
        }
        /// <summary>
        /// Имя (уникальное по ФБ)
        /// </summary>
        public String Name
        {
            get { return FbTemplateVariable.Name; }
            set { throw new InvalidOperationException("Нельзя задавать имя переменной на схеме!"); }
        }
        /// <summary>
        /// Предпочтительный для памяти адрес
        /// </summary>
        public String PreferedAddress
        {
            get { return FbTemplateVariable.PreferedAddress; }
            set { throw new InvalidOperationException("Нельзя задавать адрес сохранения в памяти переменной на схеме!"); }
        }
        /// <summary>
        /// Порядок вывода
        /// </summary>
        public Int16 Order
        {
            get { return FbTemplateVariable.VariableOrder; }
            // Unlike the other template-backed setters, this one writes through. The change lands
            // on the shared template entity, not on this variable.
            set { FbTemplateVariable.VariableOrder = value; }
        }
        [Obsolete("Разобраться зачем используется это поле")]
        public Direction Direction
        {
            // Always None, whatever the template variable holds.
            get { return Direction.None; }
        }
        #endregion
    #endregion


    //Для копирования ФБ с заменой переменных по умолчанию
    public IFbLeg CopyTo(IFB destfb, DataModel dm)
        {
            // Looks in the target context for a row with this object's Id; entity is null when
            // none exists.
            var entity =
                dm.FbVariable.Where(f => f.Id == this.Id).FirstOrDefault();
            // The branch is chosen by this object's own state, not by the state of the entity
            // found in dm.
            switch (EntityState)
            {
                case System.Data.EntityState.Detached:
                case System.Data.EntityState.Added:
                    // A detached or added source must not already exist in the target. It is
                    // created with the same Id, attached to dm, given destfb.Id as owner, and then
                    // gets the copied fields. If a row already exists, InvalidOperationException
                    // is thrown.
                    if (entity == null)
                    {
                        entity = new FbVariable {Id=this.Id};
                        dm.FbVariable.AddObject(entity);

                        entity.SchemeItemId=destfb.Id;
                        AssignLeg(entity, dm);
                    }
                    else
                    {
                        throw new InvalidOperationException("Добавляем уже существующий ФБ!!!");
                    }
                    break;
                // The found entity receives IsStoredRegister and TemplateVariableId; its Id and
                // owner stay as they are.
                case System.Data.EntityState.Modified:
                    AssignLeg(entity, dm);
                    break;
                // The matching entity in dm is deleted and still returned to the caller.
                case System.Data.EntityState.Deleted:
                    dm.DeleteObject(entity);
                    break;
            }
            // For Unchanged, no case matches, and whatever the lookup found is returned as is.
            return entity;
        }
        /// <summary>
        /// заменяет/копирует все поля входа из второго параметра в первый
        /// </summary>
        /// <param name="to"></param>
        /// <param name="dm"></param>
        void AssignLeg(FbVariable to, DataModel dm)
        {
            // Copies only these two scalars; key and owner are left to the caller, as CopyTo sets
            // them itself.
            to.IsStoredRegister = this.IsStoredRegister;
            to.TemplateVariableId = this.TemplateVariableId;
        }

        public IFbLeg Duplicate()
        {
            throw new InvalidOperationException();
        }

        #region ITemplateLeg Members ITemplateLeg FbLeg Member

        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            // Always null; the setter throws InvalidOperationException.
            get { return null; }
            set { throw new InvalidOperationException(); }

        }

        /// <summary>
        /// Максимально возможный размер массива
        /// </summary>
        public UInt16 MaxArraySize
        {
            get
            {
                throw new InvalidOperationException();

            }
            set { throw new InvalidOperationException(); }

        }
        #endregion

        #region IFbLeg Members

        /// <summary>
        /// Допустимые для назначения типы данных
        /// </summary>
        public IEnumerable<DataType> AcceptableDataTypes
        {
            get { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Отметить тип данных как доступный для назначения
        /// </summary>
        /// <param name="dt"></param>
        public void AddAcceptableDataType(DataType dt)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Убрать тип данных из доступных для назначения
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dm"></param>
        public void RemoveAcceptableDataType(DataType dt, DataModel dm = null)
        {
            throw new InvalidOperationException();
        }
        #endregion

        #endregion

        /// <summary>
        /// Удалить из контекста дополнительные данные
        /// </summary>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
        }


        //Дублирование в пределах одной схемы
        internal void DuplicateTo(SchemeItem fb, DataModel dm)
        {
            // The initializer replaces the constructor's Guid with another new one, so the copy
            // never shares a key with the source.
            FbVariable newFbVar = new FbVariable() { Id = Guid.NewGuid() };
            // The object is attached before its fields are set, so each assignment below is
            // tracked by dm.
            dm.FbVariable.AddObject(newFbVar);

            newFbVar.SchemeItemId = fb.Id;
            newFbVar.IsStoredRegister = IsStoredRegister;
            newFbVar.TemplateVariableId = TemplateVariableId;
            // SchemeItemId is set explicitly above and the variable is also added to fb's
            // collection, so the scalar key and the relationship both point at fb.
            fb.FbVariables.Add(newFbVar);
        }

        #region IFbLeg Members

        /// <summary>
        /// Casts between Int16 and UInt16 without range checks; -1 reads as 65535. The setter
        /// forwards to ArraySize, whose setter always throws InvalidOperationException.
        /// </summary>
        UInt16 IFbLeg.ArraySize
        {
            // Reads through FbTemplateVariable like the Int16 property, so it needs the template
            // reference loaded.
            get { return (UInt16)this.ArraySize; }
            set { ArraySize = (Int16)value; }
        }

        /// <summary>
        /// Биты флагов переменной (StoredInitial, UserFbUsed)
        /// </summary>
        public byte Flags {get;set;}
        #endregion
    }
}
