/*
 * Wraps a ControllerType model as a file item for the editor. The shown name has the .ctrl
 * extension stripped, the children are the controller's network variables, and the storage folder
 * comes from application settings. A rename raises a Name change notification and sets
 * IsNameChanged.
 */
using System;
using System.Collections;
using Configurator.Interfaces;
using Configurator.Model.FB32;
using Configurator.Properties;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.SchemeEditor
{
    public class ControllerVM : PropertyChangedEventFirer, IFileItem, IHasChildren
    {
        private ControllerType _ctrl;
        private string _name;

        public ControllerVM(ControllerType ctrl, string name)
        {
            _ctrl = ctrl;
            // Replace removes every occurrence of .ctrl, so unit.ctrl becomes unit; a null name
            // throws.
            _name = name.Replace(Extension, string.Empty);
        }

        #region Name

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value.Replace(Extension, string.Empty);
                    // IsNameChanged is set here and never cleared by this class.
                    IsNameChanged = true;
                    Fire("Name");
                }
            }
        }

        public string Location { get; set; }

        #endregion

        #region IsNameChanged

        public bool IsNameChanged { get; set; }

        #endregion

        #region Children

        public IEnumerable Children
        {
            get { return _ctrl.NetVars; }
        }

        #endregion

        #region Extension

        public string Extension
        {
            get { return ".ctrl"; }
        }

        #endregion

        #region Path

        public string Path
        {
            get { return Settings.Default.ControllersPath; }
        }

        #endregion

        public object GetDTO()
        {
            // Returns the wrapped model instance itself, so its NetVars are the same collection
            // that Children exposes.
            return _ctrl;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
