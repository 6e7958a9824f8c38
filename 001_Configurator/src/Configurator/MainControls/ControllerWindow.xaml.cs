/*
 * Dialog that edits a scheme's properties: name, description, execution frequency, controller
 * type, memory size and serial link. The constructor copies the scheme's values into the controls.
 * OkClick validates every input first and only then writes the values back to the same
 * Fb32SchemeVM, so a rejected or cancelled dialog leaves the scheme untouched.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using Configurator.Enums;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.MainControls
{
    /// <summary>
    /// Параметры схемы контроллера
    /// </summary>
    public partial class ControllerWindow : Window
    {
        private readonly Fb32SchemeVM _scheme;

        public ControllerWindow(Fb32SchemeVM scheme, bool isNew)
        {
            InitializeComponent();
            _scheme = scheme;
            Title = isNew ? "Новая схема" : "Параметры схемы " + scheme.Name;
            nameTB.Text = scheme.Name;
            descriptionTB.Text = scheme.Description;
            frequencyTB.Text = scheme.ExecuteFrequency.ToString();
            typeCB.ItemsSource = Enum.GetValues(typeof(EControllerType));
            typeCB.SelectedItem = scheme.ControllerType;
            memoryTB.Text = scheme.SizeMemory.ToString();
            portCB.ItemsSource = SerialPort.GetPortNames();
            portCB.Text = scheme.ComName;
            // The rate list holds strings, so the scheme's numeric rate is matched through
            // ToString; a rate outside the list shows no selection.
            baudRateCB.ItemsSource = new List<string> { "75", "110", "134", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600", "14400", "19200", "38400", "57600", "115200", "128000" };
            baudRateCB.SelectedItem = scheme.BaudRate.ToString();
            addressTB.Text = scheme.Address.ToString();
            timeoutTB.Text = scheme.Timeout.ToString();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            byte frequency;
            // memory starts at 0 because TryParse is skipped for a blank memory field, and the
            // variable must still be assigned on that path.
            uint memory = 0, baudRate, address, timeout;
            if (string.IsNullOrWhiteSpace(nameTB.Text))
            {
                MessageBox.Show("Не указано имя схемы");
                return;
            }
            // Frequency must fit a byte (0 to 255), so 300 is rejected; memory may be blank, and
            // rate, address and timeout must be unsigned integers. The rate comes from the combo's
            // text, so a typed rate that isn't in the list is accepted.
            if (!byte.TryParse(frequencyTB.Text, out frequency) || !(string.IsNullOrWhiteSpace(memoryTB.Text) || uint.TryParse(memoryTB.Text, out memory))
                || !uint.TryParse(baudRateCB.Text, out baudRate) || !uint.TryParse(addressTB.Text, out address) || !uint.TryParse(timeoutTB.Text, out timeout))
            {
                MessageBox.Show("Частота, размер памяти, скорость, адрес и таймаут должны быть числами");
                return;
            }
            _scheme.Name = nameTB.Text.Trim();
            _scheme.Description = descriptionTB.Text;
            _scheme.ExecuteFrequency = frequency;
            _scheme.ControllerType = (EControllerType)typeCB.SelectedItem;
            // A blank memory field clears the size to null rather than setting it to zero.
            _scheme.SizeMemory = string.IsNullOrWhiteSpace(memoryTB.Text) ? (uint?)null : memory;
            _scheme.ComName = portCB.Text;
            _scheme.BaudRate = baudRate;
            _scheme.Address = address;
            _scheme.Timeout = timeout;
            DialogResult = true;
        }
    }
}
