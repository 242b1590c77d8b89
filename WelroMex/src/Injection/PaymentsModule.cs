/*
 * Wires the payments feature into an Autofac container. Provider modules are registered first.
 * Next come the provider service, model strategy, instance repository and settings-backed instance
 * store as shared singletons, and then transaction storage. The transaction repository, the
 * migrator and the transaction query handlers all receive the named "payments/transactions"
 * connection string. That string is only built when one of them is resolved, so registration order
 * inside registerTransactions does not matter.
 */
using System.Linq;
using Autofac;
using Autofac.Core;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Payments.Modules;
using PriraTor.WebApps.Payments.Providers.PriraTorTest;
using PriraTor.WebApps.Payments.Providers.MerchantWarrior;
using PriraTor.WebApps.Payments.Transactions;
using PriraTor.WebApps.Payments.Transactions.Migrations;
using WelroMex.API.Administration.Pages.Forms.Requests.Handlers;

namespace WelroMex.Injection
{
    public class PaymentsModule : Module
    {
        /// <summary>
        /// App-relative path of the SQLite transaction database; the leading ~ is expanded by
        /// IPathResolverHelper when the connection string is built.
        /// </summary>
        public const string TransactionDb = "~/App_Data/_internal/payments/transactions.db3"; 
        
        protected override void Load(ContainerBuilder builder)
        {
            loadProviderModules(builder);
            builder.RegisterType<PaymentProviderService>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<PaymentModelStrategy>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<PaymentProviderInstanceRepository>()
                .AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<Administration.SettingsPaymentProviderInstanceStore>()
                .AsImplementedInterfaces()
                .SingleInstance();
            registerTransactions(builder);
        }

        private static void registerTransactions(ContainerBuilder builder)
        {
            // A new repository is created per resolution, and each is handed the named connection
            // string rather than any other string registration.
            builder.RegisterType<SqliteTransactionRepository>()
                .AsImplementedInterfaces()
                .InstancePerDependency()
                .WithParameter(ResolvedParameter.ForNamed<string>("payments/transactions"));

            builder.RegisterType<Migrator>()
                .AsSelf()
                .InstancePerDependency()
                .WithParameter(ResolvedParameter.ForNamed<string>("payments/transactions"));

            // No lifetime is set, so the path is resolved again and a new "Data Source=..." string
            // is built for every consumer.
            builder.Register(ctx => $"Data Source={ctx.Resolve<IPathResolverHelper>().Resolve(TransactionDb)}")
                .Named<string>("payments/transactions");

            // StartsWith admits handlers from the Query namespace and any nested namespace, while
            // types without a namespace yield null and are excluded by the ?? false.
            builder.RegisterMediatrHandlers(typeof(SqliteTransactionRepository).Assembly,
                    type => type.Namespace?.StartsWith("PriraTor.WebApps.Payments.Transactions.Query") ?? false)
                .WithParameter(ResolvedParameter.ForNamed<string>("payments/transactions"));
        }

        private void loadProviderModules(ContainerBuilder builder)
        {
            this.loadProviderModule<PriraTorTestProvider>(builder);
            this.loadProviderModule<MerchantWarriorProvider>(builder);
        }

        /// <summary>
        /// Registers every provider module found in the provider's assembly and namespace, so adding
        /// a provider only needs another call with its type.
        /// </summary>
        private void loadProviderModule<TProvider>(ContainerBuilder builder)
            where TProvider : IProvider
        {
            // Unlike StartsWith, namespace equality skips modules in nested namespaces; each match
            // becomes one instance shared by the whole container.
            builder.RegisterAssemblyTypes(typeof(TProvider).Assembly)
                .Where(type => type.IsAssignableTo<IProviderModule>() && type.Namespace == typeof(TProvider).Namespace)
                .AsImplementedInterfaces()
                .SingleInstance();
        }
    }
}
