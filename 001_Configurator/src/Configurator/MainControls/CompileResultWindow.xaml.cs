/*
 * Shows a compiled configuration byte array as a hex dump with offsets and CRC16 values. From here
 * the user can save it to a file, convert it back into a scheme, or write it to a controller over
 * a serial port one packet at a time. Setting Config drives the display: its change callback
 * rebuilds the hex text, the address column, the size and the CRC fields, and the constructor
 * reads a size header from the same bytes to preselect the controller type. configWrite wraps the
 * bytes into packets and sends the first one. channel_connectionEvent handles each later response:
 * it sends the next packet, asks the user on errors, and tears down at the end. The handler shares
 * _canWork (pause gate), _shouldWork (abort flag) and the packet and byte counters with the button
 * handlers, and AllowEnabled being false blocks closing while a write runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Configurator.FbCompiler;
using Configurator.HardWorks;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Configurator.NewModel;
using Configurator.Tools;
using Renlenor.Controls.SchemeEditor;
using Configurator.Model.M12;
using Excel = Microsoft.Office.Interop.Excel;
using System.Threading;
using Configurator.Collections;
using System.ComponentModel;

namespace Configurator.MainControls
{
    /// <summary>
    /// Interaction logic for CompileResultWindow.xaml
    /// </summary>
    public partial class CompileResultWindow : Window
    {
        /// <summary>
        /// Starts Visible, and the constructor collapses it when no address space text is passed
        /// in.
        /// </summary>
        public static readonly DependencyProperty AnimationVisibilityProperty = DependencyProperty.Register("AnimationVisibility", typeof(Visibility), typeof(CompileResultWindow), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Every change of Config reruns UpdateConfigString, so the hex text, size, CRCs and
        /// address column always follow the current bytes. Assigning the same array instance again
        /// does not raise the callback.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(byte[]), typeof(CompileResultWindow), new UIPropertyMetadata((a,b) => UpdateConfigString((byte[])b.NewValue, (CompileResultWindow)a)));
        public static readonly DependencyProperty StringConfigProperty = DependencyProperty.Register("StringConfig", typeof(string), typeof(CompileResultWindow), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ConfigSizeInConfigProperty = DependencyProperty.Register("ConfigSizeInConfig", typeof(string), typeof(CompileResultWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty ConfigSizeProperty = DependencyProperty.Register("ConfigSize", typeof(int), typeof(CompileResultWindow), new PropertyMetadata(0));
        public static readonly DependencyProperty FileCrcProperty = DependencyProperty.Register("FileCrc", typeof(string), typeof(CompileResultWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty CrcInFileProperty = DependencyProperty.Register("CrcInFile", typeof(string), typeof(CompileResultWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty AllowEnabledProperty = DependencyProperty.Register("AllowEnabled", typeof(bool), typeof(CompileResultWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty WriteProgressVisibilityProperty = DependencyProperty.Register("WriteProgressVisibility", typeof(Visibility), typeof(CompileResultWindow), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty ProgressTimingProperty = DependencyProperty.Register("ProgressTiming", typeof(string), typeof(CompileResultWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty SavePendingVisibilityProperty = DependencyProperty.Register("SavePendingVisibility", typeof(Visibility), typeof(CompileResultWindow), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Pause gate for the write loop. While it is signaled, the connection handler passes its
        /// WaitOne calls; Reset makes the handler block before sending the next packet until Set is
        /// called again.
        /// </summary>
        ManualResetEvent _canWork = new ManualResetEvent(true);
        /// <summary>
        /// Abort flag checked at the start of each connection event; when false, that event goes
        /// straight to teardown instead of sending more.
        /// </summary>
        private bool _shouldWork = true;

        public CompileResultWindow(byte[] bytes, string addrSpace)
        {
            // Must run before Config is assigned, because the Config change callback reads the
            // width radio buttons and writes to the addresses text box.
            InitializeComponent();
            setting = new SettingModel(null);

            if (string.IsNullOrEmpty(addrSpace))
            {
                // With no address space text, the animation is hidden and _addrSpace stays null,
                // which the clipboard, Excel and dialog handlers then receive as is.
                AnimationVisibility = Visibility.Collapsed;
            }
            else
            {
                _addrSpace = addrSpace;
            }

            // Setting Config runs UpdateConfigString, which also sets ConfigSize to bytes.Length
            // before the comparison below uses it.
            Config = bytes;

            // Two readings of the header: size1 is the first two bytes big-endian, size2 the first
            // four bytes little-endian. For bytes 00 64 00 00, size1 = 100 and size2 = 25600.
            int size1 = 0;
            int size2 = 0;
            if (bytes.Length >= 2)
            {
                size1 = (bytes[0] << 8) + bytes[1];
            }
            if (bytes.Length >= 4)
            {
                size2 = bytes[0] + (bytes[1] << 8) + (bytes[2] << 16) + (bytes[3] << 24);
            }

            ConfigSizeInConfig = size1 + " (" + size2 + ")";

            // Preselects M12 when the 4-byte little-endian header equals the array length but the
            // 2-byte big-endian one does not, or when the data exceeds 16384 bytes; otherwise
            // fb32. A 100-byte array starting 64 00 00 00 gives size1 = 25600 and size2 = 100, so
            // M12 is chosen.
            if ((ConfigSize != size1 && ConfigSize == size2) || bytes.Length > Math.Pow(2, 14))
            {
                rbm12.IsChecked = true;
            }
            else
            {
                rbfb32.IsChecked = true;
            }

            nameScheme.Text = setting.Name;

            comboBoxPortName.ItemsSource = SerialPort.GetPortNames();
            comboBoxPortName.SelectedItem = Properties.Settings.Default.ComPort;
            comboBoxBaudRate.ItemsSource = new List<string> { "75", "110", "134", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600", "14400", "19200", "38400", "57600", "115200", "128000" };
            comboBoxBaudRate.SelectedItem = Properties.Settings.Default.BaudRate;
            textBoxTimeOut.Text = Properties.Settings.Default.WriteTimeout;
            textBoxAddress.Text = Properties.Settings.Default.WriteAddress;
            textBoxAddress.PreviewTextInput += new TextCompositionEventHandler(textBoxAdress_PreviewTextInput);
            textBoxTimeOut.PreviewTextInput += new TextCompositionEventHandler(textBoxAdress_PreviewTextInput);
            // Reopens whichever expander matches the last completed action, as stored by Save or
            // configWrite.
            SaveExpander.IsExpanded = Properties.Settings.Default.LastAction == (int)ConfigActionType.Save;
            WriteExpander.IsExpanded = Properties.Settings.Default.LastAction == (int)ConfigActionType.Write;
            // Built from the values the controls hold after the saved settings were restored
            // above.
            settingController = new SettingController(textBoxAddress.Text, comboBoxPortName.Text, comboBoxBaudRate.Text, textBoxTimeOut.Text);
            fileTB.Text = Properties.Settings.Default.LastSavePath;
            // The XAML bindings resolve against the window's own dependency properties.
            DataContext = this;
        }

        #region UIStuff
        public SettingModel setting { get; set; }
        public SettingController settingController { get; set; }

        public ChangesObservableCollection<ISchemeVM> Controllers
        {
            get
            {
                return App.Schemes;
            }
        }

        /// <summary>
        /// Only the first character of each input chunk is tested. An empty chunk makes
        /// char.IsDigit throw, and the catch then rejects that input as well.
        /// </summary>
        private void textBoxAdress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (!char.IsDigit(e.Text, 0))
                    e.Handled = true;
            }
            catch
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// An added validation error always disables Write. A removed one re-enables it only when
        /// the settings controller reports every field filled, so clearing one error while another
        /// field is empty keeps the button disabled.
        /// </summary>
        private void validation_error_write(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                buttonWrite.IsEnabled = false;
            }
            else
            {
                if (settingController.IsFullField())
                    buttonWrite.IsEnabled = true;
            }
        }

        /// <summary>
        /// Parses Config in the format chosen by the radio buttons and wraps the result in an
        /// Fb32SchemeVM named from the text box. It adds the scheme to the application's list,
        /// exports it, reloads templates and schemes, and closes the window. On parse failure it
        /// shows the error and keeps the window open.
        /// </summary>
        private void translateToScheme(object sender, RoutedEventArgs e)
        {
            if (rbfb32.IsChecked == true)
            {
                string error;
                var tmp = Importer.LoadFb32SchemeBin(Config, out error);
                if (tmp == null)
                {
                    MessageBox.Show(error, "Ошибка преобразования", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var vm = new Fb32SchemeVM(tmp, App.FbTemplates);
                vm.Name = nameScheme.Text;

                App.Schemes.Add(vm);

                Exporter.DoExportSchema(null, vm);
                App.ReloadTemplates(ref error);
                App.ReloadSchemes(ref error);

                this.Close();
            }
            else if (rbm12.IsChecked == true)
            {
                string error;
                var tmp = Importer.LoadM12SchemeBin(Config, out error);
                // For M12 only the embedded visual model becomes a scheme, so a configuration that
                // parses but has no VisualModel is rejected. The fallback text is used when the
                // importer left error null.
                if (tmp == null || tmp.VisualModel == null)
                {
                    MessageBox.Show(error ?? "В конфигурации нет визуальной схемы (секции VisualScheme)", "Ошибка преобразования", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Fb32SchemeVM vm = new Fb32SchemeVM(tmp.VisualModel, App.FbTemplates);
                vm.Name = nameScheme.Text;

                App.Schemes.Add(vm);

                Exporter.DoExportSchema(null, vm);
                App.ReloadTemplates(ref error);
                App.ReloadSchemes(ref error);

                this.Close();

            }
            else
            {
                MessageBox.Show("Выберте тип контроллера!");
            }
        }

        /// <summary>
        /// Conversion is allowed only while the setting model reports no error, whichever
        /// validation event fired.
        /// </summary>
        private void validationError(object sender, ValidationErrorEventArgs e)
        {
            translateTo.IsEnabled = string.IsNullOrEmpty(setting.Error);
        }

        public Visibility AnimationVisibility
        {
            get { return (Visibility)GetValue(AnimationVisibilityProperty); }
            set { SetValue(AnimationVisibilityProperty, value); }
        }
        public byte[] Config
        {
            get { return (byte[])GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }
        public string StringConfig
        {
            get { return (string)GetValue(StringConfigProperty); }
            set { SetValue(StringConfigProperty, value); }
        }
        public string ConfigSizeInConfig
        {
            get { return (string)GetValue(ConfigSizeInConfigProperty); }
            set { SetValue(ConfigSizeInConfigProperty, value); }
        }
        public int ConfigSize
        {
            get { return (int)GetValue(ConfigSizeProperty); }
            set { SetValue(ConfigSizeProperty, value); }
        }
        public string FileCrc
        {
            get { return (string)GetValue(FileCrcProperty); }
            set { SetValue(FileCrcProperty, value); }
        }
        public string CrcInFile
        {
            get { return (string)GetValue(CrcInFileProperty); }
            set { SetValue(CrcInFileProperty, value); }
        }

        public bool AllowEnabled
        {
            get { return (bool)GetValue(AllowEnabledProperty); }
            set { SetValue(AllowEnabledProperty, value); }
        }
        public Visibility WriteProgressVisibility
        {
            get { return (Visibility)GetValue(WriteProgressVisibilityProperty); }
            set { SetValue(WriteProgressVisibilityProperty, value); }
        }
        public string ProgressTiming
        {
            get { return (string)GetValue(ProgressTimingProperty); }
            set { SetValue(ProgressTimingProperty, value); }
        }
        public Visibility SavePendingVisibility
        {
            get { return (Visibility)GetValue(SavePendingVisibilityProperty); }
            set { SetValue(SavePendingVisibilityProperty, value); }
        }
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Seeds the dialog with the folder and name of the current path. A confirmed choice only
        /// updates the path and shows the pending-save marker; writing happens in Save.
        /// </summary>
        private void fileSelect(object sender, RoutedEventArgs e)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            if (!string.IsNullOrWhiteSpace(fileTB.Text))
            {
                var fi = new FileInfo(fileTB.Text);
                sfd.InitialDirectory = fi.DirectoryName;
                sfd.FileName = fi.Name;
            }
            sfd.Filter = "Файлы конфигурации (*.fb32)|*.fb32|Все файлы (*.*)|*.*";
            sfd.DefaultExt = "fb32";
            if (sfd.ShowDialog() == true)
            {
                fileTB.Text = sfd.FileName;
                SavePendingVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Nothing happens when Config is null. With no path, the save dialog opens first and the
        /// save runs only if a path was then chosen.
        /// </summary>
        private void fileSave(object sender, RoutedEventArgs e)
        {
            if (Config != null)
            {
                if (!string.IsNullOrWhiteSpace(fileTB.Text))
                {
                    var myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    var fi = new FileInfo(fileTB.Text);
                    // Paths containing the LocalApplicationData folder (a substring match) are
                    // moved to the root of the first existing drive from C: upward, keeping the
                    // file name. For example ...\AppData\Local\x\cfg.fb32 becomes C:\cfg.fb32 when
                    // C: exists.
                    if (fi.DirectoryName.Contains(myDocsPath))
                    {
                        short a = (short)'C';
                        short b = 0;
                        while (!new DirectoryInfo("" + (char)(a + b) + ":\\").Exists)
                            b++;
                        fileTB.Text = Path.Combine("" + (char)(a + b) + ":\\", fi.Name);
                    }
                    Save();
                }
                else
                {
                    fileSelect(null, null);
                    if (!string.IsNullOrWhiteSpace(fileTB.Text))
                    {
                        Save();
                    }
                }

            }
            return;
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file. The path and the action are persisted only
        /// after the bytes are written, so a failed write leaves the stored settings unchanged.
        /// </summary>
        void Save()
        {
            using (var fs = new FileStream(fileTB.Text, FileMode.Create, FileAccess.Write))
            {
                fs.Write(Config, 0, Config.Length);
                fs.Flush();
            }
            Properties.Settings.Default.LastSavePath = fileTB.Text;
            Properties.Settings.Default.LastAction = (int)ConfigActionType.Save;
            Properties.Settings.Default.Save();
            MessageBox.Show("Сохранение завершено успешно.");
            SavePendingVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each input is validated in turn and the first failure shows a message and returns before
        /// any UI state changes.
        /// </summary>
        private void configWrite(object sender, RoutedEventArgs e)
        {
            if (Config == null)
            {
                MessageBox.Show("Отсутствует конфигурация для записи");
                return;
            }
            int addr = 0;
            if (!int.TryParse(textBoxAddress.Text, out addr))
            {
                MessageBox.Show("Некорректно указан адрес контроллера");
                return;
            }
            if (string.IsNullOrWhiteSpace(Convert.ToString(comboBoxPortName.SelectedValue)))
            {
                MessageBox.Show("Не указан порт для связи с контроллером");
                return;
            }
            if (string.IsNullOrWhiteSpace(Convert.ToString(comboBoxBaudRate.SelectedValue)))
            {
                MessageBox.Show("Не указана скорость порта для связи с контроллером");
                return;
            }
            int timeout = 0;
            if (!int.TryParse(textBoxTimeOut.Text, out timeout))
            {
                MessageBox.Show("Некорректно указан таймаут");
                return;
            }

            // Locks the UI (which also blocks closing through CheckClosing), shows progress,
            // starts the clock and opens the pause gate, so a write that begins after an earlier
            // pause is not blocked.
            AllowEnabled = false;
            WriteProgressVisibility = Visibility.Visible;
            progress.IsIndeterminate = false;
            _startWriting = DateTime.Now;
            _canWork.Set();
            _shouldWork = true;
            MakePauseButton();

            protocol = new HardWorks.MIVOTOR();
            desc = new Description(EAction.WRITE, new MIVOTORProperty(888, 2));
            var ri = new RouteItem(addr, null, 0);
            routeList = new List<RouteItem>{ ri };
            // Wrap splits Config into the packet list for a write to the single route built from
            // the entered address.
            var packets = protocol.Wrap(Config, desc, routeList);

            var par = new Dictionary<string, string>();
            par.Add("Name", comboBoxPortName.SelectedValue.ToString());
            par.Add("BaudRate", comboBoxBaudRate.SelectedValue.ToString());
            
            readConfigStream = new MemoryStream();
            
            // The handler and the completeness test are attached after InitializeForSend and
            // before Send, so the first response already reaches channel_connectionEvent.
            channel = new COMConnection(3, par);
            channel.InitializeForSend(packets, timeout);
            channel.connectionEvent += new ConnectionEventHandler(channel_connectionEvent);
            channel.IsCompletePacket = protocol.IsCompletePacket;

            // _currentPacketNo goes from 0 to 1 here because the first packet is sent right after;
            // teardown resets both counters to 0 for the next write.
            _totalPackets = packets.Count;
            _currentPacketNo++;
            SetProgress(_bytesWritten);
            channel.Send();
            
            // Settings are stored once the first packet is sent, without waiting for the write to
            // finish.
            Properties.Settings.Default.WriteTimeout = textBoxTimeOut.Text;
            Properties.Settings.Default.WriteAddress = textBoxAddress.Text;
            Properties.Settings.Default.ComPort = comboBoxPortName.SelectedItem.ToString();
            Properties.Settings.Default.BaudRate = comboBoxBaudRate.SelectedItem.ToString();
            Properties.Settings.Default.LastAction = (int)ConfigActionType.Write;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The selection and percentage come from _bytesWritten. Each byte takes 3 characters ("XX
        /// ") and each completed line adds a 2-character newline, minus the trailing space. With
        /// width 16 and 20 bytes written, that is 60 + 2 - 1 = 61 characters, clamped to the text
        /// length.
        /// </summary>
        private void SetProgress(int writtenBytes)
        {
            var s = hexTB.Text.Length;
            hexTB.Select(0, Math.Max(0, Math.Min(s, _bytesWritten * 3 + _bytesWritten / _bytesWidth * 2 - 1)));
            var percentComplete = s == 0 ? 0 : (double)_bytesWritten / Config.Length;
            if (hexTB.LineCount > 0)
            {
                // Divides the viewport height by 13 and then by the line count, adds half of that
                // ratio to the completed fraction, clamps it to 0..1 and scrolls to that fraction
                // of the lines minus one.
                var wholePart = hexTB.ViewportHeight / 13;
                var fractPart = wholePart / hexTB.LineCount;
                var percent = Math.Min(1.0, Math.Max(0, percentComplete + fractPart / 2));
                hexTB.ScrollToLine((int)(percent * hexTB.LineCount) - 1);
            }
            progress.Maximum = _totalPackets;
            progress.Value = _currentPacketNo;
            progressString.Text = string.Format("{0} / {1} ({2}%)", _currentPacketNo, _totalPackets, (int)(percentComplete * 100));
            var delta = DateTime.Now - _startWriting;
            var format = @"hh\:mm\:ss";
            // Remaining time is (1 - p) divided by the rate p / elapsed. After 10 s at 25% the
            // rate is 0.025 per second, so it shows 00:00:10 / 00:00:30. Until 5 s have passed or
            // some bytes are written, a placeholder is shown instead.
            if (delta.TotalSeconds > 5 && percentComplete > 0)
            {
                ProgressTiming = delta.ToString(format) + " / " + TimeSpan.FromSeconds((1 - percentComplete) / (percentComplete / delta.TotalSeconds)).ToString(format);
            }
            else
            {
                ProgressTiming = "рассчитываем...";
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance of this window; the last UpdateConfigString
        /// call sets it, and SetProgress and DoFind read it.
        /// </summary>
        private static int _bytesWidth;
        private int _totalPackets;
        private int _currentPacketNo;
        private int _bytesWritten;
        private DateTime _startWriting;
        private HardWorks.MIVOTOR protocol;
        private COMConnection channel;
        private Description desc;
        private List<RouteItem> routeList;
        private MemoryStream readConfigStream;



        
        /// <summary>
        /// Called for each response or timeout of the COM channel. Unwrap runs through the window's
        /// dispatcher and UI updates go through App.DoItSync. Every path that does not return early
        /// ends in the teardown at the bottom.
        /// </summary>
        private void channel_connectionEvent(object sender, ConnectionEventArgs e)
        {
            if (_shouldWork)
            {
                EStatus result = EStatus.UNKNOWN_ERROR;
                List<Byte[]> morePackets = null;
                Dispatcher.Invoke(() =>
                {
                    result = protocol.Unwrap(e.Message, e.SendMessage, Config, routeList, readConfigStream, out morePackets);
                });
                if (result == EStatus.READ_SUCCESFUL || result == EStatus.WRITE_SUCCESFUL)
                {
                    if (result == EStatus.WRITE_SUCCESFUL)
                    {
                        // Only write confirmations advance the byte count, using the byte at index
                        // 11 of the reply minus 4. A value of 36 adds 32; values below 14 add
                        // nothing.
                        _bytesWritten += e.Message[11] < 14 ? 0 : e.Message[11] - 4;
                    }

                    // Unwrap can request extra packets; they extend both the total and the
                    // channel's send queue before the next send.
                    if (morePackets != null)
                    {
                        _totalPackets += morePackets.Count;
                        App.DoItSync(() => SetProgress(_bytesWritten));
                        channel.AddPacketForSend(morePackets);
                    }

                    // Blocks here while paused, then sends the next packet and advances the
                    // counter. Returning skips teardown, so the next response re-enters this
                    // handler.
                    if (!channel.isSendFinished)
                    {
                        _canWork.WaitOne();
                        channel.Send();
                        _currentPacketNo++;
                        App.DoItSync(() => SetProgress(_bytesWritten));
                        return;
                    }
                    
                    // Reached only after the last packet; the message is shown, then control falls
                    // through to teardown.
                    if (result == EStatus.READ_SUCCESFUL)
                    {
                        MessageBox.Show("Как так? Читаем через окошко записи? Ну вы блин даёте!");
                    }
                    else if (result == EStatus.WRITE_SUCCESFUL)
                    {
                        MessageBox.Show("Конфигурация успешно записана!");
                    }
                }
                else if (result != EStatus.READ_SUCCESFUL && result != EStatus.WRITE_SUCCESFUL)
                {
                    var resultOfDecision = MessageBox.Show("Ошибка при взаимодействии с контроллером:" + Environment.NewLine + (result).ToString() + Environment.NewLine + 
                                                            "Повторить попытку отправки пакета?" + Environment.NewLine + Environment.NewLine + "Да - отправить проблемный пакет ещё раз" + Environment.NewLine + 
                                                            "Нет - пропустить проблемный пакет" + Environment.NewLine + "Отмена - прервать запись конфигурации",
                                                            "Ошибка", MessageBoxButton.YesNoCancel, MessageBoxImage.Error, MessageBoxResult.None);

                    var answered = e.ResponseTime != DateTime.MinValue; // ответ пришёл - пакет уже снят с очереди; таймаут - ещё в её начале
                    // Yes resends the failed packet. No skips it, counts its length minus 13 as
                    // written (a 45-byte packet adds 32) and continues if packets remain. Cancel,
                    // or No on the last packet, leaves the switch and tears down.
                    switch (resultOfDecision)
                    {
                        case MessageBoxResult.Yes:
                            _canWork.WaitOne();
                            if (answered)
                                channel.ReturnMessageToSend(e.SendMessage);
                            channel.Send();
                            return;
                        case MessageBoxResult.No:
                            _canWork.WaitOne();
                            if (!answered)
                                channel.SkipCurrentMessageToSend();
                            _bytesWritten += e.SendMessage.Length - 13;
                            if (_currentPacketNo < _totalPackets)
                            {
                                channel.Send();
                                _currentPacketNo++;
                                App.DoItSync(() => SetProgress(_bytesWritten));
                                return;
                            }
                            else
                            {
                                break;
                            }
                    }
                }
            }
            // Teardown: closes the channel, unlocks the UI so the window can close again, zeroes
            // the counters for the next write and closes the read buffer stream.
            channel.Finalize();
            App.DoItSync(() =>
            {
                AllowEnabled = true;
                WriteProgressVisibility = Visibility.Collapsed;
            });
            _totalPackets = 0;
            _currentPacketNo = 0;
            _bytesWritten = 0;
            if (readConfigStream != null)
            {
                readConfigStream.Close();
            }
        }

        /// <summary>
        /// Handler for the width radio buttons. It is ignored until the window reports
        /// IsInitialized, and the constructor's Config assignment draws the first dump.
        /// </summary>
        private void RebuildString(object sender, RoutedEventArgs e)
        {
            if (IsInitialized)
            {
                UpdateConfigString(Config, this);
            }
        }

        /// <summary>
        /// A null array clears the dump and shows an unknown header size. Otherwise each byte is
        /// written as "XX " with a line break every _bytesWidth bytes, so 20 bytes at width 16 give
        /// one line of 16 and one of 4.
        /// </summary>
        private static void UpdateConfigString(byte[] bytes, CompileResultWindow wnd)
        {
            if (wnd == null)
                return;
            if (bytes == null)
            {
                wnd.StringConfig = string.Empty;
                wnd.ConfigSize = 0;
                wnd.ConfigSizeInConfig = "<неизвестно>";
                return;
            }
            wnd.ConfigSize = bytes.Length;

            var sb = new StringBuilder();
            // Width is 16, 32 or 64 by the checked radio button, and 128 when none of them is
            // checked.
            _bytesWidth = wnd._16.IsChecked.HasValue && wnd._16.IsChecked.Value ? 16 : (wnd._32.IsChecked.HasValue && wnd._32.IsChecked.Value ? 32 : (wnd._64.IsChecked.HasValue && wnd._64.IsChecked.Value ? 64 : 128));
            for (var i = 0; i < bytes.Length; i++)
            {
                if (i > 0 && i % _bytesWidth == 0)
                {
                    sb.AppendLine();
                }
                sb.AppendFormat("{0:X2} ", bytes[i]);
            }
            wnd.StringConfig = sb.ToString();

            const string FormatCrc = "{0} ({1:X2} {2:X2})";
            // CRC16 over the whole array, including any CRC already appended, shown as a number
            // and as its two little-endian bytes.
            var crc = bytes.CalcCRC16(bytes.Length);
            var bytes16 = crc.GetBytesLE();
            wnd.FileCrc = string.Format(FormatCrc, crc, bytes16[0], bytes16[1]);


            if (bytes.Length > 2)
            {
                // Reads the last two bytes as a UInt16 in machine byte order (little-endian on
                // x86/x64), so it matches the format that AddCrcClick appends. Arrays of 2 bytes
                // or fewer show a placeholder.
                var fileCrc = new[] { bytes[bytes.Length - 2], bytes[bytes.Length - 1] };
                var bytes16f = BitConverter.ToUInt16(fileCrc, 0);
                wnd.CrcInFile = string.Format(FormatCrc, bytes16f, fileCrc[0], fileCrc[1]);
            }
            else
                wnd.CrcInFile = "недоступно";


            // One X8 offset per hex line, a multiple of the width: with width 16 the offsets are
            // 00000000, 00000010 and so on. An empty array still yields one offset.
            var lines = sb.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            var addrs = new StringBuilder();
            for (var i = 0; i < lines.Length; i++)
                addrs.AppendLine((i * _bytesWidth).ToString("X8"));
            wnd.addresses.Text = addrs.ToString();
        }

        /// <summary>
        /// Appends the little-endian CRC16 of the current bytes, so each click adds 2 more bytes. A
        /// 10-byte config becomes 12 bytes, after which CrcInFile shows the value just appended.
        /// </summary>
        private void AddCrcClick(object sender, RoutedEventArgs e)
        {
            Config = Config.Concat(Config.CalcCRC16(Config.Length).GetBytesLE()).ToArray();
            UpdateConfigString(Config, this);
        }



        private string _addrSpace;
        private string _searchString;

        /// <summary>
        /// Closing is refused while AllowEnabled is false, which covers a write in progress.
        /// </summary>
        private void CheckClosing(object sender, CancelEventArgs e)
        {
            if (!AllowEnabled)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// WaitOne(0) tests the gate without blocking. A signaled gate is reset to pause the write
        /// loop; a reset gate is opened again through MakePauseButton.
        /// </summary>
        private void PauseWrite(object sender, RoutedEventArgs e)
        {
            if(_canWork.WaitOne(0))
            {
                hexTB.Focus();
                _canWork.Reset();
                pauseBtn.Content = "Возобновить";
            }
            else
            {
                MakePauseButton();
            }
        }

        /// <summary>
        /// Clears the hex selection, opens the gate and restores the pause label. It is used when a
        /// write starts, on resume and on abort.
        /// </summary>
        private void MakePauseButton()
        {
            hexTB.Focus();
            hexTB.Select(0, 0);
            _canWork.Set();
            pauseBtn.Content = "Приостановить";
        }

        /// <summary>
        /// The gate is opened so a handler blocked at WaitOne can continue. The stop itself happens
        /// at the next connection event, which sees _shouldWork false and tears down.
        /// </summary>
        private void AbortWrite(object sender, RoutedEventArgs e)
        {
            _shouldWork = false;
            MakePauseButton();
        }

        /// <summary>
        /// Removes spaces and regroups the text in pairs, so "0A1B2C" becomes "0A 1B 2C" to match
        /// the dump format. A changed search string clears the selection so the search starts from
        /// the top; the same string continues after the current match.
        /// </summary>
        private void HotKeyCheck(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var sb = new StringBuilder();
                var t = findTB.Text.Replace(" ","");
                for (var i = 0; i < t.Length; i++)
                {
                    if (i > 1 && i % 2 == 0)
                    {
                        sb.Append(" ");
                    }
                    sb.Append(t[i]);
                }
                if (_searchString != sb.ToString())
                {
                    hexTB.Select(0, 0);
                }
                _searchString = sb.ToString();
                findTB.Text = _searchString;
                DoFind();
            }
        }



        /// <summary>
        /// Works in text with the newlines removed. It searches from the end of the current
        /// selection, wraps once to the start, and stops when nothing is found from position 0.
        /// </summary>
        private void DoFind()
        {
            if (_searchString == null)
            {
                return;
            }
            int searchingPos = hexTB.Text.Substring(0, hexTB.SelectionStart + hexTB.SelectionLength).Replace(Environment.NewLine, "").Length;
            string wt = hexTB.Text.Replace(Environment.NewLine, "");
            int wl = wt.Length;
            bool ok = false;
            while (!ok)
            {
                int d = 0;
                if (searchingPos < wl)
                {
                    d = wt.Substring(searchingPos).IndexOf(_searchString, StringComparison.OrdinalIgnoreCase);
                }
                if (d >= 0)
                {
                    int tmpLen = _searchString.Length;
                    d += (searchingPos + d) / _bytesWidth / 3 * 2;
                    var i1 = 0;
                    var i2 = 0;
                    // Extends the selection by 2 characters for each line break inside the matched
                    // span, repeating until no new break is pulled in, so a match that crosses
                    // lines is highlighted whole.
                    do
                    {
                        i1 = i2;
                        i2 = 0;
                        if(searchingPos + d > wl)
                        {
                            break;
                        }
                        var x = hexTB.Text.Substring(searchingPos + d, tmpLen);
                        for(var i = 0; i < x.Length; i++)
                        {
                            if (x[i] == '\r') i2++;
                        }
                        if (i2 > i1)
                        {
                            tmpLen += (i2 - i1) * 2;
                        }
                    }
                    while(i2 > i1);
                    
                    hexTB.Select(searchingPos + d, tmpLen);
                    searchingPos = searchingPos + d + _searchString.Length;
                    if(searchingPos > wl)
                    {
                        searchingPos = 0;
                    }
                    ok = true;
                    hexTB.Focus();
                }
                else
                {
                    // Not found after the cursor: retry once from the start; not found from the
                    // start either: stop.
                    if (searchingPos != 0)
                    {
                        searchingPos = 0;
                    }
                    else
                    {
                        ok = true;
                    }
                }
            }
        }

        /// <summary>
        /// F3 or Enter in the hex box repeats the last search from the current selection.
        /// </summary>
        private void hexKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3 || e.Key == Key.Return)
            {
                DoFind();
            }
        }

        /// <summary>
        /// Keeps the offset column scrolled level with the hex text.
        /// </summary>
        private void MainScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            addresses.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void CopyToClipboard(object sender, RoutedEventArgs e)
        {
            ClipboardTools.SetText(_addrSpace);
        }

        /// <summary>
        /// Starts Excel hidden and non-interactive for the fill, writes each newline-separated row
        /// of _addrSpace across cells split by tab (1-based), then shows the workbook. Any
        /// exception, including a null _addrSpace, ends in the error message box.
        /// </summary>
        private void ExportToExcel(object sender, RoutedEventArgs e)
        {
            try
            {
                Excel.Application xl = new Excel.Application();
                xl.Visible = false;
                xl.ScreenUpdating = false;
                xl.Interactive = false;
                Excel.Workbook wb = xl.Workbooks.Add();
                wb.Sheets.Add();
                var ws = (Excel.Worksheet)wb.Sheets[1];
                ws.Name = "Адреса";
                var rows = _addrSpace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 1; i <= rows.Length; i++)
                {
                    var cells = rows[i - 1].Split('\t');
                    for (int j = 1; j <= cells.Length; j++)
                        ws.Cells[i, j] = cells[j - 1];
                }
                xl.ScreenUpdating = true;
                xl.Interactive = true;
                xl.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка экспорта!!! " + ex.ToString());
            }
           

        }

        /// <summary>
        /// Opens the address space text in a modal dialog owned by this window.
        /// </summary>
        private void ViewAddrSpace(object sender, RoutedEventArgs e)
        {
            var asd = new Dialogs.AddressSpaceDialog(_addrSpace) { Owner = this };
            asd.ShowDialog();
        }
        #endregion
    }
}
