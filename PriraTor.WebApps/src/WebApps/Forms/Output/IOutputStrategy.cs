using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Forms;
using Form = PriraTor.WebApps.Forms.Queries.Form;

namespace PriraTor.WebApps.Forms.Output
{
    /// <summary>
    /// Delivers a submitted form to an output of its page, whatever kind of output it is.
    /// </summary>
    public interface IOutputStrategy
    {
        Task Run(IOutput configuration, OutputStrategyContext context);
    }

    /// <summary>
    /// Delivers a submitted form to one kind of output.
    /// </summary>
    public interface IOutputStrategy<in T> where T : IOutput
    {
        Task Run(T configuration, OutputStrategyContext context);
    }

    /// <summary>
    /// What an output of a submission works on: the page, the form and its bundle (its data, its
    /// attachments and the artefacts generated from it).
    /// </summary>
    public class OutputStrategyContext
    {
        public OutputStrategyContext(IFormsPage page, Form form, Guid submissionId, StoredFormAdapter bundle, CancellationToken cancellationToken)
        {
            Page = page;
            Form = form;
            SubmissionId = submissionId;
            Bundle = bundle;
            CancellationToken = cancellationToken;
        }

        public IFormsPage Page { get; }

        public Form Form { get; }

        public Guid SubmissionId { get; }

        public StoredFormAdapter Bundle { get; }

        public CancellationToken CancellationToken { get; }
    }
}
