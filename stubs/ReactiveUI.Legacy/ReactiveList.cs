// Stand-in for ReactiveUI 7/8's ReactiveList<T> and CreateDerivedCollection, removed in ReactiveUI 20;
// written from the callers: a list that announces its changes, and filtered/sorted lists that follow it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ReactiveUI
{
    public class ReactiveList<T> : IReactiveList<T>, IReadOnlyReactiveList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<T> _items;
        private readonly Subject<NotifyCollectionChangedEventArgs> _changing = new Subject<NotifyCollectionChangedEventArgs>();
        private readonly Subject<NotifyCollectionChangedEventArgs> _changed = new Subject<NotifyCollectionChangedEventArgs>();
        private readonly Subject<IReactivePropertyChangedEventArgs<T>> _itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();
        private bool _changeTrackingEnabled;

        public ReactiveList() : this(Enumerable.Empty<T>())
        {
        }

        public ReactiveList(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<NotifyCollectionChangedEventArgs> Changing => _changing;

        public IObservable<NotifyCollectionChangedEventArgs> Changed => _changed;

        public IObservable<int> CountChanged => _changed.Select(_ => Count).DistinctUntilChanged();

        public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged => _itemChanged;

        public bool ChangeTrackingEnabled
        {
            get => _changeTrackingEnabled;
            set
            {
                if (_changeTrackingEnabled == value)
                    return;
                _changeTrackingEnabled = value;
                foreach (var item in _items)
                    Track(item, value);
            }
        }

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => _items[index];
            set
            {
                var old = _items[index];
                Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index), () =>
                {
                    Track(old, false);
                    _items[index] = value;
                    Track(value, _changeTrackingEnabled);
                });
            }
        }

        public void Add(T item) => Insert(_items.Count, item);

        public void Insert(int index, T item)
        {
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index), () =>
            {
                _items.Insert(index, item);
                Track(item, _changeTrackingEnabled);
            });
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
                Add(item);
        }

        public bool Remove(T item)
        {
            var index = _items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index), () =>
            {
                _items.RemoveAt(index);
                Track(item, false);
            });
        }

        public void RemoveAll(IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
                Remove(item);
        }

        public void Clear()
        {
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), () =>
            {
                foreach (var item in _items)
                    Track(item, false);
                _items.Clear();
            });
        }

        public void Reset() => Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), () => { });

        public bool Contains(T item) => _items.Contains(item);

        public int IndexOf(T item) => _items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Replaces the whole content, announced as one reset.</summary>
        protected void ResetTo(IEnumerable<T> items)
        {
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), () =>
            {
                foreach (var item in _items)
                    Track(item, false);
                _items.Clear();
                _items.AddRange(items);
                foreach (var item in _items)
                    Track(item, _changeTrackingEnabled);
            });
        }

        private void Raise(NotifyCollectionChangedEventArgs args, Action change)
        {
            var count = _items.Count;
            _changing.OnNext(args);
            change();
            CollectionChanged?.Invoke(this, args);
            _changed.OnNext(args);
            if (count != _items.Count)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        private void Track(T item, bool track)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= OnItemPropertyChanged;
                if (track)
                    notifying.PropertyChanged += OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>((T)sender, e.PropertyName));
        }
    }

    /// <summary>
    /// The items of a source list that pass a filter, mapped and optionally sorted. It rebuilds on every
    /// change of the source, on Reset, and (with change tracking on) when a source item changes.
    /// </summary>
    internal sealed class ReactiveDerivedList<TSource, T> : ReactiveList<T>, IReactiveDerivedList<T>
    {
        /// <summary>
        /// Being a ReactiveList, this stub still accepts Add, Remove, Clear and indexer writes, and
        /// the next rebuild discards them. ReactiveUI's derived collection is read-only and throws
        /// on such edits.
        /// </summary>
        private readonly IEnumerable<TSource> _source;
        private readonly Func<TSource, T> _selector;
        private readonly Func<TSource, bool> _filter;
        private readonly Func<T, T, int> _orderer;
        private readonly IDisposable _subscription;
        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();

        public ReactiveDerivedList(IEnumerable<TSource> source, Func<TSource, T> selector, Func<TSource, bool> filter,
            Func<T, T, int> orderer)
        {
            _source = source;
            _selector = selector;
            _filter = filter ?? (_ => true);
            _orderer = orderer;
            Rebuild();
            if (source is IReactiveCollection<TSource> reactive)
            {
                _subscription = reactive.Changed.Subscribe(_ => Rebuild());
            }
        }

        public new void Reset() => Rebuild();

        void IReactiveCollection<T>.Reset() => Rebuild();

        /// <summary>
        /// Every source change rebuilds the whole list and announces it as a single Reset.
        /// ReactiveUI's derived collection instead applies a source Add, Remove or Replace to its
        /// own items and announces that one change.
        /// </summary>
        private void Rebuild()
        {
            var items = _source.ToArray().Where(_filter).Select(_selector).ToList();
            if (_orderer != null)
                items.Sort(new Comparison<T>(_orderer));
            ResetTo(items);
            Watch();
        }

        /// <summary>With change tracking on, a property change of any source item rebuilds the list.</summary>
        private void Watch()
        {
            foreach (var item in _watched)
                item.PropertyChanged -= OnSourceItemChanged;
            _watched.Clear();
            if (!ChangeTrackingEnabled)
                return;
            _watched.AddRange(_source.ToArray().OfType<INotifyPropertyChanged>());
            foreach (var item in _watched)
                item.PropertyChanged += OnSourceItemChanged;
        }

        private void OnSourceItemChanged(object sender, PropertyChangedEventArgs e) => Rebuild();

        public new bool ChangeTrackingEnabled
        {
            get => base.ChangeTrackingEnabled;
            set
            {
                base.ChangeTrackingEnabled = value;
                Watch();
            }
        }

        bool IReactiveCollection<T>.ChangeTrackingEnabled
        {
            get => ChangeTrackingEnabled;
            set => ChangeTrackingEnabled = value;
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            ChangeTrackingEnabled = false;
        }
    }

    public static class ReactiveCollectionMixins
    {
        /// <summary>
        /// This takes only selector, filter and orderer. ReactiveUI's overloads also take an
        /// onRemoved action, a reset signal and a scheduler, which this stub lacks.
        /// </summary>
        public static IReactiveDerivedList<TNew> CreateDerivedCollection<T, TNew>(this IEnumerable<T> source,
            Func<T, TNew> selector, Func<T, bool> filter = null, Func<TNew, TNew, int> orderer = null)
        {
            return new ReactiveDerivedList<T, TNew>(source, selector, filter, orderer);
        }
    }
}
