/*
 * Shows the date of the running assembly's file in the About window as its version label.
 */
using System.IO;
using System.Reflection;
using System.Windows;

namespace Configurator.MainControls
{
	/// <summary>
	/// Логика взаимодействия для AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow
	{
		public AboutWindow()
		{
			InitializeComponent();
			var file = new FileInfo(Assembly.GetExecutingAssembly().Location);
			var updateTime = file.LastWriteTime;
			var crTime = file.CreationTime;
			// Shows the earlier of the file's creation and last-write times, formatted in the
			// current culture's default format.
			this.versionTB.Text = 
			"Версия от " + ((updateTime > crTime) ? crTime : updateTime).ToString() ;
		}
	}
}
