/*
 * Defines an Entity Framework entity mapped to the "Controller" type of the FBDBModel model. Its
 * scalar setters raise the EntityObject change notifications that the context's change tracker
 * relies on. Its SchemeItems collection is read through the relationship manager rather than a
 * field. Static counters estimate live instances: the constructor increments one and the finalizer
 * increments the other, and Instances returns the difference.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Configurator.Model.DataStorage
{
    [Serializable]
    [EdmEntityType(NamespaceName = "FBDBModel", Name = "Controller")]
    [DataContract(IsReference = true)]
    public class Controller : EntityObject
    {
        /// <summary>
        /// Incremented by every run of the parameterless constructor, including the one
        /// CreateController triggers through its object initializer.
        /// </summary>
        public static int InstancesCr = 0;
        /// <summary>
        /// Incremented only by the finalizer, so it lags until the garbage collector actually
        /// finalizes an instance.
        /// </summary>
        public static int InstancesDe = 0;

        #region Factory Method

        /// <summary>
        /// Create a new Controller object.
        /// </summary>
        /// <param name="executeFrequency">Initial value of the ExecuteFrequency property.</param>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static Controller CreateController(byte executeFrequency, System.Guid id, string name)
        {
            // The object initializer runs the parameterless constructor first, so its random Id is
            // then replaced by the given id, and the creation counter still goes up by one.
            return new Controller
                       {
                           ExecuteFrequency = executeFrequency,
                           Id = id,
                           Name = name
                       };
        }
        public Controller()
        {
            // Gives every new instance a non-empty key before any caller sets properties.
            Id = Guid.NewGuid();
            Configurator.Model.DataStorage.Controller.InstancesCr++;
        }
        #endregion

        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public byte ExecuteFrequency
        {
            get
            {
                return _ExecuteFrequency;
            }
            set
            {
                // The changing/changed pair brackets the assignment so the change tracker records
                // the old and new values; unlike Id, this reports even when the same value is
                // assigned again.
                this.ReportPropertyChanging("ExecuteFrequency");
                _ExecuteFrequency = StructuralObject.SetValidValue(value, "ExecuteFrequency");
                this.ReportPropertyChanged("ExecuteFrequency");
            }
        }
        private byte _ExecuteFrequency;

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public System.Guid Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Assigning an equal Guid does nothing, so when CreateController replaces the
                // constructor's Id only a real difference is reported.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private global::System.Guid _Id;

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // The false argument marks Name as non-nullable, so SetValidValue rejects null;
                // Description below passes true and accepts null.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private string _Description;

        #endregion

        #region Navigation Properties

        [DataMember]
        [EdmRelationshipNavigationProperty("FBDBModel", "FK_Fb_Scheme", "SchemeItem")]
        [System.Xml.Serialization.SoapIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public EntityCollection<SchemeItem> SchemeItems
        {
            get
            {
                // Each read asks the relationship manager for the tracked SchemeItem end of
                // FK_Fb_Scheme, so the collection is owned by the entity's relationships, not
                // stored here.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SchemeItem>("FBDBModel.FK_Fb_Scheme", "SchemeItem");
            }
            set
            {
                // A null assignment is ignored and the current collection stays; a non-null one
                // initializes the relationship end with the given collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SchemeItem>("FBDBModel.FK_Fb_Scheme", "SchemeItem", value);
                }
            }
        }

        public static int Instances
        {
            // Example: 5 constructions and 2 finalizations give 3; objects that are unreachable
            // but not yet finalized still count.
            get { return Configurator.Model.DataStorage.Controller.InstancesCr - Configurator.Model.DataStorage.Controller.InstancesDe; }
        }
        #endregion

        /// <summary>
        /// Has no EDM or DataMember attribute, so the model does not map this list and the data
        /// contract does not include it.
        /// </summary>
        public System.Collections.Generic.List<SchemeItem> ItemsToDelete = new System.Collections.Generic.List<SchemeItem>();

        ~Controller()
        {
            // Runs on the garbage collector's finalization, not when the entity leaves a context.
            Configurator.Model.DataStorage.Controller.InstancesDe++;
        }

        public override string ToString()
        {
            // Lets controls that display an object through ToString show the controller's Name; a
            // null Name yields null.
            return Name;
        }
    }
}
