/*
 * Lets the user pick one connection point from a scheme. Setting DesiredLegType fills Legs with
 * the matching legs of every function block, so Schema must be assigned before it. The OK handler
 * ends the dialog with DialogResult true, and SelectedLeg holds the chosen point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Configurator.Interfaces;
using Renlenor.Arm.Display.Interfaces;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.MainControls.Dialogs
{
    public partial class SelectLegDialog
    {
        public static readonly DependencyProperty SchemaProperty =
            DependencyProperty.Register("Schema", typeof(ISchemeVM), typeof(SelectLegDialog), new PropertyMetadata());

        public static readonly DependencyProperty SelectedLegProperty =
            DependencyProperty.Register("SelectedLeg", typeof(ConnectionPointVM), typeof(SelectLegDialog), new PropertyMetadata());

        public static readonly DependencyProperty LegsProperty =
            DependencyProperty.Register("Legs", typeof(IEnumerable<ConnectionPointVM>), typeof(SelectLegDialog), new PropertyMetadata());
        /// <summary>
        /// Plain field, so Legs is rebuilt only when DesiredLegType is assigned.
        /// </summary>
        private Direction _desiredLegType;

        public SelectLegDialog()
        {
            InitializeComponent();
        }

        public ISchemeVM Schema
        {
            get { return (ISchemeVM)GetValue(SchemaProperty); }
            set { SetValue(SchemaProperty, value); }
        }

        public ConnectionPointVM SelectedLeg
        {
            get { return (ConnectionPointVM)GetValue(SelectedLegProperty); }
            set { SetValue(SelectedLegProperty, value); }
        }

        public IEnumerable<ConnectionPointVM> Legs
        {
            get { return (IEnumerable<ConnectionPointVM>)GetValue(LegsProperty); }
            set { SetValue(LegsProperty, value); }
        }

        private void OKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }

        public Direction DesiredLegType
        {
            get { return _desiredLegType; }
            set
            {
                _desiredLegType = value;
                // A Schema assigned later does not refresh Legs. A null Schema or FBs gives null
                // Legs. ToList takes a snapshot, so blocks added to FBs afterwards are not listed.
                Legs = Schema == null || Schema.FBs == null
                           ? null
                           : Schema.FBs.SelectMany(fb => fb.AllLegs.Where(l => l.Direction == _desiredLegType)).ToList();
            }
        }

        private void FormLoaded(object sender, RoutedEventArgs e)
        {
            // Moves keyboard focus to the grid once the window has loaded.
            dgrd.Focus();
        }
    }
}
