/*
 * Lists schemes for the user to pick one; after the compare button sets a true dialog result, the
 * caller reads SelectedScheme.
 */
using System.Collections.Generic;
using System.Windows;
using Configurator.Interfaces;

namespace Configurator.MainControls
{
    public partial class SelectSchemeWindow
    {
        public SelectSchemeWindow(IEnumerable<ISchemeVM> schemes)
        {
            InitializeComponent();
            SchemesBox.ItemsSource = schemes;
        }

        public ISchemeVM SelectedScheme
        {
            // Null when no item is selected.
            get { return SchemesBox.SelectedItem as ISchemeVM; }
        }

        private void CompareClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
