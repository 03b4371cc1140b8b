namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// The usage of the licenses on a license server.
    /// </summary>
    public partial class LicenseDataModel
    {
        #region Public Methods

        /// <summary>
        /// Asks the license server that a license is installed on for the licenses of its features
        /// in use, through lmutil lmstat.
        /// </summary>
        /// <param name="license">The license, as a row of the usage grid (MachineName is its server).</param>
        /// <param name="serverName">The license server's name, for the error text.</param>
        /// <param name="error">Gets why the usage could not be read; empty on success.</param>
        /// <returns>One entry for each license of the license's features in use.</returns>
        public ObservableCollection<LicenseServerUsage> FetchLicenseServerUsage2(LicenseNode license, string serverName, ref string error)
        {
            ObservableCollection<LicenseServerUsage> usage = new ObservableCollection<LicenseServerUsage>();
            Machine server = ManageDataModel.ReadMachines().FirstOrDefault(a => a.NodeType == MachineOrLicenseType.Server && license.MachinesList != null
                && license.MachinesList.Contains(LicenseManagerUtility.FetchTheMachineName(a)) && (string.IsNullOrEmpty(license.MachineName) || string.Equals(a.MachineName, license.MachineName, StringComparison.OrdinalIgnoreCase)));
            if (server == null)
            {
                error = "The license is not installed on a license server.";
                return usage;
            }

            string output;
            int exitCode = LicenseServerModel.RunLmutil("lmstat -a -c \"" + server.LicenseFilePath + "\"", out output);
            MatchCollection features = Regex.Matches(output, @"^Users of (?<feature>[^:]+):\s+\(Total of \d+ licenses? issued;\s+Total of (?<inUse>\d+) licenses? in use\)", RegexOptions.Multiline);
            if (exitCode != 0 || features.Count == 0)
            {
                error = string.Format(CultureInfo.InvariantCulture, "Unable to read the usage from {0} on {1}. {2}", serverName, server.MachineName, output.Trim());
                return usage;
            }

            HashSet<string> licenseFeatures = new HashSet<string>((license.FeaturesList ?? new List<Feature>()).Select(a => a.FeatureName), StringComparer.OrdinalIgnoreCase);
            foreach (Match feature in features.Cast<Match>().Where(a => licenseFeatures.Contains(a.Groups["feature"].Value)))
            {
                for (int inUse = int.Parse(feature.Groups["inUse"].Value, CultureInfo.InvariantCulture); inUse > 0; inUse--)
                {
                    usage.Add(new LicenseServerUsage { FeatureName = feature.Groups["feature"].Value });
                }
            }

            error = string.Empty;
            return usage;
        }

        #endregion
    }
}
