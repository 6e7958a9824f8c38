using Configurator.Enums;
using Configurator.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Configurator.Model.DataStorage;
using Renlenor.Arm.Display.Interfaces;
using System.Data.Entity;
using MinoVel.Entities;

namespace Configurator.Model
{
  public interface IFbLeg
  {
    Guid Id { get; }

    /// <summary>
    /// Размер массива, если вход массив
    /// </summary>
    ushort ArraySize
    {
      get;
      set;
    }

    /// <summary>
    /// Тип данных
    /// </summary>
    DataType DataType
    {
      get;
      set;
    }

    /// <summary>
    /// Длинное описание argу
    /// </summary>
    string Description
    {
      get;
      set;
    }

    /// <summary>
    /// Максимальный размер массива
    /// </summary>
    ushort MaxArraySize
    {
      get;
      set;
    }

    /// <summary>
    /// Краткое название arg-а
    /// </summary>
    string Name
    {
      get;
      set;
    }

    /// <summary>
    /// Порядковый номер
    /// </summary>
    short Order
    {
      get;
      set;
    }

    /// <summary>
    /// Предпочтительный адрес при выделении памяти
    /// </summary>
    string PreferedAddress
    {
      get;
      set;
    }

    IFB FbItem { get; }

    IFbLeg Duplicate();
    IEnumerable<DataType> AcceptableDataTypes { get; }
    void AddAcceptableDataType(DataType dt);
    void RemoveAcceptableDataType(DataType dt, DataModel dm = null);
    IFbLeg CopyTo(IFB destfb, DataModel dm);

    Direction Direction { get; }
    Byte Flags { get; }
  }

  public delegate void RawValueHandler(Variant value);
}
