/*
 * Runs the main window's top-level actions: setting the title, watching memory, editing settings,
 * reloading and handling shutdown. The title is built once from the assembly file's last write
 * time and gets the active scheme's title put in front of it through a binding. A shared 30-second
 * timer checks memory and warns with a message box. The settings dialog, full reload and window
 * closing all use the same save-or-cancel prompt before data is reloaded or dropped, and App does
 * the saving and reloading.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using Configurator.Interfaces;
using Configurator.MainControls;
using Renlenor.Controls.SchemeEditor;
using Microsoft.Win32;
using Timer = System.Timers.Timer;

namespace Configurator
{
	public partial class MainWindow
	{
		/// <summary>
		/// Static, so one timer serves every MainWindow instance; each constructor adds another
		/// Elapsed handler and restarts it.
		/// </summary>
		static Timer _memoryTimer = new Timer(30000);
		private static string _baseTitle;

		/// <summary>
		/// The change callback rebuilds Title as "&lt;scheme title&gt; - &lt;base title&gt;", or
		/// just the base title when the scheme title is null or empty; it reads the static
		/// _baseTitle set in the constructor.
		/// </summary>
		public static readonly DependencyProperty SchemeTitleProperty = DependencyProperty.Register("SchemeTitle", typeof(string), typeof(MainWindow), new PropertyMetadata((a, b) => {
		                                                                                                                                                      	if (a is MainWindow) {
		                                                                                                                                                      		(a as MainWindow).Title = (string.IsNullOrEmpty((a as MainWindow).SchemeTitle) ? string.Empty : (a as MainWindow).SchemeTitle + " - ") + _baseTitle;
		                                                                                                                                                      	}
		                                                                                                                                                      }));
		public MainWindow()
		{
			InitializeComponent();
			this.Loaded += InitializeCompleted;
			_baseTitle = "Конфигуратор ФБ32 [" + new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime.ToString() + "]";
			Title = _baseTitle;
			// Follows csc.CurrentCtrl.Title, so switching the active scheme control updates the
			// window title through the callback above.
			SetBinding(SchemeTitleProperty, new Binding("CurrentCtrl.Title") {
			           	Source = this.csc
			           });
			_memoryTimer.Elapsed += _memoryTimer_Elapsed;
			_memoryTimer.Start();
		}

		/// <summary>
		/// Runs on a thread-pool thread. Only the first matching condition produces a warning:
		/// working set over 2^30 bytes, then free physical memory under 300·2^20 = 314,572,800
		/// bytes, then working set over 30% of total RAM. Example: 2 GiB total and a 700 MiB
		/// working set give 0.34, so the third warning is shown.
		/// </summary>
		private void _memoryTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			var info = new Microsoft.VisualBasic.Devices.ComputerInfo();
			var total = info.TotalPhysicalMemory;
			var used = Environment.WorkingSet;
			var avail = info.AvailablePhysicalMemory;

			string warning = null;
			if (used > Math.Pow(2, 30))
				warning = "Данное приложение съело более 1 Гигабайта памяти." + Environment.NewLine + "При таком раскладе скоро в нём что-нибудь да сломается. Рекомендуется в срочном порядке сохранить все изменения, а в идеале ещё бы и перезагрузить конфигуратор.";
			else if (avail < 300 * Math.Pow(2, 20))
				warning = "В системе осталось менее 300 Мегабайт памяти." + Environment.NewLine + "Скоро её кому-нибудь перестанет хватать. Рекомендуется закрыть все ненужные приложения или, как вариант, перезагрузить конфигуратор (сейчас он съел " + (used / 1024 / 1024) + "Мегабайт)";
			else if ((double)used / total > 0.3)
				warning = "Данное приложение съело более 30% памяти имеющейся в  системе." + Environment.NewLine + "При таком раскладе скоро в нём что-нибудь да сломается. Рекомендуется в срочном порядке сохранить все изменения, а в идеале ещё бы и перезагрузить конфигуратор.";
			if (!string.IsNullOrEmpty(warning))
			{
				// The timer stays stopped while the modal box is open, so no further ticks stack
				// up more warnings; it restarts after the box is dismissed.
				_memoryTimer.Stop();
				MessageBox.Show(warning + Environment.NewLine + "И не говорите, что вас не предупреждали!", "Обратите внимание", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				_memoryTimer.Start();
			}
		}

		/// <summary>
		/// Deferred to Loaded so the name prompt and the settings dialog open over a visible
		/// window.
		/// </summary>
		private void InitializeCompleted(object sender, EventArgs e)
		{
			// Any change to the template collection or to one of its items marks every scheme for
			// reload.
			Configurator.App.FbTemplates.CollectionChanged += (a, b) => ControllersNeedReload();
			Configurator.App.FbTemplates.CollectionItemPropertyChanged += (a, b) => ControllersNeedReload();
			if (string.IsNullOrEmpty(Properties.Settings.Default.UserName))
			{
				MessageBox.Show(
					"Для контроля изменений конфигураций, необходимо указать ваше имя." + Environment.NewLine +
					" Имя будет использоваться для подписывания послених изменений в схемах.", "Внимание!", MessageBoxButton.OK,
					MessageBoxImage.Asterisk);
				this.SettingsClick(null, null);
			}
		}

		private void ControllersNeedReload()
		{
			foreach (Fb32SchemeVM scheme in App.Schemes)
			{
				scheme.NeedReload = true;
			}
		}

		/// <summary>
		/// Configuration needs both the templates and the schemes paths. If either is empty, the
		/// settings dialog opens and App.DoAppConfigure is not called.
		/// </summary>
		private void SelectDbClick(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(Properties.Settings.Default.TemplatesPath) || string.IsNullOrEmpty(Properties.Settings.Default.SchemesPath))
			{
				MessageBox.Show("Не настроено одно из хранилищ. Пожалуста укажите соответствующие параметры в настройках");
				this.SettingsClick(null, null);
				return;
			}
			Configurator.App.DoAppConfigure();
		}

		/// <summary>
		/// Also called as SettingsClick(null, null), so it must not use its arguments. The dialog
		/// edits a copy, and nothing is stored unless it returns true.
		/// </summary>
		private void SettingsClick(object sender, RoutedEventArgs e)
		{
			var settingsWindow = new SettingsWindow();

			settingsWindow.Settings = new AppSettings()
			{
				TemplatesPath = Properties.Settings.Default.TemplatesPath,
				SchemesPath = Properties.Settings.Default.SchemesPath,
				ControllersPath = Properties.Settings.Default.ControllersPath,
				UserName = Properties.Settings.Default.UserName,
				AutoLoadBackups = Properties.Settings.Default.AutoLoadBackups,
				ShowDescriptions = Properties.Settings.Default.ShowDescriptions,
				ScaleAtMousePosition = Properties.Settings.Default.ScaleAtMousePosition
			};
			settingsWindow.Owner = this;
			if (settingsWindow.ShowDialog() == true)
			{
				// The change flags must be taken before the settings below are overwritten.
				var schemesChanged = Properties.Settings.Default.SchemesPath != settingsWindow.Settings.SchemesPath;
				var templatesChanged = Properties.Settings.Default.TemplatesPath != settingsWindow.Settings.TemplatesPath;
				var descriptionsChanged = Properties.Settings.Default.ShowDescriptions != settingsWindow.Settings.ShowDescriptions;
				var controllersChanged = Properties.Settings.Default.ControllersPath != settingsWindow.Settings.ControllersPath;

				// The save prompt appears only when a previously non-empty path changed, because
				// going from empty to a path discards no loaded data.
				if ((schemesChanged && !string.IsNullOrEmpty(Properties.Settings.Default.SchemesPath)) || (templatesChanged && !string.IsNullOrEmpty(Properties.Settings.Default.TemplatesPath)))
				{
					var res = MessageBox.Show("Изменились настройки одного из хранилищ. После перезагрузки все изменения будут утеряны. Сохранить имеющиеся изменения?", "Внимание!",
					                          MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
					switch (res)
					{
						// Cancel, or Yes followed by a failed save, abandons the whole apply and
						// persists no setting; No goes on without saving.
						case MessageBoxResult.Cancel:
							return;
						case MessageBoxResult.Yes:
							if (!App.SaveAllChanges(SaveMode.ChangesOnly))
								return;
						break;
					}
				}
				Properties.Settings.Default.TemplatesPath = settingsWindow.Settings.TemplatesPath;
				Properties.Settings.Default.SchemesPath = settingsWindow.Settings.SchemesPath;
				Properties.Settings.Default.ControllersPath = settingsWindow.Settings.ControllersPath;
				Properties.Settings.Default.UserName = settingsWindow.Settings.UserName;
				Properties.Settings.Default.AutoLoadBackups = settingsWindow.Settings.AutoLoadBackups;
				Properties.Settings.Default.ScaleAtMousePosition = settingsWindow.Settings.ScaleAtMousePosition;
				Properties.Settings.Default.ShowDescriptions = settingsWindow.Settings.ShowDescriptions;
				Properties.Settings.Default.Save();
				var msg = string.Empty;
				// Reloads run in the order controllers, templates, schemes, and all share msg by
				// ref. Changes to UserName, AutoLoadBackups and ScaleAtMousePosition only need to
				// be stored.
				if (controllersChanged)
				{
					App.ReloadControllers(ref msg);
				}
				if (templatesChanged)
				{
					App.ReloadTemplates(ref msg);
				}
				if (schemesChanged)
				{
					App.ReloadSchemes(ref msg);
				}
				if (descriptionsChanged)
				{
					// Only schemes that are already loaded get updated.
					foreach (var scheme in App.Schemes)
					{
						if (scheme.IsLoaded)
						{
							scheme.UpdateDescriptionsVisibility();
						}
					}
				}
			}
		}

		private void MainWindowClosing(object sender, CancelEventArgs e)
		{
			// A null IsChanged counts as changed, so the user is still asked.
			if (App.Schemes.Any(x => x.IsChanged ?? true))
			{
				var res = MessageBox.Show("Сохранить все изменения (если они имеются) перед выходом?", "Завершение работы", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				switch (res)
				{
					case MessageBoxResult.Yes:
						// A failed save keeps the window open; No closes it without saving.
						if (!App.SaveAllChanges(SaveMode.ChangesOnly))
							e.Cancel = true;
						break;
					case MessageBoxResult.Cancel:
						e.Cancel = true;
						break;
				}
			}
		}

		/// <summary>
		/// Uses the same save prompt as SettingsClick, then reloads templates and schemes but not
		/// controllers.
		/// </summary>
		private void TotalReloadClick(object sender, RoutedEventArgs e)
		{
			if (App.Schemes.Any(x => x.IsChanged ?? true))
			{
				var res = MessageBox.Show("После перезагрузки все изменения будут утеряны. Сохранить имеющиеся изменения?", "Внимание!", MessageBoxButton.YesNoCancel,
				                          MessageBoxImage.Exclamation);
				switch (res)
				{
					case MessageBoxResult.Cancel:
						return;
					case MessageBoxResult.Yes:
						if (!App.SaveAllChanges(SaveMode.ChangesOnly))
							return;
						break;
				}
			}
			string msg = string.Empty;
			App.ReloadTemplates(ref msg);
			App.ReloadSchemes(ref msg);
			// Forces a blocking, compacting generation-2 collection right after the reload.
			GC.Collect(2, GCCollectionMode.Forced, true);
		}
	}
}
