/*
 * Holds a serializable scheme: its function blocks, the templates they are built from, controller
 * and serial-port settings, and last-write details. UsesTemplate and RemoveTemplateFbs both read
 * the shared Fbs sequence. RemoveTemplateFbs filters Fbs and Templates by template id, then
 * unlinks any input whose source block is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

		/// <summary>
		/// The given list is stored as is, not copied, so later changes to it show up in Fbs.
		/// </summary>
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

		/// <summary>
		/// Есть ли ФБ шаблона templateId (любой ФБ - при null)
		/// </summary>
		public bool UsesTemplate(Guid? templateId)
		{
			// A null id matches any block, so this is true for a null id whenever Fbs is
			// non-empty, and false when Fbs is empty.
			return Fbs.Any(f => templateId == null || f.TemplateId == templateId);
		}

		/// <summary>
		/// Удаляет ФБ шаблона templateId (все ФБ - при null), связи входов с ними и сам шаблон из схемы
		/// </summary>
		public void RemoveTemplateFbs(Guid? templateId)
		{
			// A null id fails the templateId != null test for every block, so everything is
			// removed. ToList fixes the filtered result before the link check below reads Fbs.
			Fbs = Fbs.Where(f => templateId != null && f.TemplateId != templateId).ToList();
			Templates = Templates.Where(t => templateId != null && t.Id != templateId).ToList();
			// Links are matched by name: removing block "A" clears LinkOutput on each remaining
			// input whose SourceFbName is "A".
			foreach (var input in Fbs.SelectMany(f => f.Inputs).Where(i => i.LinkOutput != null && !Fbs.Any(f => f.Name == i.LinkOutput.SourceFbName)))
				input.LinkOutput = null;
		}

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
