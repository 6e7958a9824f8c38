using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using Renlenor.Interfaces.Client;

namespace Renlenor.Interfaces.ChangeTracker
{
    /// <summary>
    /// A collection that notifies the outside world of changes that
    /// occur in the collection, or in the items contained in the collection.
    /// </summary>
    /// <typeparam name="T">The type of item that this collection holds</typeparam>
    internal class ChangeTrackingHelper<T> : Collection<T> where T : ITrackable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set a new value for any item in the collection or this item's property in order to receive this notification.
        /// </summary>
        public event EventHandler<ItemChangedEventArgs<T>> ItemChanged;

        //collection of items that were removed
        private Collection<T> deletedItems = new Collection<T>();

        //indicates whether we should react to changes in the underlying items
        private bool tracking = true;

        public ChangeTrackingHelper()
        {
        }

        public bool Tracking
        {
            get
            {
                return tracking;
            }
            // Every current item is subscribed or unsubscribed and gets the same Tracking flag.
            // Item TrackingState is not touched.
            set
            {
                foreach (var item in this)
                {
                    if (value)
                    {
                        item.PropertyChanged += OnItemChanged;
                    }
                    else
                    {
                        item.PropertyChanged -= OnItemChanged;
                    }
                    item.Tracking = value;
                }
                tracking = value;
            }
        }

        /// <summary>
        /// Only Unchanged moves to Updated, so Created and Deleted survive later edits. Changes to
        /// "TrackingState" are skipped so that setting it does not re-enter. The name must match
        /// the property.
        /// </summary>
        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Tracking)
            {
                ITrackable changedItem = (ITrackable)sender;
                //"TrackingState" changes are made internally
                if (e.PropertyName != "TrackingState" && changedItem.TrackingState == ETrackingInfo.Unchanged)
                {
                    changedItem.TrackingState = ETrackingInfo.Updated;
                }
                //bubble up the event
                if (ItemChanged != null)
                {
                    ItemChanged(this, new ItemChangedEventArgs<T>((T)sender));
                }
            }
        }

        #region Collection
        /// <summary>
        /// Only Unchanged items become Created, and other states are kept. The item leaves the
        /// deleted list even when tracking is off, so re-adding a removed item drops it from there.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (Tracking)
            {
                if (item.TrackingState == ETrackingInfo.Unchanged)
                {
                    item.TrackingState = ETrackingInfo.Created;
                }
                item.PropertyChanged += new PropertyChangedEventHandler(OnItemChanged);  
            }
            base.InsertItem(index, item);
            deletedItems.Remove(item);
        }

        /// <summary>
        /// The old item goes through the removal rules and the new one through the insertion rules.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        /// <summary>
        /// Created items vanish without a trace because they were never persisted. Other items are
        /// marked Deleted and listed once. With tracking off, removal neither records nor
        /// unsubscribes.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (Tracking)
            {
                var itemToRemove = Items[index];
                //unsubscribe the removed item
                itemToRemove.PropertyChanged -= OnItemChanged; 
                if (itemToRemove.TrackingState != ETrackingInfo.Created)
                {
                    itemToRemove.TrackingState = ETrackingInfo.Deleted;
                    if (!deletedItems.Contains(itemToRemove))
                    {
                        deletedItems.Add(itemToRemove);
                    }
                }
            }
            base.RemoveItem(index);
        }

        #endregion

        //create a new collection containing changes
        public ChangeTrackingHelper<T> GetChanges()
        {
            ChangeTrackingHelper<T> changes = new ChangeTrackingHelper<T>();
            // Tracking is turned off first so the items keep their states as they are and get no
            // extra handler.
            changes.Tracking = false;

            foreach (var item in this)
            {
                // Live changed items come first, then the deleted ones.
                if (item.TrackingState != ETrackingInfo.Unchanged)
                {
                    changes.Add(item);
                }
            }

            foreach (var item in deletedItems)
            {
                changes.Add(item);
            }

            return changes;
        }

        //reset deletedItems state
        public void ClearDeletedItems()
        {
            deletedItems.Clear();
        }

        //determine if the underlying collection has any changes associated with it
        public bool HasChanges
        {
            get
            {
                // This is true after a deletion until ClearDeletedItems runs, even when every live
                // item is Unchanged.
                return deletedItems.Count > 0 || this.Any(c => c.TrackingState != ETrackingInfo.Unchanged);
            }
        }
    }
}
