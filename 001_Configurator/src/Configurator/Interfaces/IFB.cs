using System.ComponentModel;
using System;
using Newtonsoft.Json;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml.Serialization;
using MinoVel.Entities;
using System.Data.Entity;
using Renlenor.Interfaces.Client;
using Configurator.Model.DataStorage;

namespace Configurator.Interfaces
{
  /// <summary>
  /// FunctionBlock
  /// </summary>
  public interface IFB
    : INotifyPropertyChanged, IEntityState
  {
    /// <summary>
    /// Исходное имя ФБ
    /// </summary>
    string Name
    {
      get;
      set;
    }
    /// <summary>
    /// Цвет ФБ
    /// </summary>
    Color Color
    {
      get;
      set;
    }

    string Description
    {
      get;
      set;
    }

    /// <summary>
    /// Тип ФБ
    /// </summary>
    int FbType
    {
      get;
      set;
    }

    /// <summary>
    /// Обязательный к загрузке в контроллер 
    /// (для задачи опроса никогда не выгружается) 
    /// </summary>
    bool IsRuntime
    {
      get;
      set;
    }

    /// <summary>
    /// Максимально возможное значение inputs
    /// </summary>
    byte InputsCount
    {
      get;
      set;
    }

    /// <summary>
    /// Максимально возможное значение outputs
    /// </summary>
    byte OutputsCount
    {
      get;
      set;
    }

    /// <summary>
    /// Минимальное значение inputs
    /// </summary>
    byte MinInputs
    {
      get;
      set;
    }

    /// <summary>
    /// Минимальное значение outputs
    /// </summary>
    byte MinOutputs
    {
      get;
      set;
    }

    /// <summary>
    /// Порядок в программе
    /// </summary>
    double? ItemOrder
    {
      get;
      set;
    }

    IEnumerable<IFbInput> Inputs { get; }
    IEnumerable<IFbOutput> Outputs { get; }
    IEnumerable<IFbVariable> Variables { get; }

    Guid Id { get; } // ReadOnly

    IFB CopyTo(DataModel dm);


    string UniqueFbName(string nameTemplate);
    string UniqueLegName(string nameTemplate, Type legType);

  }

}
