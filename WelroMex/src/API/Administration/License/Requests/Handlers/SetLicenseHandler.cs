/*
 * Accepts an uploaded license file, installs it as the application's license and pushes the new
 * license to the capture, indexing and forms pools. The upload is first saved under a temporary
 * name and loaded into the license manager. Only after that load returns is it moved over
 * license.xml, and the pool updates then run one after another with the loaded license. The
 * handler returns false when the single file is empty or its name lacks ".xml", and throws a 400
 * when the request holds anything other than exactly one file.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Capture;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Licensing;
using MediatR;
using IoFile = System.IO.File;

namespace WelroMex.API.Administration.License.Requests.Handlers
{
    public static class SetLicenseHandler
    {
        public class Handler : IRequestHandler<SetLicenseRequest, bool>
        {
            private readonly HttpRequestBase _request;
            private readonly IPathResolverHelper _pathResolverHelper;
            private readonly ILicenseManager _licenseManager;
            private readonly ICaptureFacade _captureFacade;
            private readonly PriraTor.WebApps.Indexing.Throughput.IPoolUpdater _indexingPoolUpdater;
            private readonly PriraTor.WebApps.Forms.Throughput.IPoolUpdater _formsPoolUpdater;

            public Handler(HttpRequestBase request, IPathResolverHelper pathResolverHelper, ILicenseManager licenseManager, ICaptureFacade captureFacade, PriraTor.WebApps.Indexing.Throughput.IPoolUpdater indexingPoolUpdater, PriraTor.WebApps.Forms.Throughput.IPoolUpdater formsPoolUpdater)
            {
                _request = request;
                _pathResolverHelper = pathResolverHelper;
                _licenseManager = licenseManager;
                _captureFacade = captureFacade;
                _indexingPoolUpdater = indexingPoolUpdater;
                _formsPoolUpdater = formsPoolUpdater;
            }

            public async Task<bool> Handle(SetLicenseRequest request, CancellationToken cancellationToken)
            {
                if (_request.Files.Count != 1)
                {
                    throw new HttpException(400, "Too many/few files being uploaded");
                }

                var file = _request.Files.Get(0);
                if (file == null)
                {
                    throw new HttpException(400, "Too many/few files being uploaded");
                }

                // The name test is a case-insensitive substring match, so "LICENSE.XML" and
                // "license.xml.bak" both pass. An empty file or any other name returns false
                // without touching disk.
                if (file != null && file.ContentLength > 0 && file.FileName.ToLower().Contains(".xml"))
                {
                    var uploadPath = _pathResolverHelper.Resolve("~/App_Data/uploadedlicense.xml");
                    file.SaveAs(uploadPath);

                    // The stream is disposed before the move below, so the file is no longer held
                    // open when it is renamed. If Load throws, the exception leaves the handler
                    // here and license.xml stays as it was.
                    using (var uploadedFile = new System.IO.FileStream(uploadPath, System.IO.FileMode.Open))
                    {
                        _licenseManager.Load(uploadedFile);
                    }

                    var licensePath = _pathResolverHelper.Resolve("~/App_Data/license.xml");
                    // File.Move throws when the target already exists, so the old license is
                    // deleted first.
                    if (IoFile.Exists(licensePath))
                    {
                        IoFile.Delete(licensePath);
                    }
                    IoFile.Move(uploadPath, licensePath);

                    // Each pool update is awaited before the next starts, and all of them use the
                    // license just loaded.
                    await _captureFacade.UpdatePools(_licenseManager.License, cancellationToken);
                    await _indexingPoolUpdater.Update(_licenseManager.License, cancellationToken);
                    await _formsPoolUpdater.Update(_licenseManager.License, cancellationToken);
                    
                    return true;
                }

                return false;
            }
        }
    }
}
