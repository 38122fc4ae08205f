using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Common.Logging;

namespace Calsatra.Windows.Common
{
    /// <summary>
    /// Checks the update file at a URL for newer software or firmware. The file holds one line per product,
    /// "product;family;version;url" ('#' starts a comment): software lines leave the family empty; firmware lines name
    /// the instrument (type or name) and the firmware family, the first digit of the major version (2 standard, 7 ice).
    /// The url is the download location, or a mailto: request where the firmware is sent on request.
    /// </summary>
    public class UpdateChecker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UpdateChecker));

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly string updateFileUrl;

        private string url;

        public UpdateChecker(string updateFileUrl)
        {
            this.updateFileUrl = updateFileUrl;
        }

        /// <summary>
        /// Software: a text saying whether a newer version than <paramref name="version"/> exists. Throws when the file
        /// cannot be read: the caller logs it and, when the user asked, shows the error.
        /// </summary>
        public string CheckForUpdates(string version, string product, string productName)
        {
            url = null;
            var entries = Load(true);

            var entry = entries.FirstOrDefault(x => Matches(x, product, ""));
            if (entry == null)
            {
                return "No update information was found for " + productName + ".";
            }
            if (ParseVersion(entry.Version) > ParseVersion(version))
            {
                url = entry.Url;
                return "A new version of " + productName + " is available: " + entry.Version + ".\r\nThe installed version is " + version + ".";
            }
            return productName + " is up to date (version " + version + ").";
        }

        /// <summary>Firmware: a text saying whether a newer firmware than fwMajor.fwMinor exists for the instrument, null if the file could not be read (Connect runs it without a try).</summary>
        public string CheckForUpdates(string instrument, string boardFw, string fwMajor, string fwMinor)
        {
            url = null;
            var entries = Load();
            if (entries == null)
            {
                return null;
            }

            string current = fwMajor + "." + fwMinor;
            string family = string.IsNullOrEmpty(fwMajor) ? "" : fwMajor.Substring(0, 1);
            var entry = entries.FirstOrDefault(x => Matches(x, instrument, family));
            if (entry == null)
            {
                return "No firmware information was found for " + instrument + ".";
            }
            if (ParseVersion(entry.Version) > ParseVersion(current))
            {
                url = entry.Url;
                return "A new firmware version for " + instrument + " is available: " + entry.Version + ".";
            }
            return "The " + instrument + " firmware is up to date (version " + current + ").";
        }

        /// <summary>The download (or mailto:) location found by the last CheckForUpdates, null if there is nothing newer.</summary>
        public string GetUrl()
        {
            return url;
        }

        /// <summary>The download location of a product, null if the file could not be read or does not name it.</summary>
        public string GetUrl(string product)
        {
            var entries = Load();
            return entries?.FirstOrDefault(x => string.Equals(x.Product, product, StringComparison.OrdinalIgnoreCase))?.Url;
        }

        private static bool Matches(Entry entry, string product, string family)
        {
            return string.Equals(entry.Product, product, StringComparison.OrdinalIgnoreCase) && entry.Family == family;
        }

        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse(text, out version) ? version : new Version(0, 0);
        }

        private List<Entry> Load(bool throwOnError = false)
        {
            string text;
            try
            {
                using (var client = new HttpClient { Timeout = Timeout })
                {
                    text = client.GetStringAsync(updateFileUrl).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to read the update file " + updateFileUrl, ex);
                if (throwOnError)
                {
                    throw;
                }
                return null;
            }

            var entries = new List<Entry>();
            foreach (var line in text.Split('\n').Select(x => x.Trim()))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                var fields = line.Split(new[] { ';' }, 4);
                if (fields.Length < 4)
                {
                    log.Warn("Ignoring malformed update line: " + line);
                    continue;
                }
                entries.Add(new Entry { Product = fields[0].Trim(), Family = fields[1].Trim(), Version = fields[2].Trim(), Url = fields[3].Trim() });
            }
            return entries;
        }

        private class Entry
        {
            public string Product;
            public string Family;
            public string Version;
            public string Url;
        }
    }
}
