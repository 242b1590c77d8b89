using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.CreateNewItem;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.ProcessItem;

namespace PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers
{
    /// <summary>
    /// The stored states of one kind of process manager.
    /// </summary>
    public interface IManagerRepository<TManager> where TManager : ProcessManagerState
    {
        TManager Get(Guid id);

        /// <summary>
        /// The running manager of the item; null when there is none.
        /// </summary>
        TManager FindByItem(Guid itemId);

        void Save(TManager manager);

        void Remove(Guid id);
    }

    public interface ICreateItemManagerRepository : IManagerRepository<CreateItemManager>
    {
    }

    public interface IPreProcessItemManagerRepository : IManagerRepository<PreProcessItemManager>
    {
    }

    public interface IProcessItemManagerRepository : IManagerRepository<ProcessItemManager>
    {
    }

    /// <summary>
    /// The process manager storage used within one process manager scope: the changes of its
    /// repositories, and the stream position, are stored together on Commit.
    /// </summary>
    public interface IManagerUnitOfWork
    {
        ICreateItemManagerRepository CreateItem { get; }

        IPreProcessItemManagerRepository PreProcessing { get; }

        IProcessItemManagerRepository Processing { get; }

        /// <summary>
        /// The last event the process managers have received; null before the first.
        /// </summary>
        Guid? Position { get; set; }

        Task Commit(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Creates or upgrades the process manager storage.
    /// </summary>
    public interface IProcessManagerBootstrap
    {
        Task CreateOrUpgrade(CancellationToken cancellationToken);
    }
}
