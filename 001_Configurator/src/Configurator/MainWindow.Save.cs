/*
 * Handles the main window's save and folder commands. The three save buttons all go through DoSave
 * with a SaveMode. DoSave checks the storage paths and user name first, then saves through the
 * application and shows any exception in a message box. Save As copies the current scheme under a
 * name picked in a file dialog. The explore handlers open the configured folders in the shell when
 * they exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Configurator.Interfaces;
using Configurator.MainControls;
using Configurator.MainControls.Dialogs;
using Renlenor.Controls.SchemeEditor;
using Microsoft.Win32;

namespace Configurator
{
	public enum SaveMode { ChangesOnly, Forced, ForcedSingle }

	public partial class MainWindow
	{
		private void SaveClick(object sender, RoutedEventArgs e)
		{
			DoSave(SaveMode.ChangesOnly);
		}

		private void ForcedSaveClick(object sender, RoutedEventArgs e)
		{
			DoSave(SaveMode.Forced);
		}

		private void ForcesSingleSaveClick(object sender, RoutedEventArgs e)
		{
			DoSave(SaveMode.ForcedSingle);
		}

		private void DoSave(SaveMode mode)
		{
			if (string.IsNullOrEmpty(Properties.Settings.Default.TemplatesPath) || string.IsNullOrEmpty(Properties.Settings.Default.SchemesPath))
			{
				MessageBox.Show("Не настроено одно из хранилищ. Пожалуйста, укажите соответствующие параметры в настройках");
				// The save is dropped after the settings open, so the user has to start it again
				// once the settings are filled in.
				this.SettingsClick(null, null);
				return;
			}
			if (string.IsNullOrEmpty(Properties.Settings.Default.UserName))
			{
				MessageBox.Show("Вы не представились системе. Пожалуйста, сделайте это в настройках");
				this.SettingsClick(null, null);
				return;
			}
			try
			{
				Configurator.App.SaveAllChanges(mode);
			}
			catch (Exception e)
			{
				// The message and the stack trace are shown together and the exception is not
				// rethrown, so a failed save leaves the window running.
				MessageBox.Show(e.Message + Environment.NewLine + e.StackTrace, "Ощипка-мана!");
			}
		}

		private void SaveModesClick(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			// The menu is placed on saveBtn rather than on the clicked button, so it opens under
			// the main save button.
			button.ContextMenu.PlacementTarget = this.saveBtn;
			button.ContextMenu.IsOpen = true;

		}

		private void ExploreSchemesClick(object sender, RoutedEventArgs e)
		{
			// Process.Start given a folder path opens that folder in the Windows shell.
			if (Directory.Exists(Properties.Settings.Default.SchemesPath))
				Process.Start(Properties.Settings.Default.SchemesPath);
			else
				MessageBox.Show("Невозможно открыть папку со схемами: папка не существует");
		}

		private void ExploreTemplatesClick(object sender, RoutedEventArgs e)
		{
			if (Directory.Exists(Properties.Settings.Default.TemplatesPath))
				Process.Start(Properties.Settings.Default.TemplatesPath);
			else
				MessageBox.Show("Невозможно открыть папку с шаблонами: папка не существует");
		}

		public Fb32SchemeVM GetCurrentScheme()
		{
			return this.csc.CurrentCtrl;
		}

		private void SaveAs(object sender, RoutedEventArgs e)
		{
			ISchemeVM orig = GetCurrentScheme();
			if (orig == null)
				return;
			var sfd = new SaveFileDialog();
			var fi = new FileInfo(orig.Location);
			sfd.InitialDirectory = fi.DirectoryName;
			// FileInfo.Extension includes the leading dot, so for ".xyz" the default extension
			// becomes "xyz".
			sfd.DefaultExt = fi.Extension.Substring(1);
			sfd.Filter = "Файл схемы|*" + fi.Extension;
			// This strips the extension to suggest a bare name, so "pump.xyz" becomes "pump".
			sfd.FileName = fi.Name.Replace(fi.Extension, "");
			ISchemeVM duplicate;
			if (sfd.ShowDialog() == true)
			{
				duplicate = orig.Duplicate();
				fi = new FileInfo(sfd.FileName);
				// The duplicate takes only the chosen file's base name.
				duplicate.Name = fi.Name.Replace(fi.Extension, "");
				// The copy joins the scheme list only when SaveScheme reports success.
				if (Configurator.App.SaveScheme(duplicate))
					Configurator.App.Schemes.Add(duplicate);
			}
		}

		private void ControllersClick(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(Properties.Settings.Default.ControllersPath))
			{
				MessageBox.Show("Не задан путь к хранилищу контроллеров. Задайте его в настройках приложения.");
				return;
			}
			new ControllerTypesDialog() { Owner = this }.ShowDialog();
		}

		private void ExploreControllersClick(object sender, RoutedEventArgs e)
		{
			if (Directory.Exists(Properties.Settings.Default.ControllersPath))
				Process.Start(Properties.Settings.Default.ControllersPath);
			else
				MessageBox.Show("Невозможно открыть папку с описаниями контроллеров: папка не существует");
		}

		private void AboutClick(object sender, RoutedEventArgs e)
		{
			new AboutWindow() { Owner = this }.ShowDialog();
		}

		/// <summary>
		/// CLR wrapper over the dependency property SchemeTitleProperty, so bindings and code read
		/// the same stored value.
		/// </summary>
		public string SchemeTitle
		{
			get
			{
				return (string)GetValue(SchemeTitleProperty);
			}
			set
			{
				SetValue(SchemeTitleProperty, value);
			}
		}

	}
}
