/*
 * ProcessActionFactory implements IProcessActionFactory and receives a form-field translator
 * factory and a mediator through its constructor. It stores both in read-only fields, set once,
 * for the class's members to use.
 */
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using WelroMex.Domain.Pages.Indexing;
using WelroMex.MVC.Forms.Fields.Translators;
using MediatR;

namespace WelroMex.Pages.RIA.Commands
{
    partial class ProcessActionFactory : IProcessActionFactory
    {
        readonly MvcFormFieldCollectionProxy.Factory _mvcTranslator;
        readonly IMediator _mediator;

        public ProcessActionFactory(MvcFormFieldCollectionProxy.Factory mvcTranslator, IMediator mediator)
        {
            _mvcTranslator = mvcTranslator;
            _mediator = mediator;
        }
    }
}
