/*
 * Output is a block's instance output, built from a TemplateOutput. Its constructor copies the
 * template's type, size, description, name and preferred address, and gets a new Id. It also keeps
 * the given template id and the template output's Id. Only part of IFbLeg works here; the
 * explicitly implemented members are hidden from JSON, and all but MaxArraySize's getter throw
 * NotSupportedException.
 */
using System;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.Model.DataStorage;
using Renlenor.Arm.Display.Interfaces;
using Configurator.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Configurator.NewModel
{
	[DataContract]
	public class Output : IFbOutput
	{
		[Obsolete("Только для использования JsonConverter")]
		public Output() { }

		[DataMember]
		public Guid Id { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public DataType DataType { get; set; }
		[DataMember]
		public Guid TemplateId { get; set; }
		[DataMember]
		public Guid TemplateOutputId { get; set; }
		[DataMember]
		public string Address { get; set; }
		[DataMember]
		public ushort ArraySize { get; set; }
		[DataMember]
		public bool IsStoredRegister { get; set; }
		[DataMember]
		public string HumanName { get; set; }
		[DataMember]
		public uint NetVarOrder { get; set; }
		[DataMember]
		public byte Flags { get; set; }

		/// <summary>
		/// This is an alias for Address, so a write through either property changes both.
		/// </summary>
		public string PreferedAddress
		{
			get { return Address; }
			set { Address = value; }
		}

		public Direction Direction { get { return Direction.Out; } }

		/// <summary>
		/// Each call makes a new Id, so two outputs made from one template output differ by Id but
		/// share TemplateOutputId. NetVarOrder and Flags stay 0.
		/// </summary>
		public Output(TemplateOutput output, Guid templateFBId)
		{
			ArraySize = output.ArraySize;
			DataType = output.DataType;
			Description = output.Description;
			Id = Guid.NewGuid();
			Name = output.Name;
			Address = output.PreferedAddress;
			TemplateId = templateFBId;
			TemplateOutputId = output.Id;
			IsStoredRegister = false;
			HumanName = null;
		}

		#region IFbOutput Members

		public IEnumerable<DataType> AcceptableDataTypes
		{
			// This always returns null, so callers have no list of allowed types from an instance
			// output.
			get { return null; }
		}

		#endregion

		#region UNUSED

		[JsonIgnore]
		ushort IFbLeg.MaxArraySize
		{
			// The getter reports ArraySize; the size can be changed only through ArraySize itself.
			get { return ArraySize; }
			set { throw new NotSupportedException(); }
		}

		[JsonIgnore]
		short IFbLeg.Order
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		[JsonIgnore]
		IFB IFbLeg.FbItem
		{
			get { throw new NotSupportedException(); }
		}

		IFbLeg IFbLeg.Duplicate()
		{
			throw new NotSupportedException();
		}

		void IFbLeg.AddAcceptableDataType(DataType dt)
		{
			throw new NotSupportedException();
		}

		void IFbLeg.RemoveAcceptableDataType(DataType dt, DataModel dm)
		{
			throw new NotSupportedException();
		}

		IFbLeg IFbLeg.CopyTo(IFB destfb, DataModel dm)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
