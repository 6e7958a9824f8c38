/*
 * A WPF user control that shows the scheme editor for the selected controller scheme. It also lets
 * the user add, remove, configure and compare schemes, and read or write a controller
 * configuration through the shared ComTransport. Selecting a scheme sets CurrentCtrl, whose change
 * callback shows a busy splash and then calls ShowController on the dispatcher; that method builds
 * or reuses the scheme's editor. The scheme list is the app-wide App.Schemes collection, and a
 * NeedReload change on the shown scheme rebuilds its editor. A read sends a request with
 * channel_connectionEvent as the callback; the callback keeps sending queued packets until the
 * exchange ends, then shows the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using Renlenor.Controls.SchemeEditor;
using Configurator.ImportExport;
using Configurator.Model.DataStorage;
using Configurator.HardWorks;
using Configurator.Properties;
using Newtonsoft.Json;
using System.Threading;
using Configurator.Interfaces;
using Configurator.Collections;

namespace Configurator.MainControls {
    /// <summary>
    /// Interaction logic for ControllersSchemeControl.xaml
    /// </summary>
    public partial class ControllersSchemeControl : UserControl {
        /// <summary>
        /// Registers CurrentCtrl; its change callback is where the visible scheme is switched. A
        /// null value clears the host at once; otherwise the callback shows the busy splash and
        /// defers the actual load.
        /// </summary>
        public static readonly DependencyProperty CurrentCtrlProperty = DependencyProperty.Register("CurrentCtrl", typeof(Fb32SchemeVM), typeof(ControllersSchemeControl), new PropertyMetadata((sender, args) => {
            var ctrl = (ControllersSchemeControl)sender;
            if (ctrl.CurrentCtrl == null) {
                ctrl.HideController();
                return;
            }

            ctrl.StartBusy("Загрузка схемы " + ctrl.CurrentCtrl.Name);
            // A background thread sleeps 200 ms and then posts the work back to the dispatcher, so
            // the splash can render before the load in ShowController runs on the UI thread.
            var t = new Thread(() => {
                Thread.Sleep(200);

                ctrl.Dispatcher.BeginInvoke(new Action(() => {
                    ctrl.ShowController();
                    ctrl.StopBusy(string.Empty);
                    // CurrentCtrl is checked again because it may have become null during the
                    // delay; in that case ShowController has already cleared the host.
                    if (ctrl.CurrentCtrl == null)
                        return;

                    // The selected scheme's port, baud rate, timeout and address are copied into
                    // user settings as strings and saved immediately.
                    Settings.Default.ComPort = ctrl.CurrentCtrl.ComName;
                    Settings.Default.BaudRate = ctrl.CurrentCtrl.BaudRate.ToString();
                    Settings.Default.WriteTimeout = ctrl.CurrentCtrl.Timeout.ToString();
                    Settings.Default.WriteAddress = ctrl.CurrentCtrl.Address.ToString();
                    Settings.Default.Save();
                }));
            });

            t.Start();
        }));

        /// <summary>
        /// Buffer filled by WriteConfiguration from the chosen file and passed to ComTransport.Send
        /// by ReadConfiguration; it stays null until a file has been opened.
        /// </summary>
        private byte[] bytes;
        /// <summary>
        /// Shared transport singleton; the reply handler reads its Protocol, Command, RouteList,
        /// ReadConfigStream and ComConnect.
        /// </summary>
        private ComTransport comTransport = ComTransport.Instance;
        /// <summary>
        /// Cache of schemes opened as comparison targets, keyed by scheme, so each scheme is loaded
        /// and given an editor only the first time it is chosen.
        /// </summary>
        private Dictionary<ISchemeVM, Renlenor.Controls.SchemeEditor.SchemeEditor> _loadedSchemes = new Dictionary<ISchemeVM, Renlenor.Controls.SchemeEditor.SchemeEditor>();

        public ControllersSchemeControl() {
            // Subscribed before InitializeComponent so the handler is already attached whenever
            // Initialized is raised.
            Initialized += InitializeCompleted;
            InitializeComponent();

            // Setting DataContext to the control itself lets the XAML bind to CurrentCtrl and
            // Controllers.
            DataContext = this;
        }

        private void InitializeCompleted(object sender, EventArgs e) {
            // Listens for property changes of any scheme in App.Schemes; only a NeedReload change
            // on the scheme currently shown has any effect.
            App.Schemes.CollectionItemPropertyChanged += (controllervm, property) => {
                if (property.PropertyName == "NeedReload") {
                    var ctrl = (ISchemeVM)property.CollectionItem;
                    // The test is repeated inside the dispatched action because the selection or
                    // the flag can change before it runs; ShowController then rebuilds the editor
                    // because NeedReload is still true.
                    if (CurrentCtrl == ctrl) Dispatcher.BeginInvoke(new Action(() => { if (CurrentCtrl == ctrl && CurrentCtrl.NeedReload) ShowController(); }));
                }
            };
        }

        public Fb32SchemeVM CurrentCtrl { get { return (Fb32SchemeVM)GetValue(CurrentCtrlProperty); } set { SetValue(CurrentCtrlProperty, value); } }

        /// <summary>
        /// Expects CurrentCtrl to be non-null, which ShowController ensures. It clears NeedReload
        /// first, loads the scheme data, then creates a new SchemeEditor and stores it on the
        /// scheme so later ShowController calls reuse it.
        /// </summary>
        private void LoadController() {
            CurrentCtrl.NeedReload = false;
            CurrentCtrl.Load();
            CurrentCtrl.SchemeEditorControl = new Renlenor.Controls.SchemeEditor.SchemeEditor(CurrentCtrl);
            CurrentCtrl.SchemeEditorControl.InvalidateVisual();
        }

        /// <summary>
        /// Shows the busy splash with the given text; StopBusy hides it again and replaces the
        /// text.
        /// </summary>
        private void StartBusy(string message) {
            splash.BusyContent = message;
            splash.IsBusy = true;
        }

        private void StopBusy(string message = null) {
            splash.BusyContent = message;
            splash.IsBusy = false;
        }

        /// <summary>
        /// Puts the scheme's editor into the schemes host and creates it lazily: the first display
        /// or a pending NeedReload calls LoadController, otherwise the cached editor is reused.
        /// </summary>
        private void ShowController() {
            if (CurrentCtrl == null) {
                HideController();
                return;
            }

            if (CurrentCtrl.SchemeEditorControl == null || CurrentCtrl.NeedReload) LoadController();
            schemes.Child = CurrentCtrl.SchemeEditorControl;
        }

        private void HideController() {
            schemes.Child = null;
        }

        #region configurator

        /// <summary>
        /// Returns the shared App.Schemes, so adding or removing here changes the app-wide list.
        /// </summary>
        public ChangesObservableCollection<ISchemeVM> Controllers { get { return App.Schemes; } }

        /// <summary>
        /// Создание новой схемы
        /// </summary>
        private void AddControllerScheme(object sender, RoutedEventArgs e) {
            // Both the templates path and the schemes path must be set before a scheme can be
            // created.
            if (string.IsNullOrEmpty(Settings.Default.TemplatesPath) || string.IsNullOrEmpty(Settings.Default.SchemesPath)) {
                System.Windows.MessageBox.Show("Не настроено одно из хранилищ. Пожалуста укажите соответствующие параметры в настройках");
                return;
            }

            // A new scheme starts with execution frequency 5, no Location, because it has no file
            // yet, and IsChanged false.
            var newctrl = new Fb32SchemeVM(new Configurator.NewModel.NewSchemeModel(), App.FbTemplates) {
                ExecuteFrequency = 5,
                Location = null,
                IsChanged = false,
            };

            // Only a dialog result of true adds, exports and reloads; any text the reloads put
            // into message is not displayed.
            if (new ControllerWindow( newctrl, true ) { Owner = Application.Current.MainWindow }.ShowDialog() == true) {
                Controllers.Add(newctrl);
                // Resolves to the Fb32SchemeVM overload, which exports through
                // Exporter.DoExportSchema with a null first argument.
                StoreController( newctrl );
                string message = string.Empty;

                App.ReloadTemplates(ref message);
                App.ReloadSchemes(ref message);
            }
        }

        /// <summary>
        /// Удаляем схему из списка
        ///   И тут же удаляем её из хранилища!
        /// </summary>
        private void RemoveControllerScheme(object sender, RoutedEventArgs e) {
            if (CurrentCtrl == null)
                return;

            if (MessageBox.Show("При удалении контроллера будет удалена и его схема конфигурации." + Environment.NewLine +
                "Вы действительно хотите удалить контроллер?", "Внимание!", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                return;
            // A scheme without a Location has no file, so only its list entry is removed.
            if (!string.IsNullOrEmpty(CurrentCtrl.Location)) {
                var fi = new FileInfo(CurrentCtrl.Location);
                // The file is moved, not deleted, into a .deleted folder beside it. Its new name
                // gets a prefix from the "yyyyMMddhhmm" format plus a space, so scheme.xml becomes
                // "<stamp> scheme.xml" inside .deleted.
                var dir = System.IO.Path.Combine(fi.Directory.FullName, ".deleted");
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                var stamp = DateTime.Now.ToString("yyyyMMddhhmm") + " ";
                File.Move(fi.FullName, System.IO.Path.Combine(dir, stamp + fi.Name));
                // A companion .bak file, if present, is moved with the same stamp so the pair
                // stays together.
                if(File.Exists(fi.FullName + ".bak")) File.Move(fi.FullName + ".bak", System.IO.Path.Combine(dir, stamp + fi.Name + ".bak"));
            }

            // The list entry is removed only after the moves; if a move throws, the scheme stays
            // in the list.
            Controllers.Remove( CurrentCtrl);
        }

        /// <summary>
        /// Редактирование параметров схемы контроллера
        /// </summary>
        private void ConfigureControllerScheme(object sender, RoutedEventArgs e) {
            if (CurrentCtrl == null)
                return;

            // The dialog edits the existing scheme in place; on OK the scheme is exported and then
            // only changed items are saved.
            if (new ControllerWindow(CurrentCtrl, false) { Owner = Application.Current.MainWindow }.ShowDialog() == true) {
                StoreController(CurrentCtrl);
                App.SaveAllChanges(SaveMode.ChangesOnly, true);
            }
        }

        private void StoreController(Fb32SchemeVM ctrl) {
            Exporter.DoExportSchema(null, ctrl);
        }

        /// <summary>
        /// Upserts a Controller entity into a fresh data model by Id, copying description,
        /// execution frequency and name, then saves.
        /// </summary>
        private void StoreController(Controller ctrl) {
            var sm = DataModel.CreateNew();
            // Looks for an existing row with the same Id; if there is none, a new one with that Id
            // is added before the fields are copied.
            var existingCtrl = sm.Controllers.Where(c => c.Id == ctrl.Id).FirstOrDefault();
            if(existingCtrl == null) {
                existingCtrl = new Controller() { Id = ctrl.Id };
                sm.Controllers.AddObject(existingCtrl);
            }

            existingCtrl.Description = ctrl.Description;
            existingCtrl.ExecuteFrequency = ctrl.ExecuteFrequency;
            existingCtrl.Name = ctrl.Name;

            sm.SaveChanges();
        }

        private void ReadConfiguration(object sender, RoutedEventArgs e) {
            // The ChannelSendWindow dialog supplies the isFb32 flag passed to Send.
            var fd = new ChannelSendWindow() { Owner=Application.Current.MainWindow };
            if (fd.ShowDialog() == true) {
 
                // The busy state set here is cleared by channel_connectionEvent through
                // App.Unbusy, on completion or on error.
                App.SetBusy("Чтение конфигурации");

                // Sends a READ action with code 888 and the bytes buffer, and registers
                // channel_connectionEvent as the reply callback.
                comTransport.Send(EAction.READ, 888, bytes, channel_connectionEvent, fd.isFb32);
            }
        }

        /// <summary>
        /// Handles each reply from the transport. Unwrap decodes the reply against the sent
        /// message, current command, route list and ReadConfigStream, and may return further
        /// packets to send.
        /// </summary>
        private void channel_connectionEvent(object sender, ConnectionEventArgs e){
            EStatus status = EStatus.UNKNOWN_ERROR;
            List<byte[]> outputData = null;

            status = comTransport.Protocol.Unwrap(e.Message, e.SendMessage, comTransport.Command, comTransport.RouteList, comTransport.ReadConfigStream, out outputData);
            if(status == EStatus.READ_SUCCESFUL || status == EStatus.WRITE_SUCCESFUL) {
                // Further packets are queued; if sending is not finished, the next packet goes out
                // and the handler returns without Finalize, so it stays registered for the next
                // reply.
                if(outputData != null) comTransport.ComConnect.AddPacketForSend(outputData);
                if(!comTransport.ComConnect.isSendFinished) {
                    comTransport.ComConnect.Send();
                    return;
                } else {
                    if(status == EStatus.READ_SUCCESFUL) {
                        // After the last read packet, the whole stream is copied from position 0
                        // into an array and shown in a CompileResultWindow, run through
                        // App.DoItSync.
                        Action a = () => {
                            byte[] arr = new byte[comTransport.ReadConfigStream.Length];
                            comTransport.ReadConfigStream.Position = 0;
                            comTransport.ReadConfigStream.Read(arr, 0, arr.Length);
                            CompileResultWindow control = new CompileResultWindow(arr, null) { };
                            control.Show();
                            App.Unbusy();

                            // Records READ as the last action in settings.
                            Settings.Default.LastAction = (byte)CommandExecution.READ;
                        };

                        App.DoItSync(a);
                    }else if(status == EStatus.WRITE_SUCCESFUL) {
                        App.Unbusy();
                        System.Windows.MessageBox.Show("Конфигурация успешно записана!");
                    }
                }
            } else if(status != EStatus.READ_SUCCESFUL && status != EStatus.WRITE_SUCCESFUL) {
                App.Unbusy();
                System.Windows.MessageBox.Show("Ошибка при записи конфигурации: \n " + status);
            }

            // Reached after completion or error, but not while packets remain, so Finalize
            // detaches the handler only at the end of an exchange.
            comTransport.Finalize(channel_connectionEvent);
        }

        private void WriteConfiguration(object sender, RoutedEventArgs e) {
            // Lets the user pick a .fb32 file, or any file through the second filter.
            OpenFileDialog ofd = new OpenFileDialog() { Filter = "Файлы конфигурации (*.fb32)|*.fb32|Все файлы (*.*)|*.*" };
            if(ofd.ShowDialog() == true) {
                FileInfo fi = new FileInfo(ofd.FileName);
                // The buffer is sized to the file length; it is shown in a CompileResultWindow and
                // kept in bytes for a later ReadConfiguration send, and WRITE is recorded as the
                // last action.
                bytes = new byte[fi.Length];
                FileStream fs = fi.OpenRead();
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
                Settings.Default.LastAction = (byte)CommandExecution.WRITE;

                CompileResultWindow control = new CompileResultWindow(bytes, null) { };
                control.Show();
            }
        }

        /// <summary>
        /// Compares the displayed scheme (incoming) with one picked in SelectSchemeWindow (local,
        /// used as the master) and builds a text report of differences.
        /// </summary>
        private void CompareConfiguration(object sender, RoutedEventArgs e) {
            if (CurrentCtrl == null)
                return;

            var win = new SelectSchemeWindow(Controllers) { Owner = Application.Current.MainWindow };
            if (win.ShowDialog() == true && win.SelectedScheme != null) {
                var incoming = CurrentCtrl;
                var local = win.SelectedScheme;
                // Picking the same object only shows a message; nothing is compared.
                if (incoming == local) {
                    System.Windows.MessageBox.Show("Вы угадали! Схема совпадает с самой собой!");
                    return;
                }

                string mess = string.Empty;

                if (incoming.ExecuteFrequency != local.ExecuteFrequency) {
                    mess += String.Format("Не совпадает частота исполнения схемы: исходная = {0}, сравниваемая = {1}", local.ExecuteFrequency, incoming.ExecuteFrequency) + Environment.NewLine;
                }

                // The local scheme gets a cached editor and is loaded the first time it is chosen;
                // later comparisons reuse that entry without reloading.
                if (!_loadedSchemes.ContainsKey(local)) {
                    _loadedSchemes.Add(local, new Renlenor.Controls.SchemeEditor.SchemeEditor(local));
                    local.Load();
                }

                foreach (var masterItem in local.FBs) {
                    // Function blocks are matched on the Name, FbType and IsRuntime triple; a
                    // master block with no match is reported missing and skipped.
                    var item = incoming.FBs.FirstOrDefault(fb => fb.Name == masterItem.Name && fb.FbType == masterItem.FbType && fb.IsRuntime == masterItem.IsRuntime);
                    if (item == null) {
                        mess += String.Format("Отсутствует ФБ '{0}' с типом '{1}'", masterItem.Name, masterItem.FbType) + Environment.NewLine;
                        continue;
                    }

                    if (item.Order != masterItem.Order) {
                        mess += String.Format("Изменён порядок исполнения ФБ '{0}' с типом '{1}' с {2} на {3}", masterItem.Name, masterItem.FbType, masterItem.Order, item.Order) + Environment.NewLine;
                    }
                    if (item.TopLeft != masterItem.TopLeft) {
                        mess += String.Format("Изменено положение ФБ '{0}' с типом '{1}' с {2} на {3}", masterItem.Name, masterItem.FbType, masterItem.TopLeft, item.TopLeft) + Environment.NewLine;
                    }
                    // A template change is reported and the rest of this block's checks, input and
                    // output counts and pins, are skipped.
                    if (item.Template != masterItem.Template) {
                        mess += String.Format("Изменён шаблон у ФБ '{0}' с типом '{1}' с '{2}' на '{3}' с типом '{4}'. См. отличия в справочнике.", masterItem.Name, masterItem.FbType, masterItem.Template.Name, item.Template.Name, item.FbType) + Environment.NewLine;
                        continue;
                    }
                    if (item.InputsCount != masterItem.InputsCount) {
                        mess += String.Format("Изменено количество видимых входов ФБ '{0}' с типом '{1}' с {2} на {3}", masterItem.Name, masterItem.FbType, masterItem.InputsCount, item.InputsCount) + Environment.NewLine;
                    }
                    if (item.OutputsCount != masterItem.OutputsCount) {
                        mess += String.Format("Изменено количество видимых выходов ФБ '{0}' с типом '{1}' с {2} на {3}", masterItem.Name, masterItem.FbType, masterItem.OutputsCount, item.OutputsCount) + Environment.NewLine;
                    }

                    foreach(var masterInput in masterItem.Inputs) {
                        // Inputs are matched by Order; a master input with no match is reported as
                        // hidden.
                        var input = item.Inputs.FirstOrDefault(i => i.Order == masterInput.Order);
                        if(input == null) {
                            mess += String.Format("Спрятан вход {2} ФБ '{0}' с типом '{1}'", masterItem.Name, masterItem.FbType, masterInput.Name) + Environment.NewLine;
                            continue;
                        }

                        // The IsConst flags choose the case: if only one side is const, a lost or
                        // new link is reported; if both are const, DefaultValue is compared; if
                        // both are linked, the source output's Order and its block's IsRuntime,
                        // FbType and Name are compared. A link moved from A.Out1 to B.Out1 is
                        // reported with both "block.output" names.
                        if(input.IsConst && !masterInput.IsConst) {
                            mess += String.Format("Пропала привязка у входа {2} ФБ '{0}' с типом '{1}'", masterItem.Name, masterItem.FbType, input.Name) + Environment.NewLine;
                        }else if(!input.IsConst && masterInput.IsConst) {
                            mess += String.Format("Появилась привязка у входа {2} ФБ '{0}' с типом '{1}'", masterItem.Name, masterItem.FbType, input.Name) + Environment.NewLine;
                        } else if(input.IsConst && masterInput.IsConst) {
                            if(input.DefaultValue != masterInput.DefaultValue) {
                                mess += String.Format("Изменилось значение по умолчанию у входа {2} ФБ '{0}' с типом '{1}' с {3} на {4}", masterItem.Name, masterItem.FbType, input.Name,masterInput.DefaultValue,input.DefaultValue) + Environment.NewLine;
                            }
                        } else if(!input.IsConst && !masterInput.IsConst) {
                            if(input.LinkOutput.Order != masterInput.LinkOutput.Order || input.LinkOutput.FB.IsRuntime != masterInput.LinkOutput.FB.IsRuntime || input.LinkOutput.FB.FbType != masterInput.LinkOutput.FB.FbType || input.LinkOutput.FB.Name != masterInput.LinkOutput.FB.Name) {
                                mess += String.Format("Изменилась привязка у входа {2} ФБ '{0}' с типом '{1}' с '{3}' на '{4}'", masterItem.Name, masterItem.FbType, input.Name, masterInput.LinkOutput.FB.Name+"."+masterInput.LinkOutput.Name, input.LinkOutput.FB.Name + "." + input.LinkOutput.Name) + Environment.NewLine;
                            }
                        }

                        // Data type and array length are compared for every matched input,
                        // whatever its link state.
                        if(input.ValueType.DataType != masterInput.ValueType.DataType) {
                            mess += String.Format("Изменился тип данных у входа {2} ФБ '{0}' с типом '{1}' с {3} на {4}", masterItem.Name, masterItem.FbType, input.Name, masterInput.ValueType.DataType,input.ValueType.DataType) + Environment.NewLine;
                        }

                        if(input.ValueType.ArrayLen != masterInput.ValueType.ArrayLen) {
                            mess += String.Format("Изменился размер массива у входа {2} ФБ '{0}' с типом '{1}' с {3} на {4}", masterItem.Name, masterItem.FbType, input.Name, masterInput.ValueType.ArrayLen, input.ValueType.ArrayLen) + Environment.NewLine;
                        }
                    }

                    foreach(var masterOutput in masterItem.Outputs) {
                        // Outputs are matched by Order in the same way but are compared only on
                        // data type and array length.
                        var output = item.Outputs.FirstOrDefault(i => i.Order == masterOutput.Order);
                        if(output == null) {
                            mess += String.Format("Спрятан выход {2} ФБ '{0}' с типом '{1}'", masterItem.Name, masterItem.FbType, masterOutput.Name) + Environment.NewLine;
                            continue;
                        }
                        
                        if(output.ValueType.DataType != masterOutput.ValueType.DataType) {
                            mess += String.Format("Изменился тип данных у входа {2} ФБ '{0}' с типом '{1}' с {3} на {4}", masterItem.Name, masterItem.FbType, output.Name, masterOutput.ValueType.DataType, output.ValueType.DataType) + Environment.NewLine;
                        }
                        
                        if(output.ValueType.ArrayLen != masterOutput.ValueType.ArrayLen) {
                            mess += String.Format("Изменился размер массива у входа {2} ФБ '{0}' с типом '{1}' с {3} на {4}", masterItem.Name, masterItem.FbType, output.Name, masterOutput.ValueType.ArrayLen, output.ValueType.ArrayLen) + Environment.NewLine;
                        }
                    }
                }
            
                // Reverse pass: incoming blocks with no matching triple in the local scheme are
                // reported as added.
                foreach(var slaveItem in incoming.FBs) {
                    if(!local.FBs.Any(fb => fb.Name == slaveItem.Name && fb.FbType == slaveItem.FbType && fb.IsRuntime == slaveItem.IsRuntime)) {
                        mess += String.Format("Добавлен ФБ '{0}' с типом '{1}'", slaveItem.Name, slaveItem.FbType) + Environment.NewLine;
                    }
                }
                
                // Any report text opens a MessageWindow titled with both scheme names; an empty
                // report shows a message that the schemes match.
                if(!String.IsNullOrWhiteSpace(mess)) MessageWindow.Show(mess, "Сравнение " + incoming.Name + " с " + local.Name);
                else System.Windows.MessageBox.Show("Схемы совпадают!");
            }
        }
        #endregion
    }
}
