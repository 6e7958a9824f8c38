/*
 * Declares the view model of one function-block scheme: its controller type and communication
 * settings, the ordered list of blocks, connection lines keyed by PointVM, change tracking and an
 * edit history. Callers add, remove and reorder blocks, add or remove lines, and load, apply
 * changes to, duplicate or unload the scheme. Events report when loading completes and when the
 * right mouse button is released over a line.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml.Serialization;
using Configurator.Enums;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.NewModel;
using Renlenor.Controls.SchemeEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Renlenor.Arm.Display.Interfaces;
using System.Windows;
using System.Data.Entity;

namespace Configurator.Interfaces
{
  public interface ISchemeVM : INotifyPropertyChanged
  {
    /// <summary>
    /// Тип контроллера (М12 или Букет40)
    /// </summary>
    EControllerType ControllerType
    {
      get;
      set;
    }

    ObservableCollection<SchemeItemVM> FBs
    {
      get;
    }

    /// <summary>
    /// The dictionary view has no mutators, so callers of this interface change lines through
    /// AddConnectionLine and RemoveConnectionLine.
    /// </summary>
    IReadonlyDictionary<PointVM, LineVM> ConnectionLines
    {
      get;
    }

    event EventHandler<LoadCompletedEventArgs> LoadComplete;

    NewSchemeModel Schema { get; }



    IEnumerable<ConnectionPointVM> ConnectionPoints { get; }

    // Переменные

    bool IsDebugging
    {
      get;
      set;
    }
    string Name
    {
      get;
      set;
    }

    /// <summary>
    /// Nullable, so a scheme can have no memory size set at all.
    /// </summary>
    uint? SizeMemory
    {
      get;
      set;
    }
    bool BlockWrite
    {
      get;
      set;
    }
    uint Address
    {
      get;
      set;
    }

    byte ExecuteFrequency
    {
      get;
      set;
    }

    // Функции

    /// <summary>
    /// Перестраивает FBs в соответствии с Order-ом каждого SchemeItemVM
    /// Индексы получаются равными порядку исполнения
    /// </summary>
    /// <returns></returns>
    bool ReorderFBs();


    void AddNewFB(SchemeItemVM src);

    void RemoveFb(FBTemplateView fbt);

    bool MoveFbOrderUp(SchemeItemVM fb);
    bool MoveFbOrderDown(SchemeItemVM fb);

    string Location { get; }

    ISchemeVM Duplicate();

    void Load();
    /// <summary>
    /// Nullable, so a third state can be reported besides changed and unchanged.
    /// </summary>
    bool? IsChanged { get; }
    void ApplyChanges();

    bool IsLoaded { get; }

    void UpdateDescriptionsVisibility();

    IReadOnlyCollection<HistoryItem> History { get; }
    void AddHistoryItem(SchemeItemVM fb);
    void CropHistory(int length);

    void AddConnectionLine(ConnectionPointVM newfbi, ConnectionPointVM newfbo, Point[] pathPoints);
    void AddConnectionLine(LineVM line);
    void RemoveConnectionLine(LineVM line);
    void RemoveConnectionLine(PointVM dest);

    event EventHandler<MouseButtonEventArgs> LineMouseRightButtonUp;

    void Unload();
    string ComName { get; set; }
    uint BaudRate { get; set; }
    uint Timeout { get; set; }
  }
}
