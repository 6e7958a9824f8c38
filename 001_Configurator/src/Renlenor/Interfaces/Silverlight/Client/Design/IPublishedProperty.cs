using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Renlenor.Interfaces.Silverlight.Client.Design
{
  public interface IPublishedProperty
    : INotifyPropertyChanged
  {
    bool CanRead
    {
      get;
    }
    bool CanWrite
    {
      get;
    }
    bool HasValue
    {
      get;
    }
    string Name
    {
      get;
    }
    object Value
    {
      get;
      set;
    }
    Type ValueType
    {
      get;
    }
    event EventHandler<ValueChangedEventArgs> ValueChanged;

    PropertyKind PropertyKind
    {
      get;
    }

    /// <summary>
    /// Per-Element wrapper of a property
    /// for DependencyProperty property - of Element itself
    /// for plain property - of PropertySetter object
    /// </summary>
    object Element
    {
      get;
    }
  }
  public interface IPublishedPropertyCollection
    : IPublishedProperty
  {
    IEnumerable<IPublishedProperty> Properties { get; }
    void Clear();
  }
}
