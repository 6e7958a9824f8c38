namespace Configurator.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string ConnectionString
		{
			get
			{
				return ((string)(this["ConnectionString"]));
			}
			set
			{
				this["ConnectionString"] = value;
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Ошибка")]
		public string Error
		{
			get
			{
				return ((string)(this["Error"]));
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("0")]
		public int LastAction
		{
			get
			{
				return ((int)(this["LastAction"]));
			}
			set
			{
				this["LastAction"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("COM1")]
		public string ComPort
		{
			get
			{
				return ((string)(this["ComPort"]));
			}
			set
			{
				this["ComPort"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("9600")]
		public string BaudRate
		{
			get
			{
				return ((string)(this["BaudRate"]));
			}
			set
			{
				this["BaudRate"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("5000")]
		public string WriteTimeout
		{
			get
			{
				return ((string)(this["WriteTimeout"]));
			}
			set
			{
				this["WriteTimeout"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("3")]
		public string WriteAddress
		{
			get
			{
				return ((string)(this["WriteAddress"]));
			}
			set
			{
				this["WriteAddress"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string LastSavePath
		{
			get
			{
				return ((string)(this["LastSavePath"]));
			}
			set
			{
				this["LastSavePath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string TemplatesPath
		{
			get
			{
				return ((string)(this["TemplatesPath"]));
			}
			set
			{
				this["TemplatesPath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string SchemesPath
		{
			get
			{
				return ((string)(this["SchemesPath"]));
			}
			set
			{
				this["SchemesPath"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string UserName
		{
			get
			{
				return ((string)(this["UserName"]));
			}
			set
			{
				this["UserName"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool AutoLoadBackups
		{
			get
			{
				return ((bool)(this["AutoLoadBackups"]));
			}
			set
			{
				this["AutoLoadBackups"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool ShowDescriptions
		{
			get
			{
				return ((bool)(this["ShowDescriptions"]));
			}
			set
			{
				this["ShowDescriptions"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool ScaleAtMousePosition
		{
			get
			{
				return ((bool)(this["ScaleAtMousePosition"]));
			}
			set
			{
				this["ScaleAtMousePosition"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string ControllersPath
		{
			get
			{
				return ((string)(this["ControllersPath"]));
			}
			set
			{
				this["ControllersPath"] = value;
			}
		}
	}
}
