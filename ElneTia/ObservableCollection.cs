/*
 * A Collection<T> whose every mutation runs under one lock and raises events in a fixed order.
 * First CollectionChanging fires before the list changes, then PropertyChanged for "Count" (only
 * when the count changes) and "Item[]", and last CollectionChanged describing the change. All
 * handlers are invoked while SyncRoot is held. Subclasses can hook the virtual On* methods to
 * observe or redirect each notification.
 */
using System.Collections.Generic;

namespace ElneTia
{
    using System.Collections.ObjectModel;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using Extensions;

    /// <summary>
    /// Implementation of a dynamic data collection based on generic Collection(Of T),
    /// implementing INotifyCollectionChanged to notify listeners
    /// when items get added, removed or the whole list is refreshed.
    /// </summary>
    public class ObservableCollection<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Private Fields

        private const string CountPropertyName = "Count";
        private const string IndexerName = "Item[]";
        /// <summary>
        /// Monitor locks are reentrant, so the On* methods can lock SyncRoot again while a mutator
        /// on the same thread already holds it.
        /// </summary>
        private readonly object SyncRoot = new object();

        #endregion Private Fields

        #region Public Constructors

        public ObservableCollection()
        { }

        public ObservableCollection(IEnumerable<T> collection) : this()
        {
            // Items is the wrapped inner list, so these initial items skip the overridden
            // InsertItem and raise no events.
            if (collection != null)
                Items.AddRange(collection);
        }

        #endregion Public Constructors

        #region Public Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event System.EventHandler CollectionChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Public Methods

        protected override void ClearItems()
        {
            lock (SyncRoot)
            {
                OnCollectionChanging();
                base.ClearItems();
                OnPropertyChanged(CountPropertyName);
                OnPropertyChanged(IndexerName);
                // A clear is reported as a single Reset rather than one Remove per item, so
                // listeners must re-read the whole list.
                OnCollectionReset();
            }
        }

        public void Move(int oldIndex, int newIndex) => MoveItem(oldIndex, newIndex);

        protected virtual void MoveItem(int oldIndex, int newIndex)
        {
            lock (SyncRoot)
            {
                T item = this[oldIndex];
                OnCollectionChanging();
                // newIndex is applied to the list after the removal: for [a,b,c], Move(0,2)
                // removes a to give [b,c], then inserts at 2 to give [b,c,a].
                base.RemoveItem(oldIndex);
                base.InsertItem(newIndex, item);
                // Count is unchanged by a move, so only the indexer change is announced.
                OnPropertyChanged(IndexerName);
                OnCollectionChanged(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (SyncRoot)
            {
                // The item is read before removal so the Remove event can report it; an
                // out-of-range index throws here, before any event fires.
                T item = this[index];
                OnCollectionChanging();
                base.RemoveItem(index);
                OnPropertyChanged(CountPropertyName);
                OnPropertyChanged(IndexerName);
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);

            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (SyncRoot)
            {
                OnCollectionChanging();
                base.InsertItem(index, item);
                OnPropertyChanged(CountPropertyName);
                OnPropertyChanged(IndexerName);
                OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (SyncRoot)
            {
                OnCollectionChanging();
                // CollectionChanging handlers run before the old value is captured, so the Replace
                // event reports whatever sat at the index once they return.
                var oldItem = this[index];
                base.SetItem(index, item);
                OnPropertyChanged(IndexerName);
                OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, item, index);
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            lock (SyncRoot)
                PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            lock (SyncRoot)
                CollectionChanged?.Invoke(this, e);
        }

        protected virtual void OnCollectionChanging(System.EventArgs e)
        {
            lock (SyncRoot)
                CollectionChanging?.Invoke(this, e);
        }

        #endregion Public Methods

        #region Private Methods

        private void OnPropertyChanged(string propertyName) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index) =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex) =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));

        /// <summary>
        /// The parameters arrive as old then new but are passed as new then old, matching the
        /// NotifyCollectionChangedEventArgs (action, newItem, oldItem, index) constructor.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index) =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));

        private void OnCollectionChanging() =>
            OnCollectionChanging(System.EventArgs.Empty);

        private void OnCollectionReset() =>
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        #endregion Private Methods
    }
}
