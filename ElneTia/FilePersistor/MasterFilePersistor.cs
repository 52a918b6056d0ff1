/*
 * Persists typed objects as text lines in files, using one IFilePersistor<T> per type obtained
 * from an IAccessor. Persistors are created on first use and cached in a type-keyed dictionary
 * that is guarded by a lock. Writes turn each item into text with its persistor, append the text
 * through IFileStore, and then publish the file id on WriteCompleted. Reads split each non-blank
 * line on tabs, resolve the persistor from the first field as a type name and parse the line with
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.FilePersistor
{
    public class MasterFilePersistor : IMasterPersistor
    {
        private readonly IAccessor _accessor;
        private readonly IFileStore _fileStore;
        private readonly IDictionary<Type, IFilePersistor> _persistors = new Dictionary<Type, IFilePersistor>();
        /// <summary>
        /// WriteCompleted is a Subject, so its subscribers are called synchronously on the writing
        /// thread after each append.
        /// </summary>
        private readonly Subject<IFileId> _writeCompleted = new Subject<IFileId>();

        public MasterFilePersistor(IAccessor accessor, IFileStore fileStore)
        {
            if (accessor == null) throw new ArgumentNullException(nameof(accessor));

            _accessor = accessor;
            _fileStore = fileStore;
        }

        public IObservable<IFileId> WriteCompleted
        {
            get { return _writeCompleted; }
        }

        /// <summary>
        /// Throws when the cached persistor for T is not a TPersistor, as well as when none can be
        /// created.
        /// </summary>
        public TPersistor GetPersistor<TPersistor, T>()
            where TPersistor : class, IFilePersistor<T>
        {
            var persistor = ResolvePersistor<T>() as TPersistor;
            if (persistor == null)
                throw new NotSupportedException("The requested FilePersistor: " + typeof(TPersistor).FullName + " is not registered with the Accessor");

            return persistor;
        }

        /// <summary>
        /// A type name that Type.GetType cannot resolve falls back to the LogLine persistor instead
        /// of failing.
        /// </summary>
        public IFilePersistor GetPersistor(string type)
        {
            return ResolvePersistor(Type.GetType(type) ?? typeof(LogLine));
        }

        /// <summary>
        /// Lookup and creation run under the same lock as ResolvePersistor(Type), so both share one
        /// instance per type. If creation throws, nothing is cached.
        /// </summary>
        private IFilePersistor<T> ResolvePersistor<T>()
        {
            lock (_persistors)
            {
                Type key = typeof(T);

                if (!_persistors.ContainsKey(key))
                    _persistors.Add(key, CreatePersistor<T>());

                return _persistors[key] as IFilePersistor<T>;
            }
        }

        private IFilePersistor ResolvePersistor(Type type)
        {
            lock (_persistors)
            {
                if (!_persistors.ContainsKey(type))
                    _persistors.Add(type, CreatePersistor(type));

                return _persistors[type];
            }
        }

        private IFilePersistor CreatePersistor<T>()
        {
            if (!_accessor.CanGet<IFilePersistor<T>>())
                throw new NotSupportedException("The requested FilePersistor: " + typeof(T).FullName + " is not registered with the Accessor");

            return _accessor.Get<IFilePersistor<T>>();
        }

        /// <summary>
        /// Closes IFilePersistor&lt;&gt; over a runtime type so that the non-generic path can reach
        /// the same accessor registrations as CreatePersistor&lt;T&gt;.
        /// </summary>
        private IFilePersistor CreatePersistor(Type type)
        {
            Type genericType = typeof(IFilePersistor<>).MakeGenericType(type);

            if (!_accessor.CanGet(genericType))
                throw new NotSupportedException("The requested FilePersistor: " + type.FullName + " is not registered with the Accessor");

            return (IFilePersistor)_accessor.Get(genericType);
        }

        public T Read<T>(string data)
        {
            return GetPersistor<IFilePersistor<T>, T>().Read(data);
        }

        /// <summary>
        /// The text before the first tab names the type. A name containing a NUL character gives
        /// null, and Read(IFileId) then filters that null out.
        /// </summary>
        public object Read(string data)
        {
            var name = data.Split('\t')[0];
            return name.Contains("\0") ? null : GetPersistor(name).Read(data);
        }

        /// <summary>
        /// A missing file gives an empty list. Otherwise the result is lazy, so the file is read
        /// and parsed only when it is enumerated.
        /// </summary>
        public IEnumerable<object> Read(IFileId fileId)
        {
            if (!_fileStore.FileExists(fileId))
            {
                var list = new List<object>();
                return list;
            }

            return _fileStore.ReadLines(fileId).Where(line => !string.IsNullOrWhiteSpace(line)).Select(Read).Where(o => o != null);
        }

        /// <summary>
        /// All items are written in a single writeLine call and joined with no separator, so any
        /// break between items must come from persistor.Write itself.
        /// </summary>
        public void XWrite<T>(Action<string> writeLine, params T[] items)
        {
            IFilePersistor<T> persistor = GetPersistor<IFilePersistor<T>, T>();
            writeLine(string.Join(string.Empty, items.Select(persistor.Write)));
        }

        public void Write<T>(IFileId fileId, params T[] items)
        {
            if (fileId == null) throw new ArgumentNullException("fileId");
            if (items == null) throw new ArgumentNullException("items");
            // An empty batch returns early, so neither an append nor a WriteCompleted notification
            // happens.
            if (!items.Any()) return;

            XWrite<T>(line => _fileStore.AppendAndLeaveStreamOpen(fileId, line, true), items);
            _writeCompleted.OnNext(fileId);
        }

        public async Task WriteAsync<T>(IFileId fileId, params T[] items)
        {
            if (fileId == null) throw new ArgumentNullException("fileId");
            if (items == null) throw new ArgumentNullException("items");
            if (!items.Any()) return;

            var persistor = GetPersistor<IFilePersistor<T>, T>();

            // Same serialisation as XWrite, but it awaits the store's asynchronous append before
            // notifying subscribers.
            await _fileStore.AppendAndLeaveStreamOpenAsync(fileId, string.Join(string.Empty, items.Select(persistor.Write)), true);
            _writeCompleted.OnNext(fileId);
        }
    }
}
