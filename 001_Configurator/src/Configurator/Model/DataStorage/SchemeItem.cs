/*
 * Entity Framework entity, derived from EntityObject, for one item placed on a scheme. It holds
 * the item's key, name, position, leg counts and foreign keys, and it owns collections of inputs,
 * outputs and variables that are reached through the RelationshipManager. Each scalar setter
 * reports the change before and after storing the value, which also raises PropertyChanged for
 * bindings. An item is normally built from an FbTemplate: the template supplies its name, counts
 * and legs, and several read-only properties forward to it. CopyTo and DuplicateLocal carry the
 * item and its legs into another DataModel, and ClearRelatedData collects the legs for deletion.
 */
using System;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Configurator.Interfaces;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;

namespace Configurator.Model.DataStorage
{
    /// <summary>
    /// IsReference on the DataContract keeps object identity during serialization, so the item and
    /// its legs can refer to each other without being duplicated.
    /// </summary>
    [EdmEntityType(NamespaceName = "FBDBModel", Name = "SchemeItem")]
    [Serializable()]
    [DataContract(IsReference = true)]
    public class SchemeItem : EntityObject, IFB, INotifyPropertyChanged, IEntityState
    {
        #region Factory Method

        /// <summary>
        /// Create a new SchemeItem object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="schemeId">Initial value of the SchemeId property.</param>
        /// <param name="positionX">Initial value of the PositionX property.</param>
        /// <param name="positionY">Initial value of the PositionY property.</param>
        /// <param name="inputsCount">Initial value of the InputsCount property.</param>
        /// <param name="outputsCount">Initial value of the OutputsCount property.</param>
        public static SchemeItem CreateSchemeItem(global::System.Guid id, global::System.String name, global::System.Guid schemeId, global::System.Double positionX, global::System.Double positionY, global::System.Byte inputsCount, global::System.Byte outputsCount)
        {
            // Each value goes through its property setter, so the nullability checks apply here
            // too: passing a null name makes the Name setter throw.
            SchemeItem schemeItem = new SchemeItem();
            schemeItem.Id = id;
            schemeItem.Name = name;
            schemeItem.SchemeId = schemeId;
            schemeItem.PositionX = positionX;
            schemeItem.PositionY = positionY;
            schemeItem.InputsCount = inputsCount;
            schemeItem.OutputsCount = outputsCount;
            return schemeItem;
        }

        #endregion Factory Method

        #region Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Guid Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Only the key compares the old and new values, so assigning the same Id reports
                // nothing; the other setters report a change on every assignment. Entity Framework
                // rejects a new key value once the entity is tracked, so CopyTo and DuplicateLocal
                // set Id before AddObject.
                if (this._Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }

        private global::System.Guid _Id;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // Passing false as isNullable makes SetValidValue throw a ConstraintException on
                // null, so Name is always a non-null string; BaseAddress and UserNote pass true
                // and accept null.
                this._Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }

        private global::System.String _Name;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Guid SchemeId
        {
            get
            {
                return this._SchemeId;
            }
            set
            {
                this.ReportPropertyChanging("SchemeId");
                this._SchemeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SchemeId");
                this.ReportPropertyChanged("SchemeId");
            }
        }

        private global::System.Guid _SchemeId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.Guid> FbGroupItemId
        {
            get
            {
                return this._FbGroupItemId;
            }
            set
            {
                this.ReportPropertyChanging("FbGroupItemId");
                // A null value is stored as given and leaves this optional foreign key empty;
                // FbTemplateId below behaves the same way.
                this._FbGroupItemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FbGroupItemId");
                this.ReportPropertyChanged("FbGroupItemId");
            }
        }

        private Nullable<global::System.Guid> _FbGroupItemId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.Guid> FbTemplateId
        {
            get
            {
                return this._FbTemplateId;
            }
            set
            {
                this.ReportPropertyChanging("FbTemplateId");
                this._FbTemplateId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FbTemplateId");
                this.ReportPropertyChanged("FbTemplateId");
            }
        }

        private Nullable<global::System.Guid> _FbTemplateId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.String BaseAddress
        {
            get
            {
                return this._BaseAddress;
            }
            set
            {
                this.ReportPropertyChanging("BaseAddress");
                this._BaseAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "BaseAddress");
                this.ReportPropertyChanged("BaseAddress");
            }
        }

        private global::System.String _BaseAddress;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Double PositionX
        {
            get
            {
                return this._PositionX;
            }
            set
            {
                this.ReportPropertyChanging("PositionX");
                this._PositionX = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "PositionX");
                this.ReportPropertyChanged("PositionX");
            }
        }

        private global::System.Double _PositionX;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Double PositionY
        {
            get
            {
                return this._PositionY;
            }
            set
            {
                this.ReportPropertyChanging("PositionY");
                this._PositionY = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "PositionY");
                this.ReportPropertyChanged("PositionY");
            }
        }

        private global::System.Double _PositionY;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public global::System.String UserNote
        {
            get
            {
                return this._UserNote;
            }
            set
            {
                this.ReportPropertyChanging("UserNote");
                this._UserNote = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "UserNote");
                this.ReportPropertyChanged("UserNote");
            }
        }

        private global::System.String _UserNote;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<global::System.Double> ItemOrder
        {
            get
            {
                return this._ItemOrder;
            }
            set
            {
                this.ReportPropertyChanging("ItemOrder");
                this._ItemOrder = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ItemOrder");
                this.ReportPropertyChanged("ItemOrder");
            }
        }

        private Nullable<global::System.Double> _ItemOrder;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Byte InputsCount
        {
            get
            {
                return this._InputsCount;
            }
            set
            {
                this.ReportPropertyChanging("InputsCount");
                // A stored byte count from 0 to 255, separate from FbInputs.Count; the template
                // constructor copies it from the template instead of counting legs.
                this._InputsCount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "InputsCount");
                this.ReportPropertyChanged("InputsCount");
            }
        }

        private global::System.Byte _InputsCount;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Byte OutputsCount
        {
            get
            {
                return this._OutputsCount;
            }
            set
            {
                this.ReportPropertyChanging("OutputsCount");
                this._OutputsCount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OutputsCount");
                this.ReportPropertyChanged("OutputsCount");
            }
        }

        private global::System.Byte _OutputsCount;

        #endregion Properties

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_Fb_Scheme", "Controller")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        public Controller Controller
        {
            get
            {
                // Reads the related Controller through the FK_Fb_Scheme association; Value is null
                // when no related entity is attached or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Controller>("FBDBModel.FK_Fb_Scheme", "Controller").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Controller>("FBDBModel.FK_Fb_Scheme", "Controller").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember()]
        public EntityReference<Controller> ControllerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Controller>("FBDBModel.FK_Fb_Scheme", "Controller");
            }
            set
            {
                // A null assignment is ignored and leaves the current reference object in place; a
                // non-null one is passed to InitializeRelatedReference for this association.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Controller>("FBDBModel.FK_Fb_Scheme", "Controller", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_Fb_FbGroup", "FbGroup")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        public FbGroup FbGroup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_Fb_FbGroup", "FbGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_Fb_FbGroup", "FbGroup").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember()]
        public EntityReference<FbGroup> FbGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbGroup>("FBDBModel.FK_Fb_FbGroup", "FbGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbGroup>("FBDBModel.FK_Fb_FbGroup", "FbGroup", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_SchemeItem_FbTemplate", "FbTemplate")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        public FbTemplate FbTemplate
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_SchemeItem_FbTemplate", "FbTemplate").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_SchemeItem_FbTemplate", "FbTemplate").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember()]
        public EntityReference<FbTemplate> FbTemplateReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbTemplate>("FBDBModel.FK_SchemeItem_FbTemplate", "FbTemplate");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbTemplate>("FBDBModel.FK_SchemeItem_FbTemplate", "FbTemplate", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbVariable_SchemeItem", "FbVariable")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        public EntityCollection<FbVariable> FbVariables
        {
            get
            {
                // Returns the live EntityCollection, so adding or removing elements changes the
                // relationship the context tracks; a null assignment is ignored.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbVariable>("FBDBModel.FK_FbVariable_SchemeItem", "FbVariable");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbVariable>("FBDBModel.FK_FbVariable_SchemeItem", "FbVariable", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbInput_SchemeItem", "FbInput")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        public EntityCollection<FbInput> FbInputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbInput>("FBDBModel.FK_FbInput_SchemeItem", "FbInput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbInput>("FBDBModel.FK_FbInput_SchemeItem", "FbInput", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbOutput_SchemeItem", "FbOutput")]
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        public EntityCollection<FbOutput> FbOutputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbOutput>("FBDBModel.FK_FbOutput_SchemeItem", "FbOutput");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbOutput>("FBDBModel.FK_FbOutput_SchemeItem", "FbOutput", value);
                }
            }
        }

        #endregion Navigation Properties

        #region Методы

        /// <summary>
        /// Incremented by the private constructor, which both constructors shown run, so it counts
        /// every instance created in the process through them.
        /// </summary>
        public static int InstancesCr = 0;

        /// <summary>
        /// Incremented only by the finalizer, so it lags behind until the garbage collector has
        /// finalized collected items.
        /// </summary>
        public static int InstancesDe = 0;

        /// <summary>
        /// Does nothing but count; it is used by CreateSchemeItem and, through this(), by the
        /// template constructor.
        /// </summary>
        private SchemeItem()
        {
            InstancesCr++;
        }

        public static int Instances
        {
            // Created minus finalized, for example 10 created and 4 finalized gives 6; items that
            // are unreachable but not yet finalized still count as live.
            get { return InstancesCr - InstancesDe; }
        }

        /// <summary> диструктор (финализатор)
        /// </summary>
        ~SchemeItem()
        {
            // Runs on the finalizer thread when the garbage collector reclaims the object.
            InstancesDe++;
        }

        /// <summary>
        /// The template must not be null, because its Id, counts and leg collections are read
        /// unconditionally; the controller may be null, and in that case no Controller relationship
        /// is set.
        /// </summary>
        public SchemeItem(FbTemplate template, Controller controller)
            : this()
        {
            // A fresh key is assigned first, while the entity is not attached to any context.
            this.Id = Guid.NewGuid();
            if (controller != null)
                Controller = controller;

            // Both the navigation reference and the foreign key are set, and the loops below read
            // the template back through FbTemplate.
            FbTemplate = template;
            FbTemplateId = template.Id;
            Name = template.Name;

            InputsCount = template.InputsCount;
            OutputsCount = template.OutputsCount;

            // Builds one new FbInput for each template input, with this item as its owner; outputs
            // and then variables follow the same pattern.
            foreach (var input in FbTemplate.FbTemplateInputs)
                FbInputs.Add(new FbInput(input, this));

            foreach (var output in FbTemplate.FbTemplateOutputs)
                FbOutputs.Add(new FbOutput(output, this));

            foreach (var variable in FbTemplate.FbTemplateVariables)
                FbVariables.Add(new FbVariable(variable, this));

            // следим за изменениями шаблона
            FbTemplate.PropertyChanged += FbTemplate_PropertyChanged;
        }

        /// <summary>
        /// Re-raises every template property change under the same name on this item, so bindings
        /// to forwarding properties such as Color or Description refresh. The subscription also
        /// means the template holds a reference to this item for as long as the template lives.
        /// </summary>
        private void FbTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Тип ФБ элемента
        /// </summary>
        public int FbType
        {
            // The template's FbType is cast to ushort before it widens to int, so the result is in
            // 0..65535; the setter always throws.
            get { return (ushort)FbTemplate.FbType; }
            set { throw new InvalidOperationException("Нельзя задавать тип ФБ для элемента схемы!"); }
        }

        /// <summary>
        /// Цвет элемента схемы
        /// </summary>
        public Color Color
        {
            // Like the other forwarding getters, this needs FbTemplate to be set; the setter
            // always throws because the colour belongs to the template.
            get { return FbTemplate.Color; }
            set { throw new InvalidOperationException("Нельзя задавать цвет элемента схемы!"); }
        }

        /// <summary>
        /// Получить уникальное имя для копии ФБ
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string UniqueFbName(string value = null)
        {
            // Names of every other item on the same controller, with this item excluded by Id so
            // its own current name is not treated as taken. The query is lazy and runs again on
            // each Contains call.
            var instances = Controller.SchemeItems.Where(v => v.Id != Id).Select(v => v.Name);
            // The base name is the argument if one is given, otherwise the template's name,
            // otherwise a fixed default.
            var namePattern = value ?? ((FbTemplate != null) ? FbTemplate.Name : "Новый ФБ");
            if (!instances.Contains(namePattern))
                return namePattern;

            // Appends a number with no separator. For example, if "Sum" and "Sum1" are taken,
            // "Sum1" fails and "Sum2" is returned.
            for (int i = 1; i <= Int32.MaxValue; i++)
            {
                string nameP = namePattern + i;
                if (!instances.Contains(nameP))
                    return nameP;
            }

            return null;
        }

        /// <summary>
        /// Все ноги ФБ
        /// </summary>
        public IEnumerable<IFbLeg> AllLegs
        {
            // Inputs first, then outputs, then variables, read lazily from the live collections
            // each time the sequence is enumerated.
            get { return FbInputs.OfType<IFbLeg>().Concat(FbOutputs.OfType<IFbLeg>()).Concat(FbVariables.OfType<IFbLeg>()); }
        }

        /// <summary>
        /// Описание шаблона элемента схемы
        /// </summary>
        public string Description
        {
            get
            {
                // Uses the template's Description unless it is null, empty or whitespace only; for
                // example, a Description of "  " makes the template's Name the result.
                if (!string.IsNullOrWhiteSpace(FbTemplate.Description))
                    return FbTemplate.Description;
                return FbTemplate.Name;
            }
            set { throw new InvalidOperationException("Задавать описание можно только шаблону"); }
        }

        /// <summary>
        /// Является ли ФБ уникальным
        /// </summary>
        public bool IsUnique
        {
            // This property and the ones below it read from the template and throw on set, so
            // changes must be made on the FbTemplate, whose PropertyChanged events are re-raised
            // here.
            get { return FbTemplate.IsUnique; }
            set { throw new InvalidOperationException("Задавать уникальность можно только шаблону"); }
        }

        /// <summary>
        /// Обязательный ФБ
        /// </summary>
        public bool IsRequired
        {
            get { return FbTemplate.IsRequired; }
            set { throw new InvalidOperationException("Задавать обязательность можно только шаблону"); }
        }

        /// <summary>
        /// Является ли тип ФБ изменяемым во время работы
        /// </summary>
        public bool IsRuntime
        {
            get { return FbTemplate.IsRuntime; }
            set { throw new InvalidOperationException("Задавать тип ФБ можно только шаблону"); }
        }

        /// <summary>
        /// Минимальное количество не закомментированных входов
        /// </summary>
        public byte MinInputs
        {
            get { return FbTemplate.MinInputs; }
            set { throw new InvalidOperationException("Задавать минимальное количество входов можно только шаблону"); }
        }

        /// <summary>
        /// Минимальное количество не закомментированных выходов
        /// </summary>
        public byte MinOutputs
        {
            get { return FbTemplate.MinOutputs; }
            set { throw new InvalidOperationException("Задавать минимальное количество выходов можно только шаблону"); }
        }

        #region Implementation of IFB

        IEnumerable<IFbInput> IFB.Inputs
        {
            // The explicit IFB members expose the same live collections as lazy sequences of the
            // interface types.
            get { return FbInputs.Cast<IFbInput>(); }
        }

        IEnumerable<IFbOutput> IFB.Outputs
        {
            get { return FbOutputs.Cast<IFbOutput>(); }
        }

        IEnumerable<IFbVariable> IFB.Variables
        {
            get { return FbVariables.Cast<IFbVariable>(); }
        }

        #endregion Implementation of IFB

        /// <summary>
        /// Looks up the item with the same key in the target model, then chooses the action by this
        /// entity's state in its own context. For example, a Modified item whose counterpart exists
        /// in dm has its fields and legs copied onto that counterpart.
        /// </summary>
        public IFB CopyTo(DataModel dm)
        {
            var to = dm.SchemeItems.Where(f => f.Id == Id).FirstOrDefault();
            switch (EntityState)
            {
                // New or unattached items must not already exist in dm; if one does, an
                // InvalidOperationException is thrown. Otherwise a target is created, given this
                // key before AddObject, and filled.
                case EntityState.Detached:
                case EntityState.Added:
                    if (to == null)
                    {
                        to = dm.SchemeItems.CreateObject();
                        to.Id = Id;
                        dm.SchemeItems.AddObject(to);
                        AssignSI(to, dm);
                    }
                    else
                        throw new InvalidOperationException("Добавляем уже существующий ФБ!!!");
                    break;
                // Unchanged and Modified items are written onto the counterpart found by the
                // lookup above.
                case EntityState.Unchanged:
                case EntityState.Modified:
                    AssignSI(to, dm);
                    break;
                // A Deleted item deletes its counterpart from dm, and that counterpart is still
                // returned.
                case EntityState.Deleted:
                    dm.DeleteObject(to);
                    break;
            }
            return to;
        }

        /// <summary>
        /// Legs are copied before the scalar fields, and each leg's CopyTo receives the target item
        /// and model. Only the foreign-key values are copied, not the Controller, FbGroup or
        /// FbTemplate navigation references.
        /// </summary>
        private void AssignSI(SchemeItem to, DataModel dm)
        {
            to.SchemeId = SchemeId;
            foreach (var input in FbInputs)
                input.CopyTo(to, dm);
            foreach (var output in FbOutputs)
                output.CopyTo(to, dm);
            foreach (var variable in FbVariables)
                variable.CopyTo(to, dm);
            to.InputsCount = InputsCount;
            to.Name = Name;
            to.OutputsCount = OutputsCount;
            to.FbGroupItemId = FbGroupItemId;
            to.FbTemplateId = FbTemplateId;
            to.PositionX = PositionX;
            to.PositionY = PositionY;
            to.SchemeId = SchemeId;
            to.UserNote = UserNote;
            to.ItemOrder = ItemOrder;
        }

        /// <summary>
        /// Получить имя, не занятое другой ногой этого типа
        /// </summary>
        /// <param name="nameTemplate"></param>
        /// <param name="legType"></param>
        /// <returns></returns>
        public string UniqueLegName(string nameTemplate, Type legType)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Очищает все подчиненные сущности.
        /// </summary>
        /// <param name="entitiestodelete"></param>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
            // Iterates over a ToList snapshot because each element is removed from the collection
            // inside the loop. Each leg adds its own dependents through its ClearRelatedData
            // before it adds itself, so dependents come ahead of their owners in the list.
            foreach (var item in FbInputs.ToList())
            {
                item.ClearRelatedData(ref entitiestodelete);
                entitiestodelete.Add(item);
                // Removing the leg only breaks its link to this item; the entity itself is handed
                // to the caller through entitiestodelete.
                FbInputs.Remove(item);
            }
            foreach (var item in FbOutputs.ToList())
            {
                item.ClearRelatedData(ref entitiestodelete);
                entitiestodelete.Add(item);
                FbOutputs.Remove(item);
            }
            foreach (var item in FbVariables.ToList())
            {
                item.ClearRelatedData(ref entitiestodelete);
                entitiestodelete.Add(item);
                FbVariables.Remove(item);
            }
        }

        /// <summary>
        /// Дублировать содержимое в проект целиком
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        public SchemeItem DuplicateLocal(DataModel dm)
        {
            // Unlike CopyTo, the copy gets a new key, so it can sit next to the original in the
            // same model. The key is set before AddObject, legs are duplicated onto the new item,
            // and Name, position and scheme are copied unchanged.
            var to = dm.SchemeItems.CreateObject();
            to.Id = Guid.NewGuid();
            dm.SchemeItems.AddObject(to);
            to.SchemeId = SchemeId;
            foreach (var input in FbInputs)
                input.DuplicateTo(to, dm);
            foreach (var output in FbOutputs)
                output.DuplicateTo(to, dm);
            foreach (var variable in FbVariables)
                variable.DuplicateTo(to, dm);
            to.InputsCount = InputsCount;
            to.Name = Name;
            to.OutputsCount = OutputsCount;
            to.FbGroupItemId = FbGroupItemId;
            to.FbTemplateId = FbTemplateId;
            to.PositionX = PositionX;
            to.PositionY = PositionY;
            to.SchemeId = SchemeId;
            to.UserNote = UserNote;
            to.ItemOrder = ItemOrder;
            return to;
        }

        #region Implementation of IEntityState

        /// <summary>
        /// Состояние объекта
        /// </summary>
        EntityState IEntityState.EntityState
        {
            // Exposes the state inherited from EntityObject through the IEntityState interface.
            get { return EntityState; }
        }

        #endregion Implementation of IEntityState

        #endregion Методы
    }
}
