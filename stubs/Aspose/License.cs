// Stand-in for the licence classes of the Aspose.* libraries, which need a paid licence and are not used:
// SetLicense never accepts a licence, so code that asks for one stops there, as it would without the
// vendor's licence file.
using System.IO;

namespace Aspose
{
    public abstract class LicenseBase
    {
        /// <summary>
        /// Looks the licence up among the embedded resources of the calling program when set.
        /// </summary>
        public bool Embedded { get; set; }

        public void SetLicense(Stream stream) => refuse();

        public void SetLicense(string licenseName) => refuse();

        private void refuse()
        {
            throw new InvalidDataException($"{GetType().FullName}: no licence is accepted by this stand-in");
        }
    }
}

namespace Aspose.BarCode { public class License : LicenseBase { } }
namespace Aspose.Cells { public class License : LicenseBase { } }
namespace Aspose.Words { public class License : LicenseBase { } }
namespace Aspose.Email { public class License : LicenseBase { } }
namespace Aspose.Slides { public class License : LicenseBase { } }
namespace Aspose.Pdf { public class License : LicenseBase { } }
