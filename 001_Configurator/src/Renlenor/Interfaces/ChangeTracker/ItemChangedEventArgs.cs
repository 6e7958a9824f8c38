/*
 * Event data carrying one changed item of type T, which can be replaced through its public setter.
 */
using System;

namespace Renlenor.Interfaces.ChangeTracker
{
    public class ItemChangedEventArgs<T> : EventArgs
    {
        public T Item { get; set; }

        public ItemChangedEventArgs(T item)
        {
            Item = item;
        }
    }

}
