/*
 * A modal dialog for entering a whole number for a connection point: it shows the point's current
 * value pre-selected, blocks non-digit typing, and treats Return as confirm and Escape as cancel.
 * A true DialogResult means a new, different integer is ready in NewValue.
 */
using Newtonsoft.Json.Linq;
using MinoVel.Entities;
using System.Windows;
using System.Windows.Input;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.MainControls
{
    public partial class InputValueWindow : Window
    {
        public int NewValue
        {
            get 
            {
                return (int)resultValue;
            }
        }

        /// <summary>
        /// Starts as the point's original value; Write replaces it with the parsed integer.
        /// </summary>
        object resultValue;

        public InputValueWindow(ConnectionPointVM cpv)
        {
            InitializeComponent();
            CurrentValueBox.Text = (string)cpv.CurrentValue;
            resultValue = cpv.CurrentValue;

            CurrentValueBox.PreviewTextInput += CurrentValueBox_PreviewTextInput;
            CurrentValueBox.Focus();

            this.Loaded += WindowWrite_Loaded;
            this.KeyDown += WindowWrite_KeyDown;
        }
        void WindowWrite_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting all once loaded lets the first keystroke replace the old value.
            CurrentValueBox.SelectAll();
        }

        void WindowWrite_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Return reuses the Write handler, which ignores its arguments.
                    Write(null, null);
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }

        private void CurrentValueBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Only the first character of each input chunk is checked; empty text throws and
                // is rejected below.
                if (!char.IsDigit(e.Text, 0))
                    e.Handled = true;
            }
            catch
            {
                e.Handled = true;
            }
        }

        private void Write(object sender, RoutedEventArgs e)
        {
            int value;
            // Example: starting at "5", entering "5" gives false, while "12" gives true and stores
            // 12.
            if (!string.IsNullOrWhiteSpace(CurrentValueBox.Text) && CurrentValueBox.Text != resultValue.ToString() && int.TryParse(CurrentValueBox.Text, out value))
            {
                this.resultValue = value;
                this.DialogResult = true;
            }
            else
                this.DialogResult = false;
        }
    }
}
