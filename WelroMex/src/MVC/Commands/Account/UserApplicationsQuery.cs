/*
 * Builds the view of the current user's application key. The handler takes the first key from the
 * key service whose User equals the principal's identity name, turns that key's id into a QR image
 * through the barcode service, and builds the create and delete links with the URL helper. When no
 * key matches, Key and DeleteTokenUrl stay null, while CreateTokenUrl is still set so a key can be
 * made.
 */
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using MediatR;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.MVC.Models.Account;
using IBarcodeService = WelroMex.New_Business.Services.IBarcodeService;
using WelroMex.New_Business.Services.Barcode;

namespace WelroMex.MVC.Commands.Account
{
    /// <summary>
    /// The current user's application key (a user holds at most one), with its QR code and the
    /// links that create a new key or delete this one.
    /// </summary>
    public class UserApplicationsQuery : IRequest<UserApplicationsModel>
    {
    }

    internal class UserApplicationsQueryHandler : IRequestHandler<UserApplicationsQuery, UserApplicationsModel>
    {
        private readonly IApplicationKeyManagerService _keyService;
        private readonly IBarcodeService _barcodeService;
        private readonly IPrincipal _user;
        private readonly UrlHelper _url;

        public UserApplicationsQueryHandler(IApplicationKeyManagerService keyService, IBarcodeService barcodeService, IPrincipal user, UrlHelper url)
        {
            _keyService = keyService;
            _barcodeService = barcodeService;
            _user = user;
            _url = url;
        }

        public Task<UserApplicationsModel> Handle(UserApplicationsQuery request, CancellationToken cancellationToken)
        {
            // Keys are matched by exact identity name, and only the first match is shown, even if
            // the service holds several keys under the same name.
            var key = _keyService.GetKeys().FirstOrDefault(k => k.User == _user.Identity.Name);

            return Task.FromResult(new UserApplicationsModel
            {
                Key = key == null ? null : new ApplicationKeyModel {Id = key.Id, Name = key.Name, Barcode = barcode(key.Id)},
                CreateTokenUrl = _url.Action("CreateToken", "Account"),
                DeleteTokenUrl = key == null ? null : _url.Action("DeleteToken", "Account", new {key = key.Id})
            });
        }

        /// <summary>
        /// Returns the QR image of the key id as a byte array; the image stream and the buffer are
        /// both disposed once the array is taken.
        /// </summary>
        private byte[] barcode(string keyId)
        {
            using (var image = _barcodeService.Create(new QRConfiguration(keyId)))
            using (var bytes = new MemoryStream())
            {
                // The stream is rewound before copying, because CopyTo starts from the current
                // position; a stream left at its end would copy nothing and give an empty array.
                image.Position = 0;
                image.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
