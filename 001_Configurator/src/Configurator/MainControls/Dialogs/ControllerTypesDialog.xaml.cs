/*
 * Window for listing, adding, renaming and removing controller descriptions held in
 * App.Controllers. Adding a controller opens a port dialog, puts its values into application
 * settings, initializes a configurator channel from them and reads the network variable list
 * through a callback. The callback builds a ControllerType and adds it through App.DoItSync.
 * Adding and renaming save through App.SaveControllers, while removing moves the controller's file
 * into a .deleted folder beside it. The channel lives as long as the window, and the window cannot
 * close while the busy splash is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Configurator.Collections;
using Configurator.Model.M12;
using System.Windows.Controls;
using Configurator.SchemeEditor;
using System.IO;
using Configurator.Model.FB32;
using System.ComponentModel;
using MinoVel.Infrastructure.Common;
using MinoVel.Entities;

namespace Configurator.MainControls.Dialogs
{
    /// <summary>
    /// Управление описаниями контроллеров: добавление, переименование и удаление
    /// </summary>
    public partial class ControllerTypesDialog : Window
    {
        #region Dependency properties
        public static readonly DependencyProperty ControllersProperty =
            DependencyProperty.Register("Controllers", typeof(ChangesObservableCollection<ControllerVM>), typeof(ControllerTypesDialog), new PropertyMetadata());
        public static readonly DependencyProperty CurrentControllerProperty =
            DependencyProperty.Register("CurrentController", typeof(ControllerVM), typeof(ControllerTypesDialog), new PropertyMetadata());
        #endregion

        #region Properties
        public ChangesObservableCollection<ControllerVM> Controllers
        {
            get
            {
                return (ChangesObservableCollection<ControllerVM>)GetValue(ControllersProperty);
            }
            set
            {
                SetValue(ControllersProperty, value);
            }
        }
        public ControllerVM CurrentController
        {
            get
            {
                return (ControllerVM)GetValue(CurrentControllerProperty);
            }
            set
            {
                SetValue(CurrentControllerProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Created in the constructor, reused for every add and disposed in OnClose.
        /// </summary>
        MinoVel.Suppliers.Core.Channel.ConfiguratorChannel _ch;

        public ControllerTypesDialog()
        {
            // The window is its own data context, so bindings resolve against Controllers and
            // CurrentController.
            this.DataContext = this;
            InitializeComponent();
            // Points at the shared App.Controllers collection, so adds and removes made there
            // appear in this dialog.
            Controllers = App.Controllers;
            _ch = new MinoVel.Suppliers.Core.Channel.ConfiguratorChannel();
        }


        #region Event handlers
        private void AddControllerClick(object sender, RoutedEventArgs e)
        {
            ChannelSendWindow win = new ChannelSendWindow();
            win.Owner = Application.Current.MainWindow;
            if (win.ShowDialog() == true)
            {
                splash.BusyContent = "Чтение сетевых переменных";
                splash.IsBusy = true;

                // These settings are assigned but not saved. GetSettingsHierarchy reads them
                // inside Initialize, and Reload then brings back the stored values, so Initialize
                // has to run before Reload.
                Properties.Settings.Default.WriteTimeout = win.timeout.ToString();
                Properties.Settings.Default.WriteAddress = win.address.ToString();
                Properties.Settings.Default.ComPort = win.comboBoxPortName.Text;
                Properties.Settings.Default.BaudRate = win.baudRate;
                _ch.Initialize(GetSettingsHierarchy());
                Properties.Settings.Default.Reload();
                // UI and collection updates go through App.DoItSync. A null vars leaves ctrlType
                // null, so no controller is added and only the splash is hidden.
                _ch.ReadNetVarsList((vars) =>
                {
                    ControllerType ctrlType = null;
                    if (vars != null)
                    {
                        // AddressMB is half the configuration address, plus 768 when bit 0 of
                        // StateFlags is set. For example, address 100 gives 50 + 768 = 818 with
                        // the bit set and 50 with it clear. A clear bit also marks the variable as
                        // system.
                        ctrlType = new ControllerType
                        {
                            NetVars = vars.Select(v => new NetvarDescription
                            {
                                Address = v.AddressInConfig,
                                AddressMB = (uint)(v.AddressInConfig / 2 + (((v.StateFlags & 1) == 0) ? 0 : 768)),
                                Index = v.Index,
                                Name = v.FullName,
                                IsSystem = (v.StateFlags & 1) == 0,
                                DataType = v.DataType,
                                ArrayLength = v.ArraySize
                            }).ToList()
                        };
                    }
                    App.DoItSync(() =>
                    {
                        if (ctrlType != null)
                        {
                            // Every new controller starts with the same default name, which
                            // RenameControllerClick can change.
                            ControllerVM newController = new ControllerVM(ctrlType, "Новый контроллер");
                            App.Controllers.Add(newController);
                            App.SaveControllers();
                            CurrentController = newController;
                        }
                        splash.IsBusy = false;
                    });
                });
            }
        }
        /// <summary>
        /// Builds a single settings node holding COM name and baud rate from application settings,
        /// plus PersistentConnection set to false. The node id is fixed, while property ids are new
        /// on each call.
        /// </summary>
        private NodeHierarchy GetSettingsHierarchy()
        {
            return new NodeHierarchy(new Node
                {
                    DisplayName = "Настройки",
                    Id = new Guid("{153E5FCE-4700-4523-BC2C-A8AE47AFCE32}"),
                    Tags = new Tag[] { },
                    Properties = new NodeProperty[] 
                        {
                            new NodeProperty{ DisplayName = "COM Name", 
                                Id = Guid.NewGuid(), 
                                Tags = new Tag[] { }, 
                                Value = Properties.Settings.Default.ComPort
                            },
                            new NodeProperty{ DisplayName = "Baud Rate", 
                                Id = Guid.NewGuid(), 
                                Tags = new Tag[] { }, 
                                Value = Properties.Settings.Default.BaudRate
                            },
                            new NodeProperty{ DisplayName = "PersistentConnection", 
                                Id = Guid.NewGuid(), 
                                Tags = new Tag[] { }, 
                                Value = false.ToString()
                            }
                        }
                });
        }
        /// <summary>
        /// Does nothing when no controller is selected. The entry is removed from App.Controllers
        /// without calling SaveControllers. Its file, if it exists, is moved rather than deleted.
        /// </summary>
        private void RemoveControllerClick(object sender, RoutedEventArgs e)
        {
            ControllerVM currentController = CurrentController;
            if (currentController != null)
            {
                App.Controllers.Remove(currentController);
                if (!string.IsNullOrEmpty(currentController.Location))
                {
                    FileInfo inf = new FileInfo(currentController.Location);
                    if (inf.Exists)
                    {
                        string deleteDir = Path.Combine(inf.Directory.FullName, ".deleted");
                        if (!Directory.Exists(deleteDir))
                        {
                            Directory.CreateDirectory(deleteDir);
                        }
                        // The moved file is named as the current time to the minute in
                        // yyyyMMddHHmm form, then an underscore, then the original file name.
                        string newName = Path.Combine(deleteDir, DateTime.Now.ToString("yyyyMMddHHmm") + "_" + inf.Name);
                        File.Move(inf.FullName, newName);
                    }
                }
            }
        }
        private void RenameControllerClick(object sender, RoutedEventArgs e)
        {
            if (CurrentController == null)
            {
                return;
            }
            // The input is prefilled with the current name. The name is changed and saved only
            // when the dialog returns true.
            DriverTester.InputValueDialog win = new DriverTester.InputValueDialog { Owner = this };
            win.Value = CurrentController.Name;
            if (win.ShowDialog() == true)
            {
                CurrentController.Name = win.Value;
                App.SaveControllers();
            }
        }
        private void OnClose(object sender, EventArgs e)
        {
            if (_ch != null)
            {
                _ch.Dispose();
            }
        }
        /// <summary>
        /// Refuses to close while the splash is busy, so the window stays open until the variable
        /// read completes.
        /// </summary>
        private void TryClose(object sender, CancelEventArgs e)
        {
            if (splash != null && splash.IsBusy)
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
