/*
 * Prepares everything an upload page needs before any files are added: page id and name, optional
 * size, type and count restrictions, a new upload session, metadata field models and their Vue
 * field entries. Each call opens a fresh session, so every load of the page starts a new one. The
 * metadata fields are built under a filter context that carries the current user.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Upload;
using PriraTor.WebApps.App.Upload;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.SDK.FileManagement.Bundle;
using WelroMex.Fields.IMF;
using WelroMex.MVC.Shared.Fields;
using PriraTor.WebApps.Util;
using PriraTor.WebApps.Util.Filter;
using MediatR;
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class GetUploadFilesRequestHandler : IRequestHandler<GetUploadFilesRequest, WelroMex.Models.FUA.MainUploadModel>
    {
        private readonly IPageManagementService _pageManagement;
        private readonly ItemMetadataFieldFactory _imfFactory;
        private readonly IPrincipal _user;
        private readonly WelroMex.MVC.Forms.Fields.Vue.VueHelper _vueHelper;
        private readonly IUploadService _uploadService;

        public GetUploadFilesRequestHandler(IPageManagementService pageManagement, ItemMetadataFieldFactory imfFactory, IPrincipal user, WelroMex.MVC.Forms.Fields.Vue.VueHelper vueHelper,
            IUploadService uploadService)
        {
            _pageManagement = pageManagement;
            _imfFactory = imfFactory;
            _user = user;
            _vueHelper = vueHelper;
            _uploadService = uploadService;
        }

        public async Task<WelroMex.Models.FUA.MainUploadModel> Handle(GetUploadFilesRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request.PageId);

            guard(page);

            // Runs on every request. The returned id is the value that the session-based upload
            // requests carry as SessionId.
            var session = await getSession(page.Id);

            var filterContext = buildFilterContext();
            // Materialised once, so page.Fields is read a single time and the same list feeds both
            // the metadata factory and the Vue helper. Select keeps order, so imFields[i] belongs
            // to fields[i].
            var fields = page.Fields.ToList();
            var imFields = fields.Select(f => _imfFactory.Create(f, filterContext)).ToList();

            return new WelroMex.Models.FUA.MainUploadModel
            {
                Id = page.Id,
                Name = page.Name,
                Restrictions = (page.Restrictions != null) ?
                    new MVC.Pages.Upload.Models.UploadRestrictionsModel { Length = page.Restrictions.Length, Type = page.Restrictions.Type, Count = page.Restrictions.Count } : null,
                MetaDataFields = imFields,
                Session = session,
                VueFields = _vueHelper.AddFieldsToDictionary(fields, imFields)
            };
        }

        private void guard(IUploadPage page)
        {
            //no-op
        }

        private async Task<string> getSession(string pageId)
        {
            // Anonymous users get a random GUID as their user name, so no two anonymous sessions
            // share an owner name.
            string userName = _user.Identity.IsAuthenticated ? _user.Identity.Name : Guid.NewGuid().ToString("D");
            var session = await _uploadService.CreateSession(pageId, userName, true);
            return session.Id;
        }

        private IFilterContext buildFilterContext()
        {
            return new FilterContextBuilderFactory().Default().AddUser(_user).Build();
        }

        private IUploadPage getPage(string pageId)
        {
            return _pageManagement.GetPage<IUploadPage>(pageId);
        }
    }
}
