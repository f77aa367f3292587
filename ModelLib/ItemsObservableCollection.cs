/*
 * Every non-null item gets a PropertyChanged subscription while it is in the collection. Each
 * override that adds or drops an item pairs Watch with Unwatch, so an item taken out no longer
 * reaches the handler. Each item change is turned into a collection notification that bound views
 * can redraw.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ModelLib
{
    /// <summary>
    /// An observable collection that also reports a change of one of its items: when an item raises
    /// PropertyChanged, the collection raises CollectionChanged (Replace of that item at its index).
    /// </summary>
    public class ItemsObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public ItemsObservableCollection()
        {
        }

        /// <summary>
        /// Items go in through Add, and so through InsertItem, so each one is watched.
        /// </summary>
        public ItemsObservableCollection(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Watch(item);
        }

        protected override void SetItem(int index, T item)
        {
            // The outgoing item is unwatched before it is replaced; otherwise it would keep a
            // handler pointing back at this collection.
            Unwatch(this[index]);
            base.SetItem(index, item);
            Watch(item);
        }

        protected override void RemoveItem(int index)
        {
            Unwatch(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Items are unwatched before the base clear, because after it they can no longer be
            // enumerated here.
            foreach (var item in this)
            {
                Unwatch(item);
            }

            base.ClearItems();
        }

        private void Watch(T item)
        {
            if (item != null)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        private void Unwatch(T item)
        {
            if (item != null)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (T)sender;
            // IndexOf gives the first position. An item held twice is subscribed twice, so one
            // change raises two Replace notifications, both at its first index.
            var index = IndexOf(item);
            // The index is -1 when the sender is no longer in the collection, and then nothing is
            // raised.
            if (index >= 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, index));
            }
        }
    }
}
