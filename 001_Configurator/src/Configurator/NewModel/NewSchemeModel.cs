using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Configurator.Enums;

namespace Configurator.NewModel
{
	[DataContract]
	public class NewSchemeModel
	{
		public NewSchemeModel()
			: this(new List<FB>())
		{
		}

		public NewSchemeModel(List<FB> fb)
		{
			Fbs = fb;
			Templates = new List<TemplateFB>();
			ExecuteFrequency = 5;
			Address = 3;
		}

		[DataMember]
		public uint Address { get; set; }
		[DataMember]
		public byte? ExecuteFrequency { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public IEnumerable<FB> Fbs { get; set; }
		[DataMember]
		public IEnumerable<TemplateFB> Templates { get; set; }

		[DataMember]
		public string LastWriteUser { get; set; }
		[DataMember]
		public DateTime LastWriteTime { get; set; }
		[DataMember]
		public uint? SizeMemory { get; set; }
		[DataMember]
		public EControllerType ControllerType { get; set; }
		[Obsolete("Не нужно хранить имя схемы в самой схеме. Будем плясать от файлов")]
		public string Name { get; set; }

		#region Serial port properties
		[DataMember]
		public string ComName { get; set; }
		[DataMember]
		public uint BaudRate { get; set; }
		[DataMember]
		public uint Timeout { get; set; }
		#endregion
	}
}
