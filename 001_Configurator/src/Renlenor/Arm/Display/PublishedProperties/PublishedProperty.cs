/*
 * Abstract base of published properties. Derived classes provide the name, value access, type,
 * kind and element, while this class holds the dependency and the change events.
 */
using System;
using System.ComponentModel;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Arm.Display.PublishedProperties
{
    /// <summary>
    /// Опубликованное свойство, привязанное к зависимости (свойству-источнику)
    /// </summary>
    public abstract class PublishedProperty : IPublishedProperty
    {
        /// <summary>
        /// Only derived classes can assign it; outside code reads it as a plain object.
        /// </summary>
        public object Dependency { get; protected set; }

        public abstract bool CanRead { get; }
        public abstract bool CanWrite { get; }
        public abstract bool HasValue { get; }
        public abstract string Name { get; }
        public abstract object Value { get; set; }
        public abstract Type ValueType { get; }
        public abstract PropertyKind PropertyKind { get; }
        public abstract object Element { get; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
