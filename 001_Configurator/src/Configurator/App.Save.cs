/*
 * Writes the in-memory templates and schemes back to their stores, and moves a deleted template's
 * file aside. SaveAllChanges walks FbTemplates first and then Schemes, exporting each selected
 * item through Exporter. It calls ApplyChanges only after that item's export returned, so an item
 * marked saved has been written. Any exception ends the whole pass with an error box and false,
 * and items already written stay written.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Configurator.Properties;
using Renlenor.Controls.SchemeEditor;

namespace Configurator
{
	public partial class App
	{
		/// <summary>
		/// Сохраняет шаблоны и схемы: изменённые, все или только текущую схему.
		/// skipCurrent - текущая схема уже записана, её только отметить сохранённой
		/// </summary>
		public static bool SaveAllChanges(SaveMode mode, bool skipCurrent = false)
		{
			try
			{
				// In Forced every template is written; in any other mode, ForcedSingle included,
				// only templates with IsChanged true or null, or with a changed name, are written.
				// ToList iterates a copy of the collection.
				foreach (var template in FbTemplates.Where(t => mode == SaveMode.Forced || (t.IsChanged ?? true) || t.IsNameChanged).ToList())
				{
					Exporter.DoExportSingleTemplate(null, template, Settings.Default.TemplatesPath);
					template.ApplyChanges();
				}
				// The current scheme is looked up only when a mode needs it; otherwise it stays
				// null and no scheme matches it.
				var current = mode == SaveMode.ForcedSingle || skipCurrent ? GetCurrentScheme() : null;
				foreach (var scheme in Schemes.ToList())
				{
					// ForcedSingle skips every scheme but the current one, ChangesOnly skips
					// schemes whose IsChanged is false (null counts as changed), and other modes
					// keep all; e.g. ChangesOnly over three schemes with one unchanged exports
					// two.
					if (mode == SaveMode.ForcedSingle ? scheme != current : mode == SaveMode.ChangesOnly && !(scheme.IsChanged ?? true))
						continue;
					// With skipCurrent the current scheme is only marked saved below; the cast
					// throws for a scheme that is not an Fb32SchemeVM, which lands in the catch.
					if (!(skipCurrent && scheme == current))
						Exporter.DoExportSchema(null, (Fb32SchemeVM)scheme);
					scheme.ApplyChanges();
				}
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Схема, открытая в главном окне
		/// </summary>
		static ISchemeVM GetCurrentScheme()
		{
			return ((MainWindow)Current.MainWindow).GetCurrentScheme();
		}

		public static bool SaveScheme(ISchemeVM scheme)
		{
			try
			{
				// ApplyChanges runs only if the export didn't throw, so a failed save leaves the
				// scheme marked changed.
				Exporter.DoExportSchema(null, (Fb32SchemeVM)scheme);
				scheme.ApplyChanges();
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Ошибка сохранения", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		public static void SaveControllers()
		{
			// Nothing is caught here: an export failure propagates to the caller and the remaining
			// controllers are not written.
			foreach (var ctrl in Controllers)
				Exporter.DoExportItem(null, ctrl);
		}

		/// <summary>
		/// Файл удалённого шаблона - в папку .deleted хранилища, как файлы удалённых схем и типов контроллеров
		/// </summary>
		public static void MoveToDeleted(FBTemplateVM template)
		{
			// There is nothing to move for a template that was never saved or whose file is
			// already gone.
			if (string.IsNullOrEmpty(template.Location) || !File.Exists(template.Location))
				return;
			var fi = new FileInfo(template.Location);
			var dir = Path.Combine(fi.Directory.FullName, ".deleted");
			Directory.CreateDirectory(dir);
			// The timestamp prefix, to the second, keeps several deleted files of one name apart;
			// File.Move throws if the target name already exists.
			File.Move(fi.FullName, Path.Combine(dir, DateTime.Now.ToString("yyyyMMddHHmmss") + " " + fi.Name));
		}
	}
}
