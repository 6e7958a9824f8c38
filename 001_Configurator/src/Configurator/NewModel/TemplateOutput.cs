/*
 * Defines one output of a block template, which the Output constructor copies. IFbLeg's
 * PreferedAddress and MaxArraySize are aliases for PreferedTemplate and MaxArrayLength. Order is
 * exposed as a short, and the accepted types live in AllowedTypes. FbItem, Duplicate and CopyTo
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Configurator.Enums;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.Model.DataStorage;
using Renlenor.Arm.Display.Interfaces;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Configurator.NewModel
{
	[DataContract(Namespace = "aaa")]
	public class TemplateOutput : IFbOutput
	{
		[DataMember]
		public Guid Id { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public byte Order { get; set; }
		[DataMember]
		public string PreferedTemplate { get; set; }
		[DataMember]
		public ushort ArraySize { get; set; }
		[DataMember]
		public ushort MaxArrayLength { get; set; }
		[DataMember]
		public DataType DataType { get; set; }
		/// <summary>
		/// Left out of serialized data while null, so a deserialized instance can have it null.
		/// AddAcceptableDataType needs it non-null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[DefaultValue(null)] 
		public List<DataType> AllowedTypes { get; set; } 

		public string PreferedAddress
		{
			get { return PreferedTemplate; }
			set { PreferedTemplate = value; }
		}

		public ushort MaxArraySize
		{
			get { return MaxArrayLength; }
			set { MaxArrayLength = value; }
		}

		short IFbLeg.Order
		{
			get { return Order; }
			// The value is cast to byte; in an unchecked context, 300 is stored as 44.
			set { Order = (byte) value; }
		}

		public IEnumerable<DataType> AcceptableDataTypes
		{
			get { return AllowedTypes; }
		}

		public void AddAcceptableDataType(DataType dt)
		{
			AllowedTypes.Add(dt);
		}

		/// <summary>
		/// The dm argument is not used; only the first matching entry is removed, and a missing
		/// type is ignored.
		/// </summary>
		public void RemoveAcceptableDataType(DataType dt, DataModel dm = null)
		{
			AllowedTypes.Remove(dt);
		}

		#region IFbOutput Members

		public Direction Direction { get { return Direction.Out; } }

		#endregion

		/// <summary>
		/// Not a data member and ignored by Json.NET, so it is not saved.
		/// </summary>
		[JsonIgnore]
		public byte Flags { get; set; }

		/// <summary>
		/// Not a data member, so data-contract serialization does not write it.
		/// </summary>
		public string HumanName { get; set; }

		#region UNUSED

		[JsonIgnore]
		IFB IFbLeg.FbItem
		{
			get { throw new NotSupportedException(); }
		}

		IFbLeg IFbLeg.Duplicate()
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
