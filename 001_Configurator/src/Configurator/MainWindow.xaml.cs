using Configurator.FbCompiler;
using Configurator.MainControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Configurator.Properties;

namespace Configurator
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{	
	}
}
