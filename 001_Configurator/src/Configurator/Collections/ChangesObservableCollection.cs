/*
 * Watches every item it holds for property changes. Any item that enters through insert or
 * replacement, including items passed to the list constructor via Add, is subscribed to
 * PropertyChanged. The handler is detached when an item leaves through remove, clear or
 * replacement. Any item change sets HasChanges and is raised again as
 * CollectionItemPropertyChanged, with the item and the property name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Renlenor.Interfaces;

namespace Configurator.Collections
{
    public class ChangesObservableCollection<T> : ObservableCollection<T>, INotifyPropertyChanged
        where T : class, INotifyPropertyChanged
    {
        public ChangesObservableCollection()
        {
        }
        public ChangesObservableCollection(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }
        public event CollectionItemPropertyChangedHandler<T> CollectionItemPropertyChanged;

        /// <summary>
        /// Only item property changes set this flag. Adding or removing items leaves it unchanged,
        /// and nothing here resets it to false.
        /// </summary>
        public bool HasChanges
        {
            get;
            private set;
        }
        void ItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            HasChanges = true;
            if (CollectionItemPropertyChanged != null)
            {
                CollectionItemPropertyChanged(this, new CollectionItemPropertyChangedEventArgs<T>(sender as T, args.PropertyName));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += ItemPropertyChanged;
        }
        /// <summary>
        /// Handlers are detached before the base clear runs, because the items can no longer be
        /// enumerated after it.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
            base.ClearItems();
        }
        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.RemoveItem(index);
        }
        protected override void SetItem(int index, T item)
        {
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += ItemPropertyChanged;
        }
    }
}
