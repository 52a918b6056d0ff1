/*
 * Extends ObservableCollection with bulk operations that raise one set of change notices instead
 * of one per item. While a private flag is set, both CollectionChanged and PropertyChanged notices
 * are swallowed. Each bulk method sets the flag, makes its changes through the normal Add and
 * Clear, clears the flag, and then raises the Count, indexer and collection notices itself.
 * Because the flag is checked only in the overrides, the notices raised after it is cleared pass
 * through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using	System.Linq;

namespace ElneTia.Client.Utilities
{
    public class ObservableCollectionExtended<T> : ObservableCollection<T>
    {
        private const string CountString = "Count";
        /// <summary>
        /// Item[] is the property name ObservableCollection uses for its indexer, so bindings to
        /// indexed items refresh.
        /// </summary>
        private const string IndexerName = "Item[]";

        /// <summary>
        /// Shared by all three bulk methods; while it is true, both overrides below drop every
        /// notice.
        /// </summary>
        private bool _suppressCollectionChangedEvents;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suppressCollectionChangedEvents)
                return;
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_suppressCollectionChangedEvents)
                return;
            base.OnPropertyChanged(e);
        }

        public void BatchAddRange(IEnumerable<T> items)
        {
            List<T> list = items.ToList();
            // An empty input changes nothing and raises no notice.
            if (!list.Any())
                return;

            _suppressCollectionChangedEvents = true;

            foreach (T obj in list)
                Add(obj);

            _suppressCollectionChangedEvents = false;

            OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
            // A single Add notice carries every new item; adding three items raises one event that
            // lists all three, not three events.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
        }

        public void ClearAndBatchAddRange(IEnumerable<T> items)
        {
            List<T> list = items.ToList();

            _suppressCollectionChangedEvents = true;

            // The Reset from Clear is suppressed; listeners receive a single Reset once the new
            // list is in place, even when the list is empty.
            Clear();

            foreach (T obj in list)
                Add(obj);

            _suppressCollectionChangedEvents = false;

            OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void BatchReplace(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // Suppression starts before Clear, so its own Reset is hidden as well. A null action
            // throws before anything is cleared.
            _suppressCollectionChangedEvents = true;

            Clear();

            // Adds made inside the action raise no notices; the final notice then reports the
            // whole collection as reset.
            action.Invoke();

            _suppressCollectionChangedEvents = false;

            OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
