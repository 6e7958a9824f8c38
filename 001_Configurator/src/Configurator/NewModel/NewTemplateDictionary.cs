/*
 * Wraps template definitions for data-contract serialization, copying the given sequence into a
 * new list with one enumeration.
 */
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Configurator.NewModel
{
	[DataContract]
	public class NewTemplateDictionary
	{
		public NewTemplateDictionary(IEnumerable<TemplateFB> templates)
		{
			Templates = templates.ToList();
		}

		[DataMember]
		public IEnumerable<TemplateFB> Templates { get; set; }
	}
}
