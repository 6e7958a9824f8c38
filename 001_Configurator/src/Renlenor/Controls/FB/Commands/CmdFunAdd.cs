/*
 * Three commands add a new input, output or variable to the FBTemplateVM passed as the command
 * parameter. Any other parameter does nothing, and CanExecute is always true.
 */
using System;
using System.Windows.Input;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Commands
{
    public class AddInput : ICommand
    {

        public AddInput()
        {

        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Handlers are discarded and the event is never raised, which fits CanExecute never
        /// changing.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        { add { } remove { } }

        public void Execute(object parameter)
        {
            // The as cast gives null for a null or non-FBTemplateVM parameter, and the check below
            // turns that into a no-op.
            var fbvm = (parameter as FBTemplateVM);
            if (fbvm != null)
            {
                fbvm.AddNewInput();
            }
        }

        #endregion
    }

    public class AddOutput : ICommand
    {

        public AddOutput()
        {

        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }
        event EventHandler ICommand.CanExecuteChanged
        { add { } remove { } }

        public void Execute(object parameter)
        {
            var fbvm = (parameter as FBTemplateVM);
            if (fbvm != null)
            {
                fbvm.AddNewOutput();
            }
        }
        #endregion
    }

    /// <summary>
    /// Same shape as AddInput, but it adds a variable.
    /// </summary>
    public class AddVariable : ICommand
    {
        public AddVariable()
        {

        }

        #region ICommand Members
        public bool CanExecute(object parameter)
        {
            return true;
        }
        event EventHandler ICommand.CanExecuteChanged
        { add { } remove { } }

        public void Execute(object parameter)
        {
            var fbvm = (parameter as FBTemplateVM);
            if (fbvm != null)
            {
                fbvm.AddNewVariable();
            }
        }
        #endregion
    }
}
