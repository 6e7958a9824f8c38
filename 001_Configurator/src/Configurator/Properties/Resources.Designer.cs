namespace Configurator.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Configurator.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static byte[] Beldeno_Tools
		{
			get
			{
				object obj = ResourceManager.GetObject("Beldeno_Tools", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] log4net
		{
			get
			{
				object obj = ResourceManager.GetObject("log4net", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] MinoVel_Core
		{
			get
			{
				object obj = ResourceManager.GetObject("MinoVel_Core", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] MinoVel_Entities
		{
			get
			{
				object obj = ResourceManager.GetObject("MinoVel_Entities", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] MinoVel_Infrastructure
		{
			get
			{
				object obj = ResourceManager.GetObject("MinoVel_Infrastructure", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] Newtonsoft_Json
		{
			get
			{
				object obj = ResourceManager.GetObject("Newtonsoft_Json", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] MivotorMinoVel_COM
		{
			get
			{
				object obj = ResourceManager.GetObject("MivotorMinoVel_COM", resourceCulture);
				return ((byte[])(obj));
			}
		}

		internal static byte[] WPFToolkit_Extended
		{
			get
			{
				object obj = ResourceManager.GetObject("WPFToolkit_Extended", resourceCulture);
				return ((byte[])(obj));
			}
		}
	}
}
