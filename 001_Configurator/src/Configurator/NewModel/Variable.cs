/*
 * Per-instance record of a function-block variable that points back to its template variable
 * through TemplateId and TemplateVariableId instead of copying its type, name or size. Only the
 * ids, IsStoredRegister and PreferedAddress are data members. Every IFbLeg member that would need
 * template data throws NotSupportedException, so callers must read those values from the template.
 */
using System;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.Model.DataStorage;
using Renlenor.Arm.Display;
using Configurator.Enums;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Renlenor.Arm.Display.Interfaces;
using Newtonsoft.Json;

namespace Configurator.NewModel
{
	[DataContract]
	public class Variable : IFbVariable
	{
		[Obsolete("Только для использования JsonConverter")]
		public Variable()
		{
		}

		[DataMember]
		public Guid TemplateId { get; set; }

		[DataMember]
		public Guid TemplateVariableId { get; set; }
		[DataMember]
		public bool IsStoredRegister { get; set; }
		[DataMember]
		public string PreferedAddress { get; set; }

		/// <summary>
		/// Each instance gets a fresh Id. templateFBId is the owning template's Id, and
		/// PreferedAddress is copied as a starting value. IsStoredRegister starts as false.
		/// </summary>
		public Variable(TemplateVariable variable, Guid templateFBId)
		{
			Id = Guid.NewGuid();
			TemplateId = templateFBId;
			TemplateVariableId = variable.Id;
			PreferedAddress = variable.PreferedAddress;
		}

		
		#region IFbVariable Members

		[DataMember]
		public Guid Id { get; set; }
		/// <summary>
		/// Direction is always None, so the leg counts as neither an input nor an output.
		/// </summary>
		public Direction Direction { get { return Direction.None; } }
		/// <summary>
		/// Description has no DataMember attribute, so DataContract serialization drops it.
		/// </summary>
		public string Description { get; set; }

		[JsonIgnore]
		public IEnumerable<DataType> AcceptableDataTypes { get { return null; } }

		/// <summary>
		/// Flags is runtime-only and is not serialized.
		/// </summary>
		[JsonIgnore]
		public byte Flags { get; set; }
		#endregion

		#region UNUSED

		/// <summary>
		/// These members throw when read through IFbLeg, and the explicit implementation keeps them
		/// off Variable's own public surface.
		/// </summary>
		[JsonIgnore]
		ushort IFbLeg.ArraySize
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		[JsonIgnore]
		DataType IFbLeg.DataType
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		[JsonIgnore]
		ushort IFbLeg.MaxArraySize
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		[JsonIgnore]
		string IFbLeg.Name
		{
			get { throw new NotSupportedException(); }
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
