/*
 * Describes a function block template: its identity, display data, minimum and visible counts of
 * inputs and outputs, and group. It also holds the template's inputs, outputs and variables. Every
 * member is a data-contract member.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Configurator.Interfaces;

namespace Configurator.NewModel
{
	[DataContract]
	public class TemplateFB
	{
		/// <summary>
		/// NewSchemeModel compares this with each block's TemplateId. Removing a template by this
		/// Id there also drops the blocks built from it.
		/// </summary>
		[DataMember]
		public Guid Id { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public bool IsRuntime { get; set; }
		[DataMember]
		public int Code { get; set; }
		[DataMember]
		public byte MinInputs { get; set; }
		[DataMember]
		public byte MinOutputs { get; set; }
		[DataMember]
		public byte VisibleInputs { get; set; }
		[DataMember]
		public byte VisibleOutputs { get; set; }
		[DataMember]
		public int ColorInt { get; set; }
		[DataMember]
		public string GroupName { get; set; }

		[DataMember]
		public IEnumerable<TemplateInput> Inputs { get; set; }
		[DataMember]
		public IEnumerable<TemplateOutput> Outputs { get; set; }
		[DataMember]
		public IEnumerable<TemplateVariable> Variables { get; set; }

	}
}
