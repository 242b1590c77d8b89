/*
 * Keeps the injected scan drivers and finds one by Id, or hands out the whole set as given.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.New_Core.Types.Internal;

namespace WelroMex.New_Business.Repositories.Scanner
{
    public class ScannerDriverRepository //All scanners should be registered/their drivers here.
    {
        private readonly IEnumerable<ScanDriver> _drivers;

        public ScannerDriverRepository(IEnumerable<ScanDriver> drivers)
        {
            _drivers = drivers;
        }
        
        public ScanDriver GetDriver(string typeId)
        {
            //Find driver defintion with this id
            try
            {
                // First throws when nothing matches, and the catch below turns that, or any other
                // exception such as one from a null collection, into a null result that callers
                // must check.
                return _drivers.First(d => d.Id == typeId);
            }
            catch
            {
                return null;
            }
        }

        public IEnumerable<ScanDriver> GetDrivers() => _drivers;
    }
}
