using System;
using System.Windows;
using Forms = System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace Configurator.MainControls
{
    /// <summary>
    /// Provides a simple API for displaying a system dialog box for browsing and selecting a directory.
    /// </summary>
    public class DirectoryBrowserDialog
    {
        #region Private fields

        private readonly Forms.FolderBrowserDialog _dialog = new Forms.FolderBrowserDialog();

        #endregion Private fields

        #region Public methods

        /// <summary>
        /// Displays a dialog window for the user to browse for and select a directory.
        /// </summary>
        /// <returns>
        /// true if the user clicked OK in the dialog box; otherwise, false.  If the user clicks
        /// Cancel, the result will be false, and <see cref="SelectedPath"/> will not be
        /// updated with the user's selection.
        /// </returns>
        public bool? ShowDialog(Visual visual)
        {
            var result = _dialog.ShowDialog(GetIWin32Window(visual));

            return (result == Forms.DialogResult.OK);
        }

        #endregion Public methods

        #region Private methods

        private static Forms.IWin32Window GetIWin32Window(Visual visual)
        {
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            Forms.IWin32Window win = new OldWindow(source.Handle);
            return win;
        }

        #endregion Private methods

        #region Private classes

        private class OldWindow : Forms.IWin32Window
        {
            #region Private fields

            private readonly IntPtr _handle;

            #endregion Private fields

            #region Constructor

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            #endregion Constructor

            #region IWin32Window Members

            IntPtr Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion IWin32Window members
        }

        #endregion Private classes

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the New Folder button appears in the folder
        /// browser dialog box.
        /// </summary>
        /// <value>
        /// true if the New Folder button is shown in the dialog box; otherwise, false.  The
        /// default value is true.
        /// </value>
        public bool ShowNewFolderButton
        {
            get { return _dialog.ShowNewFolderButton; }
            set { _dialog.ShowNewFolderButton = value; }
        }

        /// <summary>
        /// Gets the path selected by the user.
        /// </summary>
        /// <value>
        /// The path of the folder first selected in the dialog box or the last folder selected
        /// by the user. The default is an empty string ("").
        /// </value>
        public string SelectedPath
        {
            get { return _dialog.SelectedPath; }
            set { _dialog.SelectedPath = value; }
        }

        /// <summary>
        /// Gets or sets the descriptive text displayed above the tree view control in the dialog box.
        /// </summary>
        /// <value>
        /// The description to display. The default is an empty string ("").
        /// </value>
        public string Description
        {
            get { return _dialog.Description; }
            set { _dialog.Description = value; }
        }

        #endregion Properties
    }
}
