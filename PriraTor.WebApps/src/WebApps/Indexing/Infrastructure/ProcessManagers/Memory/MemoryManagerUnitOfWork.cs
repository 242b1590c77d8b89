/*
 * Keeps process manager states in static memory for the lifetime of the process. They are stored
 * as JSON under a (manager type, id) key, together with one stream position. Each unit of work
 * buffers its saves, removals and position change, and reads its own pending changes first. Commit
 * copies them into the shared store under one lock. Repositories are nested classes that share
 * their unit of work's change buffer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.CreateNewItem;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.ProcessItem;

namespace PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers.Memory
{
    /// <summary>
    /// Process manager states kept in this process only: they last until the application stops, and
    /// are rebuilt from the event store when it starts again.
    /// </summary>
    internal static class MemoryManagerStore
    {
        /// <summary>
        /// Values are JSON, so every Get returns a new object and changing it has no effect until
        /// Save.
        /// </summary>
        public static readonly ConcurrentDictionary<(Type, Guid), string> States = new ConcurrentDictionary<(Type, Guid), string>();

        /// <summary>
        /// Written only under Lock, in Commit.
        /// </summary>
        public static Guid? Position;

        public static readonly object Lock = new object();
    }

    public class MemoryManagerUnitOfWork : IManagerUnitOfWork
    {
        /// <summary>
        /// A null value marks a pending removal.
        /// </summary>
        private readonly Dictionary<(Type, Guid), string> _changes = new Dictionary<(Type, Guid), string>();
        private Guid? _position;
        private bool _positionChanged;

        public MemoryManagerUnitOfWork()
        {
            CreateItem = new CreateItemRepository(this);
            PreProcessing = new PreProcessingRepository(this);
            Processing = new ProcessingRepository(this);
            // Taken once here; commits by other units after this point are not seen through
            // Position.
            _position = MemoryManagerStore.Position;
        }

        public ICreateItemManagerRepository CreateItem { get; }

        public IPreProcessItemManagerRepository PreProcessing { get; }

        public IProcessItemManagerRepository Processing { get; }

        public Guid? Position
        {
            get => _position;
            set
            {
                _position = value;
                // The flag lets Commit write the position only when this unit set it, so an
                // untouched unit cannot overwrite another unit's newer position.
                _positionChanged = true;
            }
        }

        public Task Commit(CancellationToken cancellationToken)
        {
            // Only the writes are locked; readers go to the concurrent dictionary without the
            // lock.
            lock (MemoryManagerStore.Lock)
            {
                foreach (var change in _changes)
                {
                    if (change.Value == null)
                        MemoryManagerStore.States.TryRemove(change.Key, out _);
                    else
                        MemoryManagerStore.States[change.Key] = change.Value;
                }

                if (_positionChanged)
                    MemoryManagerStore.Position = _position;
            }

            // Cleared after the lock, so the unit can be reused for a next batch of changes.
            _changes.Clear();
            _positionChanged = false;
            return Task.CompletedTask;
        }

        private string read((Type, Guid) key)
        {
            // A pending removal is found here with a null value, so the manager reads as gone
            // before Commit.
            if (_changes.TryGetValue(key, out var changed))
                return changed;
            return MemoryManagerStore.States.TryGetValue(key, out var stored) ? stored : null;
        }

        private class Repository<TManager> : IManagerRepository<TManager> where TManager : ProcessManagerState
        {
            private readonly MemoryManagerUnitOfWork _unitOfWork;

            public Repository(MemoryManagerUnitOfWork unitOfWork)
            {
                _unitOfWork = unitOfWork;
            }

            public TManager Get(Guid id)
            {
                var data = _unitOfWork.read((typeof(TManager), id));
                return data == null ? null : JsonConvert.DeserializeObject<TManager>(data);
            }

            public TManager FindByItem(Guid itemId)
            {
                // Scans every key of this manager type, stored or pending, and deserializes each
                // one in turn, so the cost grows with the number of stored managers. It returns
                // the first match when several managers share the item.
                var keys = MemoryManagerStore.States.Keys.Concat(_unitOfWork._changes.Keys).Where(k => k.Item1 == typeof(TManager)).Distinct().ToList();
                return keys.Select(k => Get(k.Item2)).FirstOrDefault(m => m != null && m.ItemId == itemId);
            }

            /// <summary>
            /// The manager is serialized now; changes made to it after Save are lost unless it is
            /// saved again.
            /// </summary>
            public void Save(TManager manager) => _unitOfWork._changes[(typeof(TManager), manager.Id)] = JsonConvert.SerializeObject(manager);

            public void Remove(Guid id) => _unitOfWork._changes[(typeof(TManager), id)] = null;
        }

        private class CreateItemRepository : Repository<CreateItemManager>, ICreateItemManagerRepository
        {
            public CreateItemRepository(MemoryManagerUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }
        }

        private class PreProcessingRepository : Repository<PreProcessItemManager>, IPreProcessItemManagerRepository
        {
            public PreProcessingRepository(MemoryManagerUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }
        }

        private class ProcessingRepository : Repository<ProcessItemManager>, IProcessItemManagerRepository
        {
            public ProcessingRepository(MemoryManagerUnitOfWork unitOfWork) : base(unitOfWork)
            {
            }
        }
    }

    /// <summary>
    /// Nothing to create: the memory storage starts empty with every application start.
    /// </summary>
    public class MemoryProcessManagerBootstrap : IProcessManagerBootstrap
    {
        /// <summary>
        /// Memory needs no schema; the position starts null, so the managers start from the first
        /// event.
        /// </summary>
        public Task CreateOrUpgrade(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
