/*
 * Converts an old-format controller scheme and its function-block templates into the
 * NewSchemeModel form, and old FbTemplate objects into TemplateFB. ConvertFromOldModel builds one
 * FB per scheme item. It pairs each item's inputs and outputs with the matching template's legs by
 * position, and it records output links by item name and output name. Before converting, it
 * renames the source scheme items in place, and it collects each distinct template it used into
 * the result. ConvertToNewTemplate copies a template together with its inputs, outputs and
 * variables in a single expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Configurator.Interfaces;
using Configurator.Model.DataStorage;

namespace Configurator.NewModel
{
	public static class NewDataModel
	{
		/// <summary>
		/// templates must contain a TemplateFB whose Id equals each scheme item's FbTemplateId. The
		/// result takes its description, execute frequency and name from schm, and its Address is
		/// fixed at 3.
		/// </summary>
		public static NewSchemeModel ConvertFromOldModel(Configurator.Model.DataStorage.Controller schm, IEnumerable<TemplateFB> templates)
		{
			var nm = new NewSchemeModel();

			nm.Address = 3;
			nm.Description = schm.Description;
			nm.ExecuteFrequency = schm.ExecuteFrequency;

			FB fb;

			var fbs = new List<FB>();
			var tmpls = new List<TemplateFB>();

			// All names are made unique in a separate pass first, because the links built later
			// read the source item's Name. Renaming inside the main loop would leave earlier links
			// pointing at names that change afterwards. This pass writes to schm's own items, not
			// to a copy.
			foreach (var si in schm.SchemeItems)
			{
				si.Name = si.UniqueFbName(si.Name);
			}


			foreach (var si in schm.SchemeItems)
			{
				var tmpl = templates.FirstOrDefault(t => t.Id == si.FbTemplateId);
				fb = new FB(tmpl);
				fb.BaseAddress = si.BaseAddress;
				var inputs = new Dictionary<byte, FbInput>();
				// The index counter is a byte, so with more than 256 legs it wraps and Add throws
				// on the repeated key.
				byte i = 0;

				// Legs are keyed by their rank after sorting on Order (0, 1, 2 ...), not by the
				// Order value itself, so gaps in Order do not break the pairing.
				foreach (var input in si.FbInputs.OrderBy(x => x.Order))
				{
					inputs.Add(i++, input);
				}


				var normalizedti = new Dictionary<byte, TemplateInput>();
				i = 0;
				foreach (var input in tmpl.Inputs.OrderBy(x => x.Order))
				{
					normalizedti.Add(i++, input);
				}

				// An item leg is kept only if the template has a leg at the same rank. With 4 item
				// inputs and 3 template inputs, keys 0-2 pair up and key 3 is dropped. Name, type
				// and default come from the item, the template leg goes to the constructor, and a
				// connected input becomes a Link holding the source item's name and the output's
				// name.
				fb.Inputs = inputs.Where(p => normalizedti.ContainsKey(p.Key)).Select(p => new Input(normalizedti[p.Key], tmpl.Id)
				                               {
					                               ArraySize = (ushort) p.Value.ArraySize,
					                               DataType = p.Value.DataType,
					                               DefaultValue = p.Value.DefaultValue,
					                               Description = p.Value.Description,
					                               Name = p.Value.Name,
					                               LinkOutput =
						                               p.Value.FbOutput == null
							                               ? null
							                               : new Link(p.Value.FbOutput.SchemeItem.Name, null, p.Value.FbOutput.Name, null)
				                               }).ToList();

				// VisibleInputs and VisibleOutputs come from the item's stored counts, not from
				// the number of legs kept.
				fb.VisibleInputs = si.InputsCount;
				fb.Name = si.Name;
				fb.Order = si.ItemOrder;

				var outputs = new Dictionary<byte, FbOutput>();
				i = 0;

				foreach (var output in si.FbOutputs.OrderBy(x => x.Order))
				{
					outputs.Add(i++, output);
				}

				var normalizedto = new Dictionary<byte, TemplateOutput>();
				i = 0;
				foreach (var output in tmpl.Outputs.OrderBy(x => x.Order))
				{
					normalizedto.Add(i++, output);
				}


				// Uses the same rank pairing as the inputs. Outputs also carry their Id, Address
				// and IsStoredRegister over from the old item.
				fb.Outputs = outputs.Where(p => normalizedto.ContainsKey(p.Key)).Select(p => new Output(normalizedto[p.Key], tmpl.Id)
				                                                                             {
					                                                                             ArraySize = (ushort) p.Value.ArraySize,
					                                                                             DataType = p.Value.DataType,
					                                                                             Description = p.Value.Description,
					                                                                             Name = p.Value.Name,
					                                                                             IsStoredRegister = p.Value.IsStoredRegister,
					                                                                             Id = p.Value.Id,
					                                                                             Address = p.Value.Address
				                                                                             }).ToList();

				fb.VisibleOutputs = si.OutputsCount;

				fb.PositionX = (int)si.PositionX;
				fb.PositionY = (int)si.PositionY;

				// FbTemplateId is nullable, and .Value throws InvalidOperationException when it
				// has no value.
				fb.TemplateId = si.FbTemplateId.Value;

				fbs.Add(fb);
				// Each template is listed once even when several items use it, with duplicates
				// detected by List.Contains.
				if (!tmpls.Contains(tmpl))
					tmpls.Add(tmpl);
			}

			nm.Fbs = fbs;
			nm.Name = schm.Name;
			nm.Templates = tmpls;
			return nm;
		}

		/// <summary>
		/// InputsCount and OutputsCount map to VisibleInputs and VisibleOutputs, and FbType maps to
		/// Code. A null AcceptableDataTypes stays null rather than becoming an empty list. Order is
		/// cast to byte, so values above 255 wrap. Input defaults are stored as the string form of
		/// DefValue, and each output's PreferedAddress lands in PreferedTemplate.
		/// </summary>
		public static TemplateFB ConvertToNewTemplate(FbTemplate t)
		{
			return
				new TemplateFB
				{
					Code = t.FbType,
					ColorInt = t.ColorInt,
					Description = t.Description,
					Id = t.Id,
					IsRuntime = t.IsRuntime,
					MinInputs = t.MinInputs,
					MinOutputs = t.MinOutputs,
					Name = t.Name,
					VisibleInputs = t.InputsCount,
					VisibleOutputs = t.OutputsCount,
					Inputs = t.Inputs.Select
						(i => new TemplateInput
						      {
							      AllowedTypes = i.AcceptableDataTypes == null ? null : i.AcceptableDataTypes.ToList(),
							      ArraySize = i.ArraySize,
							      DataType = i.DataType,
							      DefaultValue = i.DefValue.AsString,
							      Description = i.Description,
							      Id = i.Id,
							      MaxArrayLength = i.MaxArraySize,
							      Name = i.Name,
							      Order = (byte) i.Order
						      }
						).ToList(),
					Outputs = t.Outputs.Select
						(o => new TemplateOutput
						      {
							      AllowedTypes = o.AcceptableDataTypes == null ? null : o.AcceptableDataTypes.ToList(),
							      ArraySize = o.ArraySize,
							      DataType = o.DataType,
							      PreferedTemplate = o.PreferedAddress,
							      Description = o.Description,
							      Id = o.Id,
							      MaxArrayLength = o.MaxArraySize,
							      Name = o.Name,
							      Order = (byte) o.Order
						      }
						).ToList(),
					Variables = t.Variables.Select
						(v => new TemplateVariable
						      {
							      AllowedTypes = v.AcceptableDataTypes == null ? null : v.AcceptableDataTypes.ToList(),
							      ArraySize = v.ArraySize,
							      DataType = v.DataType,
							      PreferedAddress = v.PreferedAddress,
							      Id = v.Id,
							      Name = v.Name,
							      Order = (byte) v.Order
						      }
						).ToList()
				};
		}


		/// <summary>
		/// Unlike ConvertToNewTemplate, these helpers call ToList on AcceptableDataTypes without a
		/// null check, so they require that collection to be present. They also copy Description
		/// and the maximum array size.
		/// </summary>
		private static TemplateVariable ConvertToNewTemplateVariable(FbTemplateVariable fbTemplateVariable)
		{
			return new TemplateVariable
			       {
				       AllowedTypes = fbTemplateVariable.AcceptableDataTypes.ToList(),
				       ArraySize = (ushort) fbTemplateVariable.ArraySize,
				       DataType = fbTemplateVariable.DataType,
				       Description = fbTemplateVariable.Description,
				       Id = fbTemplateVariable.Id,
				       MaxArraySize = fbTemplateVariable.MaxArraySize,
				       Name = fbTemplateVariable.Name,
				       Order = (byte) fbTemplateVariable.Order,
				       PreferedAddress = fbTemplateVariable.PreferedAddress
			       };
		}

		/// <summary>
		/// Same mapping for an output leg, including its PreferedAddress.
		/// </summary>
		private static TemplateOutput ConvertToNewTemplateOutput(FbTemplateOutput fbTemplateOutput)
		{
			return new TemplateOutput
			       {
				       AllowedTypes = fbTemplateOutput.AcceptableDataTypes.ToList(),
				       ArraySize = (ushort) fbTemplateOutput.ArraySize,
				       DataType = fbTemplateOutput.DataType,
				       Description = fbTemplateOutput.Description,
				       Id = fbTemplateOutput.Id,
				       MaxArraySize = fbTemplateOutput.MaxArraySize,
				       Name = fbTemplateOutput.Name,
				       Order = (byte) fbTemplateOutput.Order,
				       PreferedAddress = fbTemplateOutput.PreferedAddress,
			       };
		}

		/// <summary>
		/// Same mapping for an input leg, with the default value taken from DefValue.
		/// </summary>
		private static TemplateInput ConvertToNewTemplateInput(FbTemplateInput fbTemplateInput)
		{
			return new TemplateInput
			       {
				       AllowedTypes = fbTemplateInput.AcceptableDataTypes.ToList(),
				       ArraySize = (ushort) fbTemplateInput.ArraySize,
				       DataType = fbTemplateInput.DataType,
				       DefaultValue = fbTemplateInput.DefValue,
				       Description = fbTemplateInput.Description,
				       Id = fbTemplateInput.Id,
				       MaxArraySize = fbTemplateInput.MaxArraySize,
				       Name = fbTemplateInput.Name,
				       Order = (byte) fbTemplateInput.Order,
			       };
		}
	}
}
