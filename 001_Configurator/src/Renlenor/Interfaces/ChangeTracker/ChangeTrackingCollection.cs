/*
 * An observable collection of trackable items that mirrors every insert, replace and remove into a
 * ChangeTrackingHelper at the same index. The helper stamps items Created, Updated or Deleted and
 * remembers removed ones. The collection raises CollectionItemPropertyChanged for its items'
 * property changes, while ItemChanged subscribes straight to the helper's event. GetChanges and
 * HasChanges read the helper's bookkeeping, and ClearDeletedItems drops the remembered removals.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Collections.Generic;
using Renlenor.Interfaces.Client;

namespace Renlenor.Interfaces.ChangeTracker
{
    public class ChangeTrackingCollection<T> : ObservableCollection<T>, ICollectionItemPropertyChanged<T> 
        where T : class, ITrackable, INotifyPropertyChanged
    {
        public event EventHandler<ItemChangedEventArgs<T>> ItemChanged
        {
            add { changeTracker.ItemChanged += value; }
            remove { changeTracker.ItemChanged -= value; }
        }

        private ChangeTrackingHelper<T> changeTracker = new ChangeTrackingHelper<T>();

        public ChangeTrackingCollection()
        {
        }

        public ChangeTrackingCollection(bool IsTracking)
        {
            Tracking = IsTracking;
        }

        /// <summary>
        /// Tracking is on by default, so each added item that is still Unchanged is stamped
        /// Created.
        /// </summary>
        public ChangeTrackingCollection(IEnumerable<T> list)
        {
            foreach (var item in list)
            {
                Add(item);
            }
        }

        private ChangeTrackingCollection(IEnumerable<T> list, bool IsTracking)
        {
            // Tracking is switched off before any Add; otherwise the helper would stamp the copied
            // items Created and subscribe to them.
            Tracking = IsTracking;
            foreach (var item in list)
            {
                Add(item);
            }
        }
        
        public bool Tracking
        {
            get { return changeTracker.Tracking; }
            set { changeTracker.Tracking = value; }
        }

        protected override void InsertItem(int index, T item)
        {
            changeTracker.Add(item);
            item.PropertyChanged += ItemPropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            // The helper holds the old item at this index because both lists change at the same
            // positions. The helper's SetItem removes and reinserts, so the old item becomes
            // Deleted unless it was Created.
            changeTracker[index].PropertyChanged -= ItemPropertyChanged;
            changeTracker[index] = item;
            item.PropertyChanged += ItemPropertyChanged;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = changeTracker[index];
            changeTracker.RemoveAt(index);
            item.PropertyChanged -= ItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Removing from the end one item at a time sends each item through RemoveItem, so
            // every item is unsubscribed and recorded in the helper, which base ClearItems would
            // bypass.
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }

        //delegate item the request
        public ChangeTrackingCollection<T> GetChanges()
        {
            var list = changeTracker.GetChanges();
            return new ChangeTrackingCollection<T>(list, false);
        }

        //delegate item the request
        public void ClearDeletedItems()
        {
            changeTracker.ClearDeletedItems();
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var handler = CollectionItemPropertyChanged;
            if (handler != null)
            {
                handler(this, new CollectionItemPropertyChangedEventArgs<T>(sender as T, args.PropertyName));
            }
        }
        public event CollectionItemPropertyChangedHandler<T> CollectionItemPropertyChanged;
      
        public bool HasChanges
        {
            get { return changeTracker.HasChanges; }
        }
    }
}
