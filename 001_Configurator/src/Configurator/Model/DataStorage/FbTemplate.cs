/*
 * Maps one template record of the FBDBModel Entity Framework model and adds the editing operations
 * on it. Scalar properties store their values in private fields and report every change through
 * EntityObject's change tracking. Related records (the dictionary folder, inputs, outputs,
 * variables, GrouppedFb entries and scheme items) are reached through the RelationshipManager, not
 * held in fields. AddLeg, Duplicate, CopyTo and ClearRelatedData build on these collections to
 * add, clone, move into a DataModel or tear down a template together with its legs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configurator.Interfaces;
using System.Runtime.Serialization;
using Renlenor.Controls.FB.Helpers;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Data;
using Newtonsoft.Json;

namespace Configurator.Model.DataStorage
{
    [Serializable]
    [EdmEntityType(NamespaceName = "FBDBModel", Name = "FbTemplate")]
    [DataContract(IsReference = true)]
    public class FbTemplate : EntityObject, IFB, INotifyPropertyChanged, IEntityState
    {
        #region Entity Properties

        /// <summary>
        /// Backing fields for the mapped scalars. CopyTo writes them directly on a fresh instance,
        /// which skips the setters and their change reporting.
        /// </summary>
        private Guid _Id;
        private string _Name;
        private string _Description;
        private bool _IsRuntime;
        private bool _IsUnique;
        private bool _IsRequired;
        private Guid _DictFolderId;
        private int _FbType;
        private byte _MinInputs;
        private byte _MinOutputs;
        private byte _InputsCount;
        private byte _OutputsCount;
        private int _ColorInt;

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid Id
        {
            get { return _Id; }
            set
            {
                // Id is the entity key and is the only setter that returns early on an equal
                // value. Every other setter below reports changing and changed on each assignment,
                // even when the value is the same.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                ReportPropertyChanging("Name");
                // Passing false marks Name as non-nullable, so SetValidValue rejects null here,
                // while Description below passes true and accepts null.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set
            {
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                ReportPropertyChanged("Description");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsRuntime
        {
            get { return _IsRuntime; }
            set
            {
                ReportPropertyChanging("IsRuntime");
                _IsRuntime = StructuralObject.SetValidValue(value, "IsRuntime");
                ReportPropertyChanged("IsRuntime");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsUnique
        {
            get { return _IsUnique; }
            set
            {
                ReportPropertyChanging("IsUnique");
                _IsUnique = StructuralObject.SetValidValue(value, "IsUnique");
                ReportPropertyChanged("IsUnique");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool IsRequired
        {
            get { return _IsRequired; }
            set
            {
                ReportPropertyChanging("IsRequired");
                _IsRequired = StructuralObject.SetValidValue(value, "IsRequired");
                ReportPropertyChanged("IsRequired");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid DictFolderId
        {
            get { return _DictFolderId; }
            set
            {
                ReportPropertyChanging("DictFolderId");
                _DictFolderId = StructuralObject.SetValidValue(value, "DictFolderId");
                ReportPropertyChanged("DictFolderId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int FbType
        {
            get { return _FbType; }
            set
            {
                ReportPropertyChanging("FbType");
                _FbType = StructuralObject.SetValidValue(value, "FbType");
                ReportPropertyChanged("FbType");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte MinInputs
        {
            get { return _MinInputs; }
            set
            {
                ReportPropertyChanging("MinInputs");
                _MinInputs = StructuralObject.SetValidValue(value, "MinInputs");
                ReportPropertyChanged("MinInputs");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte MinOutputs
        {
            get { return _MinOutputs; }
            set
            {
                ReportPropertyChanging("MinOutputs");
                _MinOutputs = StructuralObject.SetValidValue(value, "MinOutputs");
                ReportPropertyChanged("MinOutputs");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte InputsCount
        {
            get { return _InputsCount; }
            set
            {
                ReportPropertyChanging("InputsCount");
                _InputsCount = StructuralObject.SetValidValue(value, "InputsCount");
                ReportPropertyChanged("InputsCount");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte OutputsCount
        {
            get { return _OutputsCount; }
            set
            {
                ReportPropertyChanging("OutputsCount");
                _OutputsCount = StructuralObject.SetValidValue(value, "OutputsCount");
                ReportPropertyChanged("OutputsCount");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int ColorInt
        {
            get { return _ColorInt; }
            // The setter is protected, so outside code changes the stored value through the Color
            // property, which packs ARGB into this int.
            protected set
            {
                ReportPropertyChanging("ColorInt");
                _ColorInt = StructuralObject.SetValidValue(value, "ColorInt");
                ReportPropertyChanged("ColorInt");
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbTemplate_FbDictionaryFolder1", "FbDictionaryFolder")]
        public FbDictionaryFolder FbDictionaryFolder
        {
            get
            {
                // The folder is resolved through the relationship named in the attribute, so the
                // value depends on the context having loaded or attached the related folder.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbTemplate_FbDictionaryFolder1", "FbDictionaryFolder").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbTemplate_FbDictionaryFolder1", "FbDictionaryFolder").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<FbDictionaryFolder> FbDictionaryFolderReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbTemplate_FbDictionaryFolder1", "FbDictionaryFolder");
            }
            set
            {
                // A null assignment is ignored, which leaves any reference already initialised by
                // the RelationshipManager in place.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FbDictionaryFolder>("FBDBModel.FK_FbTemplate_FbDictionaryFolder1", "FbDictionaryFolder", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbTemplateInput_FbTemplate", "FbTemplateInput")]
        public EntityCollection<FbTemplateInput> FbTemplateInputs
        {
            get
            {
                // Each get asks the RelationshipManager for the live collection, so adds and
                // removes through it are tracked by Entity Framework.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbTemplateInput>("FBDBModel.FK_FbTemplateInput_FbTemplate", "FbTemplateInput");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbTemplateInput>("FBDBModel.FK_FbTemplateInput_FbTemplate", "FbTemplateInput", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbTemplateOutput_FbTemplate", "FbTemplateOutput")]
        public EntityCollection<FbTemplateOutput> FbTemplateOutputs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbTemplateOutput>("FBDBModel.FK_FbTemplateOutput_FbTemplate", "FbTemplateOutput");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbTemplateOutput>("FBDBModel.FK_FbTemplateOutput_FbTemplate", "FbTemplateOutput", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_FbTemplateVariable_FbTemplate", "FbTemplateVariable")]
        public EntityCollection<FbTemplateVariable> FbTemplateVariables
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FbTemplateVariable>("FBDBModel.FK_FbTemplateVariable_FbTemplate", "FbTemplateVariable");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FbTemplateVariable>("FBDBModel.FK_FbTemplateVariable_FbTemplate", "FbTemplateVariable", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_GrouppedFb_FbTemplate", "GrouppedFb")]
        public EntityCollection<GrouppedFb> GrouppedFbs
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GrouppedFb>("FBDBModel.FK_GrouppedFb_FbTemplate", "GrouppedFb");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GrouppedFb>("FBDBModel.FK_GrouppedFb_FbTemplate", "GrouppedFb", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_SchemeItem_FbTemplate", "SchemeItem")]
        public EntityCollection<SchemeItem> SchemeItems
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SchemeItem>("FBDBModel.FK_SchemeItem_FbTemplate", "SchemeItem");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SchemeItem>("FBDBModel.FK_SchemeItem_FbTemplate", "SchemeItem", value);
                }
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// The parameterless constructor runs first and sets a random color, a default name and a
        /// new Id. The initializer then overwrites all three. Description is not a parameter and
        /// stays null.
        /// </summary>
        public static FbTemplate CreateFbTemplate(Guid id, string name,
            bool isRuntime, bool isUnique, bool isRequired,
            Guid dictFolderId,
            int fbType, byte minInputs, byte minOutputs,
            byte inputsCount, byte outputsCount, int colorInt)
        {
            return new FbTemplate()
                {
                    Id = id,
                    Name = name,
                    IsRuntime = isRuntime,
                    IsUnique = isUnique,
                    IsRequired = isRequired,
                    DictFolderId = dictFolderId,
                    FbType = fbType,
                    MinInputs = minInputs,
                    MinOutputs = minOutputs,
                    InputsCount = inputsCount,
                    OutputsCount = outputsCount,
                    ColorInt=colorInt
                };
        }

        public FbTemplate()
        {
            // This fixed default name and the opaque random color below give a template created in
            // the editor usable values before the user edits it.
            Name = "Новый ФБ";
            // Each new instance gets a fresh key, so two templates built with this constructor
            // never share an Id unless one is assigned afterwards.
            Id = Guid.NewGuid();
            MinInputs = 0;
            MinOutputs = 0;
            InputsCount = 0;
            OutputsCount = 0;
            // Random.Next(0x00FFFFFF) gives 0..0xFFFFFE for the low 24 bits, and OR-ing 0xFF000000
            // fills the top byte. For example, 0x123456 becomes 0xFF123456 before it is handed to
            // ColorHelper.ToColor.
            Color = Renlenor.Controls.FB.Helpers.ColorHelper.ToColor((uint)(new Random().Next(0x00FFFFFF) | 0xFF000000));
        }

        public string UniqueFbName(string value)
        {
            return value;
        }

        protected override void OnPropertyChanged(string property)
        {
            base.OnPropertyChanged(property);
        }
       

        #endregion
        #region Properties

        public Color Color
        {
            get
            {
                // Unpacks ColorInt as A,R,G,B from the high byte down. For 0xFF123456, stored as
                // the negative int -15584170, the arithmetic shift by 24 gives -1, and the byte
                // cast turns that into 0xFF. So alpha comes out as 255, with R=0x12, G=0x34 and
                // B=0x56.
                return Color.FromArgb((byte)(ColorInt >> 24), (byte)(ColorInt >> 16), (byte)(ColorInt >> 8), (byte)ColorInt);
            }
            set
            {
                // Packs the four bytes into one int. With A=255 the top bit lands in the sign bit,
                // so opaque colors are stored as negative numbers. Setting ColorInt already
                // reports ColorInt, and the extra call also notifies listeners bound to Color.
                ColorInt = value.A << 24 | value.R << 16 | value.G << 8 | value.B;
                OnPropertyChanged("Color");
            }
        }

        public double? ItemOrder
        {
            // This template always reports no order, and any attempt to set one throws.
            get { return null; }
            set { throw new InvalidOperationException(); }
        }

        public IEnumerable<IFbInput> Inputs
        {
            // Cast is lazy. Each enumeration reads the collection as it is at that moment, and an
            // element that does not implement the interface fails only when it is reached.
            get { return FbTemplateInputs.Cast<IFbInput>(); }
        }

        public IEnumerable<IFbOutput> Outputs
        {
            get { return FbTemplateOutputs.Cast<IFbOutput>(); }
        }

        public IEnumerable<IFbVariable> Variables
        {
            get { return FbTemplateVariables.Cast<IFbVariable>(); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Dispatches on the runtime type of the leg. Inputs and outputs also raise MinInputs or
        /// MinOutputs by one, variables change no counter, and InputsCount and OutputsCount are
        /// never touched. A leg of any other type is rejected with an exception.
        /// </summary>
        public void AddLeg(IFbLeg leg)
        {
            FbTemplateInput input = leg as FbTemplateInput;
            if (input != null)
            {
                FbTemplateInputs.Add(input);
                // MinInputs is a byte, so in the default unchecked context the 256th increment
                // wraps it to 0.
                MinInputs++;
                return;
            }

            FbTemplateOutput output = leg as FbTemplateOutput;
            if (output != null)
            {

                FbTemplateOutputs.Add(output);
                MinOutputs++;
                return;
            }

            FbTemplateVariable variable = leg as FbTemplateVariable;
            if (variable != null)
            {
                FbTemplateVariables.Add(variable);
                return;
            }
            throw new InvalidOperationException("Configurator: Undeclared leg type!");
        }


       
        /// <summary>
        /// Builds a detached copy with a new Id. Each leg is handed the new template through the
        /// leg's own Duplicate, and the scalar values are copied over.
        /// </summary>
        public FbTemplate Duplicate()
        {
            FbTemplate newFbTemplate = new FbTemplate();
            newFbTemplate.Color = this.Color;
            newFbTemplate.Description = this.Description;
            newFbTemplate.DictFolderId = this.DictFolderId;
            foreach (FbTemplateInput template in this.FbTemplateInputs)
            {
                template.Duplicate(newFbTemplate);
            }
            foreach (FbTemplateOutput template in this.FbTemplateOutputs)
            {
                template.Duplicate(newFbTemplate);
            }
            foreach (FbTemplateVariable template in this.FbTemplateVariables)
            {
                template.Duplicate(newFbTemplate);
            }
            // The counters are assigned after the legs are duplicated, so they end up equal to the
            // source values whatever the leg duplication did to them.
            newFbTemplate.FbType = this.FbType;
            newFbTemplate.InputsCount = this.InputsCount;
            newFbTemplate.IsRequired = this.IsRequired;
            newFbTemplate.IsRuntime = this.IsRuntime;
            newFbTemplate.IsUnique = this.IsUnique;
            newFbTemplate.MinInputs = this.MinInputs;
            newFbTemplate.MinOutputs = this.MinOutputs;
            newFbTemplate.Name = this.Name;
            newFbTemplate.OutputsCount = this.OutputsCount;
            return newFbTemplate;
        }

        /// <summary>
        /// Moves this template into the given DataModel according to its current EntityState and
        /// returns the object that model should use. Added creates a new instance with the same
        /// field values and Id, adds it, then falls through to the leg copying and returns that new
        /// instance. Detached attaches this object itself, and Deleted marks it for deletion. Both
        /// of these skip the legs and return this. Unchanged and Modified copy the legs and return
        /// this.
        /// </summary>
        public IFB CopyTo(DataModel dm)
        {
            FbTemplate to = this;
            switch (EntityState)
            {
                case EntityState.Added:
                    // The object initializer sets the backing fields, not the properties, so the
                    // values go in without change reporting before AddObject attaches the
                    // instance.
                    dm.FbTemplates.AddObject(
                        to = new FbTemplate()
                            {
                                _Description = this._Description,
                                _DictFolderId = this._DictFolderId,
                                _FbType = this._FbType,
                                _Id = this._Id,
                                _InputsCount = this._InputsCount,
                                _IsRequired = this._IsRequired,
                                _IsRuntime = this._IsRuntime,
                                _IsUnique = this._IsUnique,
                                _MinInputs = this._MinInputs,
                                _MinOutputs = this._MinOutputs,
                                _Name = this._Name,
                                _OutputsCount = this._OutputsCount,
                                _ColorInt=this.ColorInt
                            }
                        );
                    // The C# switch has no implicit fall-through, so each case ends in an explicit
                    // goto and finally reaches the single return in default.
                    goto case EntityState.Unchanged;
                case EntityState.Detached:
                    dm.FbTemplates.AddObject(this);
                    goto default;
                case EntityState.Deleted:
                    dm.DeleteObject(this);
                    goto default;
                case EntityState.Unchanged://или Modified
                case EntityState.Modified:

                    // Each leg copies itself into dm with this template passed as owner. All three
                    // collections are handled in the same way.
                    foreach (FbTemplateInput template in FbTemplateInputs)
                        template.CopyTo(this, dm);
                    foreach (FbTemplateOutput template in FbTemplateOutputs)
                        template.CopyTo(this, dm);
                    foreach (FbTemplateVariable template in FbTemplateVariables)
                        template.CopyTo(this, dm);

                    goto default;


                default:

                    return to;
            }
        }

        /// <summary>
        /// Copies this template's values and legs onto an existing target through its setters, so
        /// each change is reported on the target. Id is not copied, which leaves the target's key
        /// alone.
        /// </summary>
        private void AssignFbT(FbTemplate to, DataModel dm)
        {
            to.Color = Color;
            to.Description = Description;
            to.DictFolderId = DictFolderId;
            foreach (FbTemplateInput template in FbTemplateInputs)
                template.CopyTo(to, dm);
            foreach (FbTemplateOutput template in FbTemplateOutputs)
                template.CopyTo(to, dm);
            foreach (FbTemplateVariable template in FbTemplateVariables)
                template.CopyTo(to, dm);

            // As in Duplicate, the counters are written after the legs have been copied, so the
            // final values match this template.
            to.FbType = FbType;
            to.InputsCount = InputsCount;
            to.IsRequired = IsRequired;
            to.IsRuntime = IsRuntime;
            to.IsUnique = IsUnique;
            to.MinInputs = MinInputs;
            to.MinOutputs = MinOutputs;
            to.Name = Name;
            to.OutputsCount = OutputsCount;
        }

        /// <summary>
        /// Chooses the name list by exact type equality, so a subclass of a leg type matches none
        /// of the branches. It then appends 1, 2, 3 and so on to the template and returns the first
        /// name that is not taken. For example, with inputs "In1" and "In2" and template "In", it
        /// returns "In3".
        /// </summary>
        public string UniqueLegName(string nameTemplate, Type legType)
        {
            IEnumerable<string> ioNames = null;
            if (legType == typeof (FbTemplateInput))
                ioNames = Inputs.Select(i => i.Name);
            else if (legType == typeof (FbTemplateOutput))
                ioNames = Outputs.Select(o => o.Name);
            else if (legType == typeof (FbTemplateVariable))
                ioNames = Variables.Select(v => v.Name);


            for (int i = 1; i <= Int32.MaxValue; i++)
                if (!ioNames.Contains(nameTemplate + i))
                    return nameTemplate + i;

            return null;
        }


        /// <summary>
        /// Detaches every child from this template and records the entities the caller should
        /// delete. Each child first clears its own dependents, so they enter the list before the
        /// child itself. Inputs, outputs, variables and scheme items are handled in that order. The
        /// folder reference and GrouppedFbs are left untouched.
        /// </summary>
        public void ClearRelatedData(ref List<EntityObject> entitiestodelete)
        {
                // ToList takes a snapshot first, because removing from the EntityCollection while
                // enumerating it directly would break the enumeration.
                foreach (FbTemplateInput fb in FbTemplateInputs.ToList())
                {
                    fb.ClearRelatedData(ref entitiestodelete);
                    entitiestodelete.Add(fb);
                    FbTemplateInputs.Remove(fb);
                }
                foreach (FbTemplateOutput fb in FbTemplateOutputs.ToList())
                {
                    fb.ClearRelatedData(ref entitiestodelete);
                    entitiestodelete.Add(fb);
                    FbTemplateOutputs.Remove(fb);
                }
                foreach (FbTemplateVariable fb in FbTemplateVariables.ToList())
                {
                    fb.ClearRelatedData(ref entitiestodelete);
                    entitiestodelete.Add(fb);
                    FbTemplateVariables.Remove(fb);
                }
                foreach (SchemeItem s in SchemeItems.ToList())
                {
                    s.ClearRelatedData(ref entitiestodelete);
                    entitiestodelete.Add(s);
                    SchemeItems.Remove(s);
                }
        }
        public override string ToString()
        {
            // Produces "(type, flag) name". For example, FbType 3 with IsRuntime false and Name
            // "X" gives "(3, ММО) X".
            return "(" + FbType.ToString() + ", " + (IsRuntime ? "Р" : "ММО") + ") " + Name;
        }
        #endregion


        /// <summary>
        /// Explicit implementation, so the EntityObject state can be read through IEntityState
        /// without adding a public member.
        /// </summary>
        EntityState IEntityState.EntityState
        {
            get { return this.EntityState; }
        }
    }
}
