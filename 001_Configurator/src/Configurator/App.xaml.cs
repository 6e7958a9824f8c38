/*
 * Holds the application-wide lists of FB templates, schemes and controller types, fills them from
 * their folders on disk, and offers UI-thread helpers. DoAppConfigure reloads controllers, then
 * templates, then schemes; templates must come before schemes because each Fb32SchemeVM is built
 * over FbTemplates. Each Reload method clears its list and appends one line per problem to a
 * shared msg, which DoAppConfigure shows once as a warning. SetBusy and Unbusy may be called from
 * any thread, because DoItSync runs the splash update on the dispatcher and waits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Configurator.Collections;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Configurator.Properties;
using Configurator.SchemeEditor;
using Microsoft.Windows.Controls;
using Renlenor.Controls.SchemeEditor;

namespace Configurator
{
	/// <summary>
	/// Приложение: справочник шаблонов ФБ, схемы и типы контроллеров, их загрузка и сохранение
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// These are the extensions of the three stores, matched case-insensitively by GetFiles.
		/// </summary>
		const string TemplateExt = ".fb32tmpl";
		const string SchemeExt = ".fb32scheme";
		const string ControllerExt = ".ctrl";

		/// <summary>
		/// These static lists are shared by the whole application: the Reload methods replace their
		/// contents and the Save methods read them.
		/// </summary>
		public static ChangesObservableCollection<FBTemplateVM> FbTemplates { get; } = new ChangesObservableCollection<FBTemplateVM>();

		public static ChangesObservableCollection<ISchemeVM> Schemes { get; } = new ChangesObservableCollection<ISchemeVM>();

		public static ChangesObservableCollection<ControllerVM> Controllers { get; } = new ChangesObservableCollection<ControllerVM>();

		public static string ConnectionString { get { return Settings.Default.ConnectionString; } }

		/// <summary>
		/// Загрузка всех хранилищ: типы контроллеров, шаблоны, схемы
		/// </summary>
		public static void DoAppConfigure()
		{
			var msg = string.Empty;
			// Controller loading is skipped entirely when no controllers folder is configured,
			// while templates and schemes always load.
			if (!string.IsNullOrEmpty(Settings.Default.ControllersPath))
				ReloadControllers(ref msg);
			ReloadTemplates(ref msg);
			ReloadSchemes(ref msg);
			if (!string.IsNullOrEmpty(msg))
				MessageBox.Show(msg, "Загрузка хранилищ", MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Returns the files directly in path whose names end with ext; a missing folder adds a
		/// line to msg and yields an empty array instead of throwing.
		/// </summary>
		static string[] GetFiles(string path, string ext, ref string msg)
		{
			if (Directory.Exists(path))
				return Directory.GetFiles(path, "*" + ext, SearchOption.TopDirectoryOnly).Where(f => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)).ToArray();
			msg += "Папка не найдена: " + path + Environment.NewLine;
			return new string[0];
		}

		public static void ReloadTemplates(ref string msg)
		{
			FbTemplates.Clear();
			foreach (var file in GetFiles(Settings.Default.TemplatesPath, TemplateExt, ref msg))
			{
				string err;
				// A null template is reported with the importer's error, or with a generic line
				// when none was given; loaded templates start unchanged, so a ChangesOnly save
				// skips them.
				var template = Importer.LoadTemplate(file, out err);
				if (template != null)
					FbTemplates.Add(new FBTemplateVM(template) { Location = file, IsChanged = false });
				else
					msg += (err ?? "Пустой шаблон " + file) + Environment.NewLine;
			}
		}

		/// <summary>
		/// Схемы; нечитаемая или пропавшая схема берётся из резервной копии (.bak), если так задано в настройках
		/// </summary>
		public static void ReloadSchemes(ref string msg)
		{
			Schemes.Clear();
			var path = Settings.Default.SchemesPath;
			var backups = Settings.Default.AutoLoadBackups;
			var files = GetFiles(path, SchemeExt, ref msg);
			// With backups on, each name.fb32scheme.bak adds name.fb32scheme (its last four
			// characters cut off), so a scheme whose main file is missing still gets an entry; the
			// case-insensitive union drops names already listed.
			if (backups && Directory.Exists(path))
				files = files.Union(Directory.GetFiles(path, "*" + SchemeExt + ".bak").Select(f => f.Substring(0, f.Length - 4)), StringComparer.OrdinalIgnoreCase).ToArray();
			foreach (var file in files)
			{
				string err = null;
				// A listed name may have only a backup, so the main file is read only if it
				// exists, and err stays null otherwise.
				var scheme = File.Exists(file) ? Importer.LoadSchemeJson(file, out err) : null;
				if (scheme == null && backups && File.Exists(file + ".bak"))
				{
					string bakErr;
					scheme = Importer.LoadSchemeJson(file + ".bak", out bakErr);
					// The message prefers the main file's error and falls back to the backup's, so
					// for a missing main file the backup's error is shown.
					msg += (scheme != null ? "Загружена резервная копия " + file + ".bak" : file + ": " + (err ?? bakErr)) + Environment.NewLine;
				}
				else if (scheme == null)
					msg += file + ": " + (err ?? "пустая схема") + Environment.NewLine;
				if (scheme != null)
					Schemes.Add(new Fb32SchemeVM(scheme, FbTemplates) { Name = Path.GetFileNameWithoutExtension(file), Location = file, IsChanged = false });
			}
		}

		public static void ReloadControllers(ref string msg)
		{
			Controllers.Clear();
			foreach (var file in GetFiles(Settings.Default.ControllersPath, ControllerExt, ref msg))
			{
				string err;
				var ctrl = Importer.LoadController(file, out err);
				// Controllers are named by their file name including the extension; unlike
				// templates and schemes, IsChanged is not set here.
				if (ctrl != null)
					Controllers.Add(new ControllerVM(ctrl, Path.GetFileName(file)) { Location = file });
				else
					msg += (err ?? "Пустое описание контроллера " + file) + Environment.NewLine;
			}
		}

		/// <summary>
		/// Выполняет действие в потоке интерфейса и ждёт его завершения
		/// </summary>
		public static void DoItSync(Action action)
		{
			var dispatcher = Current.Dispatcher;
			// On the UI thread the action runs directly; from any other thread Invoke blocks until
			// the dispatcher has run it.
			if (dispatcher.CheckAccess())
				action();
			else
				dispatcher.Invoke(action);
		}

		/// <summary>
		/// Показывает индикатор занятости главного окна (из любого потока)
		/// </summary>
		public static void SetBusy(string message = null)
		{
			DoItSync(() => SetSplash(true, message ?? "Подождите..."));
		}

		public static void Unbusy()
		{
			DoItSync(() => SetSplash(false, null));
		}

		static void SetSplash(bool isBusy, string message)
		{
			// Looks up the element named splash in the main window; with no main window yet, or no
			// such BusyIndicator, the call does nothing.
			var splash = Current.MainWindow == null ? null : Current.MainWindow.FindName("splash") as BusyIndicator;
			if (splash == null)
				return;
			splash.BusyContent = message;
			splash.IsBusy = isBusy;
		}

		[DllImport("user32.dll")]
		static extern IntPtr GetOpenClipboardWindow();

		[DllImport("user32.dll")]
		static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		/// <summary>
		/// Окно и процесс, захватившие буфер обмена
		/// </summary>
		public static string GetClipboardOwnerWindow()
		{
			// GetOpenClipboardWindow returns the window that currently has the clipboard open;
			// zero means none is known, e.g. when the clipboard was opened without a window.
			var hwnd = GetOpenClipboardWindow();
			if (hwnd == IntPtr.Zero)
				return "<неизвестен>";
			uint pid;
			GetWindowThreadProcessId(hwnd, out pid);
			// The process is found by the id of the window's owning process, and the handle is
			// shown in hexadecimal.
			return Process.GetProcessById((int)pid).ProcessName + " (PID " + pid + ", окно 0x" + hwnd.ToString("X") + ")";
		}
	}
}
