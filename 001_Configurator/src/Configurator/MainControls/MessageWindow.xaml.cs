/*
 * Shows a message in a modeless window; the constructor is private, so callers use static Show,
 * which builds and opens it, and the button closes it.
 */
using System.Windows;

namespace Configurator.MainControls
{
    public partial class MessageWindow
    {
        private MessageWindow(string message, string caption = null)
        {
            InitializeComponent();
            MsgBox.Text = message;
            // A null caption gives an empty title.
            Title = caption ?? string.Empty;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(string message, string caption = null)
        {
            var w = new MessageWindow(message, caption);
            w.Show();
        }
    }
}
