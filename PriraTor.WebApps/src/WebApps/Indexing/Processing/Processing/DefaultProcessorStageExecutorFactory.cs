/*
 * Turns a stage's runtime type into the closed executor interface and resolves that interface from
 * the Autofac scope the factory was given.
 */
using Autofac;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;

namespace PriraTor.WebApps.Indexing.Processing.Processing
{
    /// <summary>
    /// Resolves the <see cref="IProcessorStageExecutor{TStage}"/> registered for the runtime type of
    /// a stage's configuration.
    /// </summary>
    public class DefaultProcessorStageExecutorFactory : IProcessorStageExecutorFactory
    {
        private readonly ILifetimeScope _scope;

        public DefaultProcessorStageExecutorFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IProcessorStageExecutor For(IProcessorStage stage)
        {
            // An ExportFileProcessorStage maps to
            // IProcessorStageExecutor<ExportFileProcessorStage>, and only the exact runtime type
            // is looked up.
            var executorType = typeof(IProcessorStageExecutor<>).MakeGenericType(stage.GetType());
            // ResolveOptional gives null when no executor is registered.
            return _scope.ResolveOptional(executorType) as IProcessorStageExecutor;
        }
    }
}
