/*
 * Dialog for choosing a child from a set of IHasChildren items. Items holds the choices, and
 * SelectedItem and SelectedChild hold the current selection. The button handler and the mouse
 * handler both close the dialog with a true result, but only when both selections are set.
 */
using Configurator.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Configurator.MainControls.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectFromDictionaryDialog.xaml
    /// </summary>
    public partial class SelectFromDictionaryDialog
    {
        #region Dependency properties
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(IEnumerable<IHasChildren>), typeof(SelectFromDictionaryDialog), new PropertyMetadata());
        /// <summary>
        /// Registered under the name SelectedItem although the field is named CurrentItemProperty.
        /// Bindings use the registered name.
        /// </summary>
        public static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(IHasChildren), typeof(SelectFromDictionaryDialog), new PropertyMetadata());
        public static readonly DependencyProperty SelectedChildProperty =
            DependencyProperty.Register("SelectedChild", typeof(object), typeof(SelectFromDictionaryDialog), new PropertyMetadata());
        #endregion

        #region Properties
        public IEnumerable<IHasChildren> Items
        {
            get { return (IEnumerable<IHasChildren>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        public IHasChildren SelectedItem
        {
            get { return (IHasChildren)GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }
        public object SelectedChild
        {
            get { return GetValue(SelectedChildProperty); }
            set { SetValue(SelectedChildProperty, value); }
        }
        #endregion


        public SelectFromDictionaryDialog()
        {
            // The dialog is its own data context, so bindings resolve to its properties.
            this.DataContext = this;
            InitializeComponent();
        }

        #region Event handlers
        private void SelectClick(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null && SelectedChild != null)
            {
                DialogResult = true;
            }
        }
        /// <summary>
        /// Makes the same check as SelectClick. If either selection is missing, the dialog stays
        /// open and the event has no effect.
        /// </summary>
        private void SelectChild(object sender, MouseButtonEventArgs e)
        {
            if (SelectedItem != null && SelectedChild != null)
            {
                DialogResult = true;
            }
        }
        #endregion
    }
}
