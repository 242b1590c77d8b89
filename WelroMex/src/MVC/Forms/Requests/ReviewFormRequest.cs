/*
 * A MediatR request that asks for a review by form id. Its response bundles page, session, review
 * and form models.
 */
using System;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Forms.Requests
{
    public class ReviewFormRequest : IRequest<ReviewFormResponse>
    {
        public Guid FormId { get; }

        public ReviewFormRequest(Guid formId)
        {
            FormId = formId;
        }
    }
    
    public class ReviewFormResponse
    {
        public PageModel Page { get; set; }
        public SessionModel Session { get; set; }
        public ReviewModel Review { get; set; }
        public FormModel Form { get; set; }
    }

    /// <summary>
    /// Has no members, so it carries no data.
    /// </summary>
    public class ReviewModel
    {
    }
}
