/*
 * Small dialog that edits a single string Value. On load it focuses the val control with its text
 * selected. OK closes it with a true result and Escape with false.
 */
using System.Windows;
using System.Windows.Input;

namespace DriverTester
{
    /// <summary>
    /// Interaction logic for InputValueDialog.xaml
    /// </summary>
    public partial class InputValueDialog
    {
        public InputValueDialog()
        {
            // The dialog is its own data context, so Value is bound directly. Callers set Value
            // before ShowDialog and read it afterwards.
            this.DataContext = this;
            InitializeComponent();
        }

        #region Event handlers
        private void DialogKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }
        private void OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion

        #region Dependency properties
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(InputValueDialog), new PropertyMetadata());
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            val.Focus();
            val.SelectAll();
        }
    }
}
