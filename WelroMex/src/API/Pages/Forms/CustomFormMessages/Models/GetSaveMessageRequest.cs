/*
 * Request for a page's rendered save message: PageId picks the template, SaveToken builds the
 * continue link, and SaveId finds the stored form that supplies template metadata.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class GetSaveMessageRequest : IRequest<GetSaveMessageResponse>
    {
        public string PageId { get; }

        public string SaveToken { get; }

        public Guid SaveId { get; }

        public GetSaveMessageRequest(string pageId, string token, Guid saveId)
        {
            PageId = pageId;
            SaveToken = token;
            SaveId = saveId;
        }
    }
}
