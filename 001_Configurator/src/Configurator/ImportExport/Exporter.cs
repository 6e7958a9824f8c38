/*
 * Saves configurator objects to disk: function-block templates as DataContract XML, and schemes
 * and file items as JSON text in the system default encoding. The template and item exporters
 * share one flow: choose a target from the object's stored location or a given path, move a
 * renamed object's old file into a ".renamed" folder under a timestamp prefix, then call
 * GenerateFileNameIndex so an existing file is not overwritten. The scheme exporter instead keeps
 * one ".bak" copy of the file it replaces. Errors raised during the write itself are shown in a
 * message box rather than thrown.
 */
using System;
using System.Windows;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Configurator.NewModel;
using Configurator.Properties;
using Renlenor.Controls.SchemeEditor;
using Newtonsoft.Json;

namespace Configurator.ImportExport
{
	public static class Exporter
	{
		public static void DoExportSingleTemplate(Action<string> status, FBTemplateVM template, string path = null)
		{
			if (status != null)
				status("Сохранение шаблона " + template.Name + "...");
			string fname = null;
			var isNameNotChanged = false;
			FileInfo finfo = null;

			if (!string.IsNullOrWhiteSpace(template.Location))
			{
				fname = template.Location;
				finfo = new FileInfo(fname);
				// When not renamed, the target counts as the same file if no path was given or the
				// stored location contains the path as a substring; only then may an existing file
				// be overwritten in place.
				if (!template.IsNameChanged)
					isNameNotChanged = string.IsNullOrEmpty(path) ||
					                   template.Location.Contains(path);
				else
				{
					var obsDir = Path.Combine(finfo.Directory.FullName, ".renamed");
					if (!Directory.Exists(obsDir))
						Directory.CreateDirectory(obsDir);
					// The old file is moved aside before the new name is built, so the original
					// folder keeps only the renamed file.
					File.Move(finfo.FullName, Path.Combine(obsDir, DateTime.Now.ToString("yyyyMMddhhmmss") + " " + finfo.Name));
					//переименуем шаблон в файле
					var tname = template.Name;
					foreach (var ch in Path.GetInvalidFileNameChars())
						tname = tname.Replace(ch, '_');

					// Each invalid file-name character in the name becomes '_', so "A/B" gives
					// "A_B.fb32tmpl" in the same folder.
					fname = System.IO.Path.Combine(finfo.Directory.FullName, tname + ".fb32tmpl");
					finfo = new FileInfo(fname);
					isNameNotChanged = false;
				}
			}
			else if (!string.IsNullOrEmpty(path))
			{
				isNameNotChanged = false;
				fname = path;
				finfo = new FileInfo(fname);
				// A path without the template extension is treated as a folder, and the sanitized
				// template name plus extension is appended to it.
				if (finfo.Extension != ".fb32tmpl")
				{
					foreach (var ch in Path.GetInvalidPathChars())
						fname = fname.Replace(ch, '_');
					var tname = template.Name;
					foreach (var ch in Path.GetInvalidFileNameChars())
						tname = tname.Replace(ch, '_');
					fname = Path.Combine(fname, tname + ".fb32tmpl");
					finfo = new FileInfo(fname);

				}

			}
			if (finfo != null)
			{
				if (!finfo.Directory.Exists)
					finfo.Directory.Create();
				// With isNameNotChanged set, FileMode.Create overwrites the existing file;
				// otherwise a free copy name is chosen.
				if (!isNameNotChanged && finfo.Exists)
					fname = Exporter.GenerateFileNameIndex(finfo, " — Копия");

				try
				{
					// Location is set before writing, so it names the new file even when
					// serialization fails.
					template.Location = fname;
					using (var fs = new FileStream(fname, FileMode.Create))
					{
						var ser = new DataContractSerializer(typeof(TemplateFB));

						ser.WriteObject(fs, template.GetDTO());
						fs.Close();
					}

				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
				}
				// This also runs after a caught error, so "OK" is reported even if the write
				// failed.
				template.IsNameChanged = false;
				if (status != null)
					status("OK");
			}
			else if (status != null)
				status("Ошибка: не указаны параметры для сохранения");
		}

		/// <summary>
		/// Lists the folder's files with the same extension and tries names until none matches. For
		/// an existing "Pump.fb32tmpl" it tries "Pump — Копия", then "Pump — Копия 2", "Pump —
		/// Копия 3", because the first pass adds no number.
		/// </summary>
		private static string GenerateFileNameIndex(FileInfo file, string nameAdd)
		{
			if (!file.Directory.Exists)
				file.Directory.Create();

			var scheems = file.Directory.GetFiles("*" + file.Extension).Select(x => x.FullName);
			var name = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length);
			var i = 0;
			var resname = name;
			while (scheems.Contains(resname + file.Extension))
			{
				resname = name + nameAdd + ((i++ == 0) ? string.Empty : (" " + i.ToString()));
			}
			return resname + file.Extension;
		}


		public static void DoExportSchema(Action<string> status, Fb32SchemeVM schema)
		{
			var fileExt = ".fb32scheme";

			var fn = schema.Location;
			var isnameNotChanged = false;
			if (string.IsNullOrEmpty(fn))
			{
				// A scheme with no location is placed under the configured schemes folder with a
				// free name; setting isnameNotChanged here skips the rename branch below.
				fn = Path.Combine(Settings.Default.SchemesPath, schema.Name + fileExt);
				var newFile = new FileInfo(fn);
				if (!newFile.Directory.Exists)
					newFile.Directory.Create();
				fn = GenerateFileNameIndex(newFile, " — Копия");
				isnameNotChanged = true;
			}




			if (status != null)
				status("Сохранение схемы ФБ");

			var fi = new FileInfo(fn);

			// The file being replaced becomes "<name>.bak", deleting any older backup, so only one
			// backup is kept.
			if (fi.Exists)
			{
				if (File.Exists(fi.FullName + ".bak"))
					File.Delete(fi.FullName + ".bak");
				File.Move(fi.FullName, fi.FullName + ".bak");
			}

			var basename = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
			// If the file's base name differs from the scheme name, any file at the old path and
			// its backup go to ".renamed" with a minute-resolution timestamp, and the new file
			// uses schema.Name unsanitized.
			if (basename != schema.Name && !isnameNotChanged)
			{
				var obsDir = Path.Combine(fi.Directory.FullName, ".renamed");
				if (!Directory.Exists(obsDir))
					Directory.CreateDirectory(obsDir);
				if (File.Exists(fi.FullName))
					File.Move(fi.FullName, Path.Combine(obsDir, DateTime.Now.ToString("yyyyMMddhhmm") + " " + fi.Name));
				if (File.Exists(fi.FullName + ".bak"))
					File.Move(fi.FullName + ".bak", Path.Combine(obsDir, DateTime.Now.ToString("yyyyMMddhhmm") + " " + fi.Name + ".bak"));
				fi = new FileInfo(Path.Combine(fi.Directory.FullName, schema.Name + fi.Extension));

			}
			try
			{
				using (var fs = fi.Create())
				{
					// A scheme that still needs reloading and is not loaded is written from its
					// stored Schema object instead of a freshly built DTO.
					var dto = schema.NeedReload && !schema.IsLoaded ? schema.Schema : schema.GetDTO();
					var bytes = Encoding.Default.GetBytes(
						JsonConvert.SerializeObject(dto));
					fs.Write(bytes, 0, bytes.Length);
					fs.Close();
					// Unlike the template exporter, Location and the last-write fields are updated
					// only after the bytes are written.
					schema.Location = fi.FullName;
					schema.LastWriteUser = dto.LastWriteUser;
					schema.LastWriteTime = dto.LastWriteTime;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Follows the same steps as DoExportSingleTemplate, but the folder and extension come from
		/// the item and the content is JSON.
		/// </summary>
		public static void DoExportItem(Action<string> status, Interfaces.IFileItem item)
		{
			if (status != null)
				status("Сохранение типа контроллера " + item.Name + "...");
			string fname = null;
			var isNameNotChanged = false;
			FileInfo finfo = null;

			if (!string.IsNullOrWhiteSpace(item.Location))
			{
				fname = item.Location;
				finfo = new FileInfo(fname);
				if (!item.IsNameChanged)
					isNameNotChanged = string.IsNullOrEmpty(item.Path) ||
					                   item.Location.Contains(item.Path);
				else
				{
					var obsDir = Path.Combine(finfo.Directory.FullName, ".renamed");
					if (!Directory.Exists(obsDir))
						Directory.CreateDirectory(obsDir);
					File.Move(finfo.FullName, Path.Combine(obsDir, DateTime.Now.ToString("yyyyMMddhhmmss") + " " + finfo.Name));
					var tname = item.Name;
					foreach (var ch in Path.GetInvalidFileNameChars())
						tname = tname.Replace(ch, '_');

					fname = Path.Combine(finfo.Directory.FullName, tname + item.Extension);
					finfo = new FileInfo(fname);
					isNameNotChanged = false;
				}
			}
			else if (!string.IsNullOrEmpty(item.Path))
			{
				isNameNotChanged = false;
				fname = item.Path;
				finfo = new FileInfo(fname);
				if (finfo.Extension != item.Extension)
				{
					foreach (var ch in Path.GetInvalidPathChars())
						fname = fname.Replace(ch, '_');
					var tname = item.Name;
					foreach (var ch in Path.GetInvalidFileNameChars())
						tname = tname.Replace(ch, '_');
					fname = Path.Combine(fname, tname + item.Extension);
					finfo = new FileInfo(fname);

				}

			}
			if (finfo != null)
			{
				if (!finfo.Directory.Exists)
					finfo.Directory.Create();
				if (!isNameNotChanged && finfo.Exists)
					fname = Exporter.GenerateFileNameIndex(finfo, " — Копия");

				try
				{
					item.Location = fname;
					using (var fs = new FileStream(fname, FileMode.Create))
					{
						var bytes =
							System.Text.Encoding.Default.GetBytes(
								JsonConvert.SerializeObject(item.GetDTO()));
						fs.Write(bytes, 0, bytes.Length);
						fs.Close();
					}

				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
				}
				item.IsNameChanged = false;
				if (status != null)
					status("OK");
			}
			else if (status != null)
				status("Ошибка: не указаны параметры для сохранения");
		}
	}
}
