namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The plain text form of a license file (see the README). A file holds one or more license
    /// blocks; a block is a few "# Key: value" header lines followed by one FlexLM-style line per
    /// feature: INCREMENT name vendor version expiry count [KEY=value ...], where a line that ends
    /// with "\" goes on in the next line.
    /// </summary>
    internal static class LicenseFile
    {
        #region Internal Methods

        /// <summary>
        /// Reads the license blocks of a file.
        /// </summary>
        /// <param name="path">The file.</param>
        /// <returns>The licenses, in file order; none when the file holds no license block.</returns>
        internal static List<LicenseNode> Read(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// Reads the license blocks of a text.
        /// </summary>
        /// <param name="text">The text of a license file.</param>
        /// <returns>The licenses, in text order; none when the text holds no license block.</returns>
        internal static List<LicenseNode> Parse(string text)
        {
            List<LicenseNode> licenses = new List<LicenseNode>();
            Dictionary<string, string> headers = null;
            List<Feature> features = null;
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int index = 0; index < lines.Length; index++)
            {
                string line = lines[index].Trim();
                if (line.StartsWith("#", StringComparison.Ordinal) && line.Contains(":"))
                {
                    if (headers == null || features.Count > 0)
                    {
                        AddLicense(licenses, headers, features);
                        headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        features = new List<Feature>();
                    }

                    int colon = line.IndexOf(':');
                    headers[line.Substring(1, colon - 1).Trim()] = line.Substring(colon + 1).Trim();
                }
                else if (headers != null && (line.StartsWith("INCREMENT ", StringComparison.Ordinal) || line.StartsWith("FEATURE ", StringComparison.Ordinal)))
                {
                    string description = lines[index].TrimEnd();
                    while (description.EndsWith("\\", StringComparison.Ordinal) && index + 1 < lines.Length)
                    {
                        description = description + "\n" + lines[++index].TrimEnd();
                    }

                    features.Add(ParseFeature(description));
                }
            }

            AddLicense(licenses, headers, features);
            return licenses;
        }

        /// <summary>
        /// Writes licenses as the text of a license file.
        /// </summary>
        /// <param name="licenses">The licenses.</param>
        /// <returns>The text.</returns>
        internal static string Format(IEnumerable<LicenseNode> licenses)
        {
            StringBuilder text = new StringBuilder();
            foreach (LicenseNode license in licenses)
            {
                text.AppendLine("# Component: " + license.ComponentName);
                text.AppendLine("# SerialNumber: " + license.SerialNumber);
                AppendHeader(text, "PartNumber", license.PartNumber);
                AppendHeader(text, "Company", license.CompanyName);
                text.AppendLine("# LicenseType: " + TypeName(license.LicenseType));
                AppendHeader(text, "ServerName", license.ServerName);
                AppendHeader(text, "ServerVersion", license.LicenseServerVersion);
                text.AppendLine("# UpgradeIndex: " + license.UpgradeIndex.ToString(CultureInfo.InvariantCulture));
                foreach (Feature feature in license.FeaturesList ?? new List<Feature>())
                {
                    text.AppendLine(feature.Description.Replace("\n", Environment.NewLine));
                }

                text.AppendLine();
            }

            return text.ToString();
        }

        /// <summary>
        /// Tells whether an expiry date has passed; "permanent" or no date never expires.
        /// </summary>
        /// <param name="expiryDate">The expiry date as the file gives it, e.g. 31-dec-2030.</param>
        /// <returns>True when the date is before today.</returns>
        internal static bool IsExpired(string expiryDate)
        {
            DateTime date;
            return ParseDate(expiryDate, out date) && date < DateTime.Today;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a license from its headers and features and adds it.
        /// </summary>
        /// <param name="licenses">The licenses read so far.</param>
        /// <param name="headers">The header values of the block.</param>
        /// <param name="features">The features of the block.</param>
        private static void AddLicense(List<LicenseNode> licenses, Dictionary<string, string> headers, List<Feature> features)
        {
            if (headers == null || features.Count == 0 || !headers.ContainsKey("SerialNumber"))
            {
                return;
            }

            string serialNumber = Header(headers, "SerialNumber");
            MachineOrLicenseType licenseType;
            if (!Enum.TryParse(Header(headers, "LicenseType"), true, out licenseType))
            {
                licenseType = MachineOrLicenseType.Local;
            }

            int upgradeIndex;
            string index = headers.ContainsKey("UpgradeIndex") ? Header(headers, "UpgradeIndex") : serialNumber.Contains("-") ? serialNumber.Substring(serialNumber.IndexOf('-') + 1) : "0";
            int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out upgradeIndex);

            LicenseNode license = new LicenseNode
            {
                ComponentName = Header(headers, "Component"),
                SerialNumber = serialNumber,
                OriginalSerialNo = serialNumber.Split('-')[0],
                PartNumber = Header(headers, "PartNumber"),
                CompanyName = Header(headers, "Company"),
                LicenseType = licenseType,
                LicenseNodeType = licenseType == MachineOrLicenseType.Server || licenseType == MachineOrLicenseType.NamedUserLicense ? "Server" : "Local",
                ServerName = Header(headers, "ServerName"),
                LicenseServerVersion = Header(headers, "ServerVersion"),
                UpgradeIndex = upgradeIndex,
                GroupName = ManageDataModel.DefaultGroup,
                FeaturesList = features,
                FeatureName = features[0].FeatureName,
                ExpiryDate = EarliestExpiry(features)
            };
            license.IsExpired = IsExpired(license.ExpiryDate);
            licenses.Add(license);
        }

        /// <summary>
        /// Reads one feature line: INCREMENT name vendor version expiry count [KEY=value ...].
        /// </summary>
        /// <param name="description">The feature line, with its continuation lines.</param>
        /// <returns>The feature.</returns>
        private static Feature ParseFeature(string description)
        {
            string flat = description.Replace("\\\n", " ");
            string[] words = flat.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            Feature feature = new Feature
            {
                Description = description,
                FeatureName = words.Length > 1 ? words[1] : string.Empty,
                FeatureVersion = words.Length > 3 ? words[3] : string.Empty,
                ExpiryDate = words.Length > 4 ? words[4] : string.Empty,
                Count = words.Length > 5 ? words[5] : string.Empty
            };
            int vendorString = flat.IndexOf("VENDOR_STRING=\"", StringComparison.Ordinal);
            if (vendorString >= 0)
            {
                int start = vendorString + "VENDOR_STRING=\"".Length;
                int end = flat.IndexOf('"', start);
                feature.VendorString = end < 0 ? flat.Substring(start) : flat.Substring(start, end - start);
            }

            return feature;
        }

        /// <summary>
        /// Gives the earliest expiry date of the features; "permanent" when none expires.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <returns>The expiry date as the file gives it.</returns>
        private static string EarliestExpiry(IEnumerable<Feature> features)
        {
            DateTime date;
            return features.Where(a => ParseDate(a.ExpiryDate, out date)).OrderBy(a => { ParseDate(a.ExpiryDate, out date); return date; })
                .Select(a => a.ExpiryDate).FirstOrDefault() ?? "permanent";
        }

        /// <summary>
        /// Reads a FlexLM date such as 31-dec-2030.
        /// </summary>
        /// <param name="text">The date text.</param>
        /// <param name="date">The date.</param>
        /// <returns>False for "permanent", no date or an unreadable date.</returns>
        private static bool ParseDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text ?? string.Empty, "d-MMM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// Gives a header value, or an empty string when the block does not have it.
        /// </summary>
        /// <param name="headers">The header values of the block.</param>
        /// <param name="key">The header key.</param>
        /// <returns>The value.</returns>
        private static string Header(Dictionary<string, string> headers, string key)
        {
            string value;
            return headers.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// Writes a header line when it has a value.
        /// </summary>
        /// <param name="text">The text written so far.</param>
        /// <param name="key">The header key.</param>
        /// <param name="value">The header value.</param>
        private static void AppendHeader(StringBuilder text, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                text.AppendLine("# " + key + ": " + value);
            }
        }

        /// <summary>
        /// Gives the name a license type is written under.
        /// </summary>
        /// <param name="licenseType">The license type.</param>
        /// <returns>Local, Server, NamedUserLicense, Component, Watchdog or the type's name.</returns>
        private static string TypeName(MachineOrLicenseType licenseType)
        {
            switch (licenseType)
            {
                case MachineOrLicenseType.Local:
                    return "Local";
                case MachineOrLicenseType.Server:
                    return "Server";
                case MachineOrLicenseType.NamedUserLicense:
                    return "NamedUserLicense";
                default:
                    return licenseType.ToString();
            }
        }

        #endregion
    }
}
