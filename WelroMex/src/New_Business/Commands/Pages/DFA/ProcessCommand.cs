/*
 * Defines the MediatR request that processes a submitted page. It carries the page's URL name, the
 * submitted field results and the chosen action, and this file also declares the abstract base of
 * its result.
 */
using System.Collections.Generic;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using MediatR;
using WelroMex.New_Business.Forms.Fields;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class ProcessCommand : IRequest<ProcessResult>
    {
        public ProcessCommand(string pageId, IEnumerable<IFieldResult> fields, IProcessAction action)
        {
            FieldResults = fields;
            Action = action;
            PageId = pageId;
        }

        public string PageId { get; private set; }

        public IEnumerable<IFieldResult> FieldResults { get; private set; }

        public IProcessAction Action { get; private set; }
    }

    public abstract class ProcessResult
    {
        public bool Success { get; internal set; }
    }
}
