/*
 * One license file record: a name and its license, written on one space-delimited line with each
 * field in double quotes.
 */
using System.Security.Cryptography;
using FileHelpers;

namespace Calsatra.SeaShow.GUI
{
    [DelimitedRecord(" ")]
    public class LicenseKeyPair
    {
        /// <summary>
        /// The reading and writing engine maps these public fields, and the properties below wrap
        /// the same fields.
        /// </summary>
        [FieldQuoted('"')]
        public string name;
        [FieldQuoted('"')]
        public string license;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string License
        {
            get { return license; }
            set { license = value; }
        }

        public LicenseKeyPair()
        { 
        }

        public LicenseKeyPair(string name, string license)
        {
            Name = name;
            License = license;
        }
    }
}
