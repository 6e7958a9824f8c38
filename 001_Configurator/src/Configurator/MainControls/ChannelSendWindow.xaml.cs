/*
 * Dialog for the serial link parameters. It shows the current values from Settings.Default and, on
 * OK, validates them, copies them into its public fields and saves them back to Settings.Default,
 * where later exchanges read them. The public fields are meaningful only after DialogResult is
 * true.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using Configurator.Properties;

namespace Configurator.MainControls
{
    /// <summary>
    /// Параметры связи с контроллером (порт, скорость, адрес, таймаут, FB32/M12).
    /// По OK сохраняются в настройках: оттуда их берёт транспорт
    /// </summary>
    public partial class ChannelSendWindow : Window
    {
        public bool isFb32;
        public int timeout;
        public int address;
        public string baudRate;

        public ChannelSendWindow()
        {
            InitializeComponent();
            comboBoxPortName.ItemsSource = SerialPort.GetPortNames();
            comboBoxPortName.Text = Settings.Default.ComPort;
            // The rates are strings so that SelectedItem can match Settings.Default.BaudRate
            // directly; a stored rate missing from this list leaves nothing selected.
            comboBoxBaudRate.ItemsSource = new List<string> { "75", "110", "134", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600", "14400", "19200", "38400", "57600", "115200", "128000" };
            comboBoxBaudRate.SelectedItem = Settings.Default.BaudRate;
            textBoxAddress.Text = Settings.Default.WriteAddress;
            textBoxTimeOut.Text = Settings.Default.WriteTimeout;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Address, rate and timeout must parse as unsigned integers and a port must be named;
            // otherwise nothing is saved and the dialog stays open.
            if (!new SettingController(textBoxAddress.Text, comboBoxPortName.Text, comboBoxBaudRate.Text, textBoxTimeOut.Text).IsFullField())
            {
                MessageBox.Show("Не все параметры связи указаны корректно");
                return;
            }
            isFb32 = rbfb32.IsChecked == true;
            address = int.Parse(textBoxAddress.Text);
            timeout = int.Parse(textBoxTimeOut.Text);
            baudRate = comboBoxBaudRate.Text;

            // Settings are written and saved only after validation has passed, so a cancelled or
            // rejected dialog leaves the stored link unchanged.
            Settings.Default.WriteAddress = textBoxAddress.Text;
            Settings.Default.WriteTimeout = textBoxTimeOut.Text;
            Settings.Default.ComPort = comboBoxPortName.Text;
            Settings.Default.BaudRate = baudRate;
            Settings.Default.Save();
            DialogResult = true;
        }
    }
}
