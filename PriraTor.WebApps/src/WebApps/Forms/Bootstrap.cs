using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Process_Managers;
using PriraTor.WebApps.Forms.ReadModel;
using PriraTor.WebApps.Infrastructure.EventStore.Sqlite;

namespace PriraTor.WebApps.Forms
{
    /// <summary>
    /// Makes the forms databases ready at start: the event store, the process managers' state, and
    /// the read model caught up with the stored events.
    /// </summary>
    public class Bootstrap
    {
        private readonly SqliteEventBootstrapper _events;
        private readonly SqliteReadModel _readModel;
        private readonly SubmissionProcessManagerContext _submissions;
        private readonly PaymentProcessManagerContext _payments;

        public Bootstrap(SqliteEventBootstrapper events, SqliteReadModel readModel, SubmissionProcessManagerContext submissions, PaymentProcessManagerContext payments)
        {
            _events = events;
            _readModel = readModel;
            _submissions = submissions;
            _payments = payments;
        }

        public async Task Run()
        {
            await _events.CreateOrUpgrade(CancellationToken.None);
            await _submissions.CreateOrUpgrade();
            await _payments.CreateOrUpgrade();
            await _readModel.CatchUp(CancellationToken.None);
        }
    }
}
