/*
 * Represents a network variable tied to an M12 controller: its metric reads as zero unless the
 * controller should connect. Fill reads the register index, data type and array length from node
 * property attributes. GetValueBytes turns the current string value into bytes according to that
 * data type.
 */
using System;
using MinoVel.Entities;
using MIVOTOR.Model;
using MIVOTOR.Model.Utils;

namespace MELVINO.Model
{
   public class MivotorMwNetVar<IChannelData> : NetworkVariable, ICtrlData<M12Controller<IChannelData>>
      where IChannelData: class, IChannelDataBase, new()
	{
      /// <summary>
      /// Номер регистра
      /// </summary>
      public ushort NetVarIndex { get; set; }

      public override double NvMetricDbl
      {
         get
         {
            // Returns the base metric only while Controller.ShouldConnect is true, and 0
            // otherwise.
            return Controller.ShouldConnect ? base.NvMetricDbl : 0;
         }
      }


      public string DataType { get; set; }

      public ushort ArrayLength { get; set; }
      
      public M12Controller<IChannelData> Controller { get; set; }

      
      public MivotorMwNetVar()
		{
         ArrayLength = 1;
		}

	   public MivotorMwNetVar(NodeProperty p):base(p)
	   {
	   }

      protected override void Fill(MinoVel.Entities.NodeProperty p)
		{
         base.Fill(p);
			// A missing Type attribute defaults to "UInt16", the name of ushort.
			DataType = p.GetAttrValue("Type", null) ?? typeof(ushort).Name;
         NetVarIndex = p.GetAttrValue<ushort>("NetVarIndex")??0;
         // A missing NetVarIndex gives 0 and a missing ArraySize gives 1.
         ArrayLength = p.GetAttrValue<ushort>("ArraySize")??1;
		}

      /// <summary>
      /// байтовое представление значения данной переменной
      /// </summary>
      /// <returns></returns>
      public byte[] GetValueBytes()
		{
         // Returns an empty array when there is no value, the value string is empty or no data
         // type is set. It does the same below when the type name resolves to TypeCode.Empty.
         if (Value == null || string.IsNullOrEmpty(Value.Value) || string.IsNullOrEmpty(DataType)) return new byte[0];
         var tc = TypeTools.GetTypeCode(DataType);
         if (tc != TypeCode.Empty)
			   return TypeTools.GetValueBytes(Value.Value, tc);
			return new byte[0];
		}
	}
}
