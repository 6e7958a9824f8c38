/*
 * Settings dialog over an AppSettings object given as its DataContext. The browse buttons fill the
 * folder text boxes, and OK closes the dialog with true; the window copies no values itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Configurator.MainControls
{
    /// <summary>
    /// Настройки приложения: хранилища, имя пользователя, отображение
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        public AppSettings Settings
        {
            // The cast throws if DataContext holds anything other than an AppSettings.
            get { return (AppSettings)DataContext; }
            set { DataContext = value; }
        }

        private void SelectFolder(TextBox target)
        {
            // The browser starts at the folder already typed, and the text changes only when the
            // user confirms.
            var dlg = new DirectoryBrowserDialog { SelectedPath = target.Text };
            if (dlg.ShowDialog(this) == true)
                target.Text = dlg.SelectedPath;
        }

        private void SelectTemplatesPath(object sender, RoutedEventArgs e)
        {
            SelectFolder(templatesTB);
        }

        private void SelectSchemesPath(object sender, RoutedEventArgs e)
        {
            SelectFolder(schemesTB);
        }

        private void SelectControllersPath(object sender, RoutedEventArgs e)
        {
            SelectFolder(controllersTB);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
