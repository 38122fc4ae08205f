/*
 * Keeps a static list of name and license pairs, loaded once from the license file. On load, each
 * pair's license must match ComputeHash of its name. Serial checks hash the name and look for that
 * hash in the list. Accepted names are a demo entry, the root entry, the plain serial, and the
 * serial with "+P", which also grants wave processing. An empty list counts as demo. AddLicense
 * and RemoveLicense change the list and rewrite the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using System.IO;
using FileHelpers;
using System.Globalization;
using Calsatra.Common;

namespace Calsatra.SeaShow.GUI
{
    static class LicenseChecker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LicenseChecker));

        /// <summary>
        /// Stays null until the first IsValid call loads the file, so Licenses and RemoveLicense
        /// see null before then.
        /// </summary>
        private static List<LicenseKeyPair> licenseKeys = null;

        public static bool CheckSerial(string serialId)
        {
            // Either the plain serial or its "+P" form unlocks the instrument.
            if (IsDemo() || HasRootLisence() || IsValid(serialId) || IsValid(serialId + "+P"))
            {
                return true;
            }
            return false;
        }

        public static bool HasWaveProcessingLicense(string serialId)
        {
            // Wave processing needs the "+P" form; the plain serial alone is not enough.
            if (IsDemo() || HasRootLisence() || IsValid(serialId + "+P"))
            {
                return true;
            }
            return false;
        }

        public static void GenerateKey(string serialId, bool includeWaves, out string licenseName, out string licenseKey)
        {
            if (includeWaves)
            {
                licenseName = serialId + "+P";
            }
            else {
                licenseName = serialId;
            }

            // The key is the hash of the stored name, so a "+P" key differs from the plain one.
            licenseKey = ComputeHash(licenseName);
        }

        public static bool IsValid(string serial)
        {
            LoadLicenseKeys(PathManager.LicenseFilePath);

            var lisence = ComputeHash(serial);
            if (licenseKeys.Find(x => x.License == lisence) != null)
            {
                return true;
            }
            return false;
        }

        public static IEnumerable<LicenseKeyPair> Licenses
        {
            get { return licenseKeys; }
        }

        public static bool HasRootLisence()
        {
            return IsValid("GODMODE");
        }

        public static bool IsDemo()
        {
            // IsValid runs first and loads the list, so Count is not read on a null list; no
            // entries at all also means demo.
            return IsValid("DEMO") || licenseKeys.Count == 0;
        }

        /// <summary>
        /// Upper-cases the text, reverses its characters, hashes the ASCII bytes with MD5, and
        /// returns upper-case hex. Serials therefore match regardless of case, but a license must
        /// be given in upper case to pass the ordinal comparison.
        /// </summary>
        private static string ComputeHash(string tohash)
        {
            tohash = tohash.ToUpper(CultureInfo.InvariantCulture);

            var md5 = new MD5CryptoServiceProvider();

            var reversed = new string(tohash.Reverse().ToArray());

            var inputBytes = Encoding.ASCII.GetBytes(reversed);

            var hash = md5.ComputeHash(inputBytes);

            var result = hash.ToHexString().ToUpper(CultureInfo.InvariantCulture);

            return result;
        }

        public static bool IsValidPair(string serial, string license)
        {
            return (ComputeHash(serial) == license);
        }

        public static bool AddLicense(string serial, string license)
        {
            // A pair whose name already has a stored license is refused, so duplicates are not
            // added.
            if (IsValidPair(serial, license))
            {
                if (IsValid(serial))
                {
                    return false;
                }

                licenseKeys.Add(new LicenseKeyPair(serial, license));
                
                SaveLicenseKeys(PathManager.LicenseFilePath);

                return true;
            }
            return false;
        }

        public static bool RemoveLicense(string license)
        {
            var p = licenseKeys.Find(x => x.License == license);
            if (p != null)
            {
                licenseKeys.Remove(p);
                SaveLicenseKeys(PathManager.LicenseFilePath);
                return true;
            }
            return false;
        }

        private static void SaveLicenseKeys(string fileName)
        {
            FileHelperEngine<LicenseKeyPair> engine = new FileHelperEngine<LicenseKeyPair>();
            engine.WriteFile(fileName, licenseKeys);
        }

        /// <summary>
        /// Reads pairs from text in the file format without checking them against the hash.
        /// </summary>
        public static LicenseKeyPair[] Parse(string licenses)
        {
            FileHelperEngine<LicenseKeyPair> engine = new FileHelperEngine<LicenseKeyPair>();
            return engine.ReadString(licenses);
        }

        private static void LoadLicenseKeys(string fileName)
        {
            if (licenseKeys != null)
                return;

            licenseKeys = new List<LicenseKeyPair>();
            // A missing file is created from the empty list, so later loads find it.
            if (File.Exists(fileName))
            {
                FileHelperEngine<LicenseKeyPair> engine = new FileHelperEngine<LicenseKeyPair>();
                LicenseKeyPair[] licenses = engine.ReadFile(fileName);
                foreach (LicenseKeyPair license in licenses)
                {
                    // Entries whose license does not match their name's hash are left out and
                    // logged.
                    if (IsValidPair(license.Name, license.License))
                    {
                        licenseKeys.Add(new LicenseKeyPair(license.Name, license.License));
                    }
                    else
                    {
                        log.WarnFormat("Invalid entry in lisence file : {0}", license.Name);
                    }
                }
            }
            else
            {
                SaveLicenseKeys(fileName);
            }
        }
    }
}
