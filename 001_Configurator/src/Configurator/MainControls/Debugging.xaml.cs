/*
 * Writes a scheme's configuration bytes to a controller over a serial port, or checks the
 * configuration already on the controller and starts it. Both buttons first save the port, rate,
 * address and timeout to application settings. They then build packets through the shared
 * ComTransport singleton and send them with a reply callback. Each callback decodes one reply on a
 * dispatcher and sends the next queued packet while the connection reports more to send. On the
 * last success or on an error it clears the model's write block and calls FinishSend, and IsWrite
 * keeps the window open during a write.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Configurator.HardWorks;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Configurator.Properties;


namespace Configurator.MainControls
{
    public partial class Debugging
    {
        /// <summary>
        /// Shared singleton instance whose Protocol, Command, RouteList, ReadConfigStream and
        /// ComConnect state both reply handlers read.
        /// </summary>
        private readonly ComTransport comTransport = ComTransport.Instance;
        /// <summary>
        /// Configuration image from the caller; it is the payload of the write packets and is also
        /// handed to every Send call.
        /// </summary>
        private byte[] bytes;
        public Debugging(ISchemeVM mdl, byte[] config)
        {
            InitializeComponent();
            DataContext = this;
            // Lists the serial ports present when the dialog opens; ports added later appear only
            // after it is reopened.
            comboBoxPort.ItemsSource = SerialPort.GetPortNames();
            comboBoxRate.ItemsSource = new List<string> { "75", "110", "134", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600", "14400", "19200", "38400", "57600", "115200", "128000" };
            textBoxAdress.PreviewTextInput += textBoxAdress_PreviewTextInput;
            // The timeout box reuses the address digit filter, so both accept only digit text
            // input.
            textBoxTimeOut.PreviewTextInput += textBoxAdress_PreviewTextInput;
            // Seeds the form from the last saved values, which both send buttons store back before
            // sending.
            setting = new SettingController(Settings.Default.WriteAddress, Settings.Default.ComPort, Settings.Default.BaudRate, Settings.Default.WriteTimeout);
            model = mdl;
            bytes = config;
        }

        /// <summary>
        /// Валидацив адреса
        /// </summary>
        private void textBoxAdress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Only the first character of the composition is tested, so for input such as "5a"
                // the whole text passes.
                if (!Char.IsDigit(e.Text, 0))
                {
                    e.Handled = true;
                }
            }
            catch
            {
                // Empty composition text makes IsDigit throw on index 0, and the input is then
                // rejected.
                e.Handled = true;
            }
        }
        public ISchemeVM model { get; set; }
        public SettingController setting { get; set; }
        /// <summary>
        /// True from the start of a write until it finishes or fails; DebuggingClose reads it to
        /// cancel closing.
        /// </summary>
        private bool IsWrite { get; set; }
        /// <summary>
        /// Запись конфигурации в контроллер. Формируется пакет данных (вместе с заголовком протокола) по количеству блоков.
        /// Пакеты поочереди отсылаются в контроллер и проверяется ответ.
        /// </summary>
        private void WriteConfiguration(object sender, RoutedEventArgs e)
        {
            // SelectedItem is dereferenced before the try block, so a port and a rate must be
            // chosen first.
            Settings.Default.BaudRate = comboBoxRate.SelectedItem.ToString();
            Settings.Default.WriteAddress = textBoxAdress.Text;
            Settings.Default.ComPort = comboBoxPort.SelectedItem.ToString();
            Settings.Default.WriteTimeout = textBoxTimeOut.Text;
            Settings.Default.Save();
            try
            {
                IsWrite = true;
                progressBar.Value = 0;
                // Blocks writing on the model while packets are in flight; FinishSend and the
                // reply handler release it.
                model.BlockWrite = true;
                var packetList = comTransport.CreatePackets(EAction.WRITE, 888, bytes, true);
                // Each reply raises the bar by one, so with 5 packets the maximum is 4.
                progressBar.Maximum = packetList.Count-1;
                comTransport.Send(packetList, bytes, channel_connectionEvent);
            }
            catch (Exception ex)
            {
                // Releases the handler and clears both flags so that a failed start leaves the
                // dialog closable.
                FinishSend(channel_connectionEvent);
                MessageBox.Show(ex.Message, "Ошибка записи конфигурации", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Common cleanup for exceptions and for the end of each reply exchange: hands the same
        /// handler to the transport's Finalize, then clears IsWrite and the model's block.
        /// </summary>
        private void FinishSend(ConnectionEventHandler handler)
        {
            comTransport.Finalize(handler);
            IsWrite = false;
            model.BlockWrite = false;
        }


        /// <summary>
        /// Обработчик ответа из порта.
        /// </summary>
        private void channel_connectionEvent(object sender, ConnectionEventArgs e)
        {
            var resultCode = EStatus.UNKNOWN_ERROR;
            List<byte[]> morePackets = null;
            // Unwrap and the progress bar run synchronously on this window's dispatcher, and
            // resultCode and morePackets are read only after Invoke returns.
            Dispatcher.Invoke((Action)(() =>
            {
                resultCode = comTransport.Protocol.Unwrap(e.Message, e.SendMessage, comTransport.Command, comTransport.RouteList, comTransport.ReadConfigStream, out morePackets);
                progressBar.Value += 1;
            }
             ));
            if (resultCode == EStatus.READ_SUCCESFUL || resultCode == EStatus.WRITE_SUCCESFUL)
            {
                // Follow-up packets returned by Unwrap are queued before the next send.
                if (morePackets != null)
                {
                    comTransport.ComConnect.AddPacketForSend(morePackets);
                }
                // While packets remain, the next one is sent and the method returns without
                // FinishSend, so the handler stays registered.
                if (!comTransport.ComConnect.isSendFinished)
                {
                    comTransport.ComConnect.Send();
                    return;
                }
                else
                    App.DoItSync(() =>
                    {
                        model.BlockWrite = false;
                        IsWrite = false;
                        // Setting DialogResult closes the dialog with a true result.
                        DialogResult = true;
                    });
            }
            else if (resultCode != EStatus.READ_SUCCESFUL && resultCode != EStatus.WRITE_SUCCESFUL)
                App.DoItSync(() =>
                {
                    model.BlockWrite = false;
                    IsWrite = false;
                    MessageBox.Show("Ошибка при взаимодействии с контроллером: \n " + resultCode.ToString());
                });

            // Reached after the last successful reply or any error, ending the exchange.
            FinishSend(channel_connectionEvent);
        }

        /// <summary>
        /// Если данные формы заполнены разблокируются кнопки записи.
        /// </summary>
        private void validationError(object sender, ValidationErrorEventArgs e)
        {
            // Any added validation error disables both buttons, and a removed one re-enables them
            // only when SettingController reports every field filled.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                WriteConfig.IsEnabled = false;
                RunCurrentConfig.IsEnabled = false;
            }
            else if (setting.IsFullField())
            {
                WriteConfig.IsEnabled = true;
                RunCurrentConfig.IsEnabled = true;
            }
        }
        /// <summary>
        /// Запуск также запрашивается контрольная сумма и если она совпадает с конфигурацией текущей схемы, то по окончании ответа отсылается
        /// команда на запуск.
        /// </summary>
        private void runCurrentConfig(object sender, RoutedEventArgs e)
        {
            Settings.Default.BaudRate = comboBoxRate.SelectedItem.ToString();
            Settings.Default.WriteAddress = textBoxAdress.Text;
            Settings.Default.ComPort = comboBoxPort.SelectedItem.ToString();
            Settings.Default.WriteTimeout = textBoxTimeOut.Text;
            Settings.Default.Save();

            // A read request is followed by write packets built from the four bytes of an int; one
            // callback handles all of them in list order.
            var packets = comTransport.CreatePackets(EAction.READ, 58, new byte[] { 2 }, true);
            var config = comTransport.CreatePackets(EAction.WRITE, 54, BitConverter.GetBytes(5603), true);
            foreach (var pack in config)
            {
                packets.Add(pack);
            }
            try
            {
                comTransport.Send(packets, bytes, runCurrentConfigCallback);
            }
            catch (Exception ex)
            {
                FinishSend(runCurrentConfigCallback);
                MessageBox.Show(ex.Message, "Ошибка проверки конфигурации", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Обработчик ответа из порта.
        /// </summary>
        private void runCurrentConfigCallback(object senders,ConnectionEventArgs args)
        {
            var resultCode = EStatus.UNKNOWN_ERROR;
            List<byte[]> morePackets = null;
            // Uses the application dispatcher, with the same capture pattern as
            // channel_connectionEvent.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                resultCode = comTransport.Protocol.Unwrap(args.Message, args.SendMessage, comTransport.Command, comTransport.RouteList, comTransport.ReadConfigStream, out morePackets);
            }
            ));

            if (resultCode == EStatus.WRITE_SUCCESFUL || resultCode == EStatus.READ_SUCCESFUL)
            {
                if(!comTransport.ComConnect.isSendFinished)
                {
                    comTransport.ComConnect.Send();
                    return;
                }
                else if (resultCode == EStatus.WRITE_SUCCESFUL)                       
                    App.DoItSync(() =>
                    {
                        model.BlockWrite = false;
                        DialogResult = true;
                    }); 
            }
            else if (resultCode != EStatus.READ_SUCCESFUL && resultCode != EStatus.WRITE_SUCCESFUL)
                App.DoItSync(() =>
                {
                    model.BlockWrite = false;
                    switch (resultCode)
                    {
                        // A configuration checksum mismatch gets its own explanatory message
                        // instead of the generic error text.
                        case EStatus.WRONG_CONFIG_CRC:
                            MessageBox.Show("Невозможно перейти в режим Отладки!\nКонфигурация записанная на контроллере\nнесоответсвует текущей конфигурации!",
                                "Конфигуратор ФБ32", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        default:
                            MessageBox.Show("Ошибка при взаимодействии с контроллером: \n " + resultCode.ToString());
                            break;
                    }
                });

           FinishSend(runCurrentConfigCallback);
        }


        private void DebuggingClose(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels closing while a write is in progress.
            e.Cancel = IsWrite;
        }
    }
}
