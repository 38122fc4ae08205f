using Calsatra.Driver.AD2CP.DataModel;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Determins if license exists within a list of licenses
    /// </summary>
    public class LicenseChecker
    {
        /// <summary>
        /// Checks if an instrument has a particular license
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        public static bool HasLicense(IInstrument instrument, License license)
        {
            // A license item with Feature 0 covers every feature. It is checked only when no item
            // matches the requested feature exactly.
            if (!instrument.Licenses.Any(x => x.Feature == (short)license))
            {
                return instrument.Licenses.Any(x => x.Feature == 0);
            }
            return true;
        }
        /// <summary>
        /// Checks if a list of liceses has a particular license
        /// </summary>
        /// <param name="licenseItems"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        public static bool Include(List<LicenseItem> licenseItems, License license)
        {
            // This follows the same rule as HasLicense, with Feature 0 as a wildcard, but works on
            // a plain list.
            if (!licenseItems.Any(x => x.Feature == (short)license))
            {
                return licenseItems.Any(x => x.Feature == 0);
            }
            return true;
        }
        /// <summary>
        /// Returns a license item withina prticular license
        /// </summary>
        /// <param name="licenseItems"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        public static LicenseItem Get(List<LicenseItem> licenseItems, License license)
        {
            // Only an exact feature match counts here. A Feature 0 item is not returned, so the
            // result can be default even when Include is true.
            return licenseItems.FirstOrDefault(x => x.Feature == (short)license);
        }
    }
}
