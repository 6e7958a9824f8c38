/*
 * Provides an Entity Framework ObjectContext for the "DataModel" container, which can be opened
 * from the named configuration entry, an explicit connection string or an existing
 * EntityConnection. Each constructor turns on lazy loading. One ObjectSet per entity set is
 * created on first access and cached for queries. The AddTo methods place new objects into the
 * matching set in Added state. The context tracks everything added or loaded, so changes reach the
 * database only when SaveChanges is called on the same instance.
 */
using System;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;

namespace Configurator.Model.DataStorage
{
    public class DataModel : ObjectContext
    {
        /// <summary>
        /// Creates a folder with a fresh Guid key, links it to its parent and adds it to this
        /// context in one step; nothing is written until SaveChanges.
        /// </summary>
        public FbDictionaryFolder CreateFbDictionaryFolder(string name, FbDictionaryFolder parentFolder)
        {
            FbDictionaryFolder fbDictionaryFolder = new FbDictionaryFolder();
            fbDictionaryFolder.Id = Guid.NewGuid();
            fbDictionaryFolder.Name = name;
            // The parent link is set before the add, so the relationship is tracked together with
            // the new folder.
            fbDictionaryFolder.ParentFolder = parentFolder;
            this.AddToFbDictionaryFolders(fbDictionaryFolder);
            return fbDictionaryFolder;
        }


        /// <summary>
        /// Creates datamodel with connectionstring provided in App.ConnectionString
        /// </summary>
        public static DataModel CreateNew()
        {
            // Reads App.ConnectionString on every call, so each call yields a separate context
            // with its own change tracking and its own cached sets.
            return new DataModel(App.ConnectionString);
        }


        /// <summary>
        /// "name=DataModel" resolves the connection string named DataModel from the application
        /// configuration; the second argument is the default container used to qualify entity set
        /// names.
        /// </summary>
        public DataModel()
            : 
            base("name=DataModel", "DataModel")
        {
            // Lazy loading lets navigation properties such as Controller.SchemeItems fetch their
            // rows on first access while this context is alive.
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Takes a full entity connection string, as CreateNew supplies, instead of a configuration
        /// name.
        /// </summary>
        public DataModel(string connectionString)
            : base(connectionString, "DataModel")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Builds the context over a connection the caller already has, with the same container
        /// name and lazy loading.
        /// </summary>
        public DataModel(EntityConnection connection)
            : base(connection, "DataModel")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        public ObjectSet<AllowedType> AllowedTypes
        {
            get
            {
                // The set is created once and cached in the field, so repeated reads return the
                // same ObjectSet; every set property below follows this pattern.
                if ((_AllowedTypes == null))
                {
                    // The name must match an entity set in the DataModel container's mapping, or
                    // creating the set fails.
                    _AllowedTypes = base.CreateObjectSet<AllowedType>("AllowedTypes");
                }
                return _AllowedTypes;
            }
        }
        private ObjectSet<AllowedType> _AllowedTypes;

        public ObjectSet<Controller> Controllers
        {
            get
            {
                if ((_Controllers == null))
                {
                    _Controllers = base.CreateObjectSet<Controller>("Controllers");
                }
                return _Controllers;
            }
        }
        private ObjectSet<Controller> _Controllers;

        public ObjectSet<FbDictionaryFolder> FbDictionaryFolders
        {
            get
            {
                if ((_FbDictionaryFolders == null))
                {
                    _FbDictionaryFolders = base.CreateObjectSet<FbDictionaryFolder>("FbDictionaryFolders");
                }
                return _FbDictionaryFolders;
            }
        }
        private ObjectSet<FbDictionaryFolder> _FbDictionaryFolders;

        public ObjectSet<FbGroup> FbGroups
        {
            get
            {
                if ((_FbGroups == null))
                {
                    _FbGroups = base.CreateObjectSet<FbGroup>("FbGroups");
                }
                return _FbGroups;
            }
        }
        private ObjectSet<FbGroup> _FbGroups;

        public ObjectSet<FbTemplate> FbTemplates
        {
            get
            {
                if ((_FbTemplates == null))
                {
                    _FbTemplates = base.CreateObjectSet<FbTemplate>("FbTemplates");
                }
                return _FbTemplates;
            }
        }
        private ObjectSet<FbTemplate> _FbTemplates;

        public ObjectSet<FbTemplateInput> FbTemplateInputs
        {
            get
            {
                if ((_FbTemplateInputs == null))
                {
                    _FbTemplateInputs = base.CreateObjectSet<FbTemplateInput>("FbTemplateInputs");
                }
                return _FbTemplateInputs;
            }
        }
        private ObjectSet<FbTemplateInput> _FbTemplateInputs;

        public ObjectSet<FbTemplateOutput> FbTemplateOutputs
        {
            get
            {
                if ((_FbTemplateOutputs == null))
                {
                    _FbTemplateOutputs = base.CreateObjectSet<FbTemplateOutput>("FbTemplateOutputs");
                }
                return _FbTemplateOutputs;
            }
        }
        private ObjectSet<FbTemplateOutput> _FbTemplateOutputs;

        public ObjectSet<FbTemplateVariable> FbTemplateVariables
        {
            get
            {
                if ((_FbTemplateVariables == null))
                {
                    _FbTemplateVariables = base.CreateObjectSet<FbTemplateVariable>("FbTemplateVariables");
                }
                return _FbTemplateVariables;
            }
        }
        private ObjectSet<FbTemplateVariable> _FbTemplateVariables;

        public ObjectSet<GroupInput> GroupInputs
        {
            get
            {
                if ((_GroupInputs == null))
                {
                    _GroupInputs = base.CreateObjectSet<GroupInput>("GroupInputs");
                }
                return _GroupInputs;
            }
        }
        private ObjectSet<GroupInput> _GroupInputs;

        public ObjectSet<GroupOutput> GroupOutputs
        {
            get
            {
                if ((_GroupOutputs == null))
                {
                    _GroupOutputs = base.CreateObjectSet<GroupOutput>("GroupOutputs");
                }
                return _GroupOutputs;
            }
        }
        private ObjectSet<GroupOutput> _GroupOutputs;

        public ObjectSet<GrouppedFb> GrouppedFbs
        {
            get
            {
                if ((_GrouppedFbs == null))
                {
                    _GrouppedFbs = base.CreateObjectSet<GrouppedFb>("GrouppedFbs");
                }
                return _GrouppedFbs;
            }
        }
        private ObjectSet<GrouppedFb> _GrouppedFbs;

        public ObjectSet<GrouppedFbInput> GrouppedFbInputs
        {
            get
            {
                if ((_GrouppedFbInputs == null))
                {
                    _GrouppedFbInputs = base.CreateObjectSet<GrouppedFbInput>("GrouppedFbInputs");
                }
                return _GrouppedFbInputs;
            }
        }
        private ObjectSet<GrouppedFbInput> _GrouppedFbInputs;

        public ObjectSet<GrouppedFbOutput> GrouppedFbOutputs
        {
            get
            {
                if ((_GrouppedFbOutputs == null))
                {
                    _GrouppedFbOutputs = base.CreateObjectSet<GrouppedFbOutput>("GrouppedFbOutputs");
                }
                return _GrouppedFbOutputs;
            }
        }
        private ObjectSet<GrouppedFbOutput> _GrouppedFbOutputs;

        /// <summary>
        /// This property and its entity set name are singular, matching the string used by
        /// AddToFbVariable below.
        /// </summary>
        public ObjectSet<FbVariable> FbVariable
        {
            get
            {
                if ((_FbVariable == null))
                {
                    _FbVariable = base.CreateObjectSet<FbVariable>("FbVariable");
                }
                return _FbVariable;
            }
        }
        private ObjectSet<FbVariable> _FbVariable;

        public ObjectSet<SchemeItem> SchemeItems
        {
            get
            {
                if ((_SchemeItems == null))
                {
                    _SchemeItems = base.CreateObjectSet<SchemeItem>("SchemeItems");
                }
                return _SchemeItems;
            }
        }
        private ObjectSet<SchemeItem> _SchemeItems;

        public ObjectSet<FbInput> FbInputs
        {
            get
            {
                if ((_FbInputs == null))
                {
                    _FbInputs = base.CreateObjectSet<FbInput>("FbInputs");
                }
                return _FbInputs;
            }
        }
        private ObjectSet<FbInput> _FbInputs;

        public ObjectSet<FbOutput> FbOutputs
        {
            get
            {
                if ((_FbOutputs == null))
                {
                    _FbOutputs = base.CreateObjectSet<FbOutput>("FbOutputs");
                }
                return _FbOutputs;
            }
        }
        private ObjectSet<FbOutput> _FbOutputs;

        /// <summary>
        /// Each AddTo method calls AddObject with its set name, putting the object into Added
        /// state; related objects that are not yet tracked are added with it.
        /// </summary>
        public void AddToAllowedTypes(AllowedType allowedType)
        {
            base.AddObject("AllowedTypes", allowedType);
        }

        /// <summary>
        /// A Controller from CreateController already carries its key, so it can be passed here
        /// directly.
        /// </summary>
        public void AddToControllers(Controller controller)
        {
            base.AddObject("Controllers", controller);
        }

        public void AddToFbDictionaryFolders(FbDictionaryFolder fbDictionaryFolder)
        {
            base.AddObject("FbDictionaryFolders", fbDictionaryFolder);
        }

        public void AddToFbGroups(FbGroup fbGroup)
        {
            base.AddObject("FbGroups", fbGroup);
        }

        public void AddToFbTemplates(FbTemplate fbTemplate)
        {
            base.AddObject("FbTemplates", fbTemplate);
        }

        public void AddToFbTemplateInputs(FbTemplateInput fbTemplateInput)
        {
            base.AddObject("FbTemplateInputs", fbTemplateInput);
        }

        public void AddToFbTemplateOutputs(FbTemplateOutput fbTemplateOutput)
        {
            base.AddObject("FbTemplateOutputs", fbTemplateOutput);
        }

        public void AddToFbTemplateVariables(FbTemplateVariable fbTemplateVariable)
        {
            base.AddObject("FbTemplateVariables", fbTemplateVariable);
        }

        public void AddToGroupInputs(GroupInput groupInput)
        {
            base.AddObject("GroupInputs", groupInput);
        }

        public void AddToGroupOutputs(GroupOutput groupOutput)
        {
            base.AddObject("GroupOutputs", groupOutput);
        }

        public void AddToGrouppedFbs(GrouppedFb grouppedFb)
        {
            base.AddObject("GrouppedFbs", grouppedFb);
        }

        public void AddToGrouppedFbInputs(GrouppedFbInput grouppedFbInput)
        {
            base.AddObject("GrouppedFbInputs", grouppedFbInput);
        }

        public void AddToGrouppedFbOutputs(GrouppedFbOutput grouppedFbOutput)
        {
            base.AddObject("GrouppedFbOutputs", grouppedFbOutput);
        }

        /// <summary>
        /// Uses the singular set name "FbVariable", the same one the FbVariable property queries.
        /// </summary>
        public void AddToFbVariable(FbVariable fbVariable)
        {
            base.AddObject("FbVariable", fbVariable);
        }

        /// <summary>
        /// Adds scheme items to the same context whose lazy loading feeds Controller.SchemeItems.
        /// </summary>
        public void AddToSchemeItems(SchemeItem schemeItem)
        {
            base.AddObject("SchemeItems", schemeItem);
        }

        public void AddToFbInputs(FbInput fbInput)
        {
            base.AddObject("FbInputs", fbInput);
        }

        public void AddToFbOutputs(FbOutput fbOutput)
        {
            base.AddObject("FbOutputs", fbOutput);
        }
    }
}
