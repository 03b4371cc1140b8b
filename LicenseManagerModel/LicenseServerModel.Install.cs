namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// The installs of server and named-user licenses on a license server. The server's
    /// configuration (LicenseServerConfiguration.xml: feature option rows; ZaldelinLicenseServerConfiguration.xml:
    /// product rows), kept under Server Name="HOST" or "HOST(SERVICE)", follows its licenses.
    /// </summary>
    public partial class LicenseServerModel
    {
        #region Constants

        /// <summary>The files of the license servers' option rows, with their root elements.</summary>
        private static readonly Dictionary<string, string> ConfigurationFiles = new Dictionary<string, string>
        {
            { "LicenseServerConfiguration.xml", "LicenseServerConfiguration" },
            { "ZaldelinLicenseServerConfiguration.xml", "ZaldelinLicenseServerConfiguration" }
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Tells whether a license has named-user or device (USER_BASED / HOST_BASED) features,
        /// whose users or hosts the server's options must list.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>True for a named-user or device license.</returns>
        public static bool LicenseComponentNamedUserOrDevice(LicenseNode license)
        {
            return license != null && license.FeaturesList != null && license.FeaturesList.Any(a => a.Description != null
                && (a.Description.Contains("USER_BASED") || a.Description.Contains("HOST_BASED")));
        }

        /// <summary>
        /// Installs a server or named-user license on a license server.
        /// </summary>
        /// <param name="machine">The license server.</param>
        /// <param name="license">The license.</param>
        /// <param name="licenseFilePath">The license's file on this PC.</param>
        /// <param name="installType">Install, append or overwrite.</param>
        /// <param name="updateDataModel">True to record the assignment in the store.</param>
        /// <returns>Empty on success, else the error text.</returns>
        public string InstallServerLicenseFiles(Machine machine, LicenseNode license, string licenseFilePath, LicenseInstallType installType, bool updateDataModel)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, license))
            {
                return "InstallServerLicenseFiles failed. Inputs are empty.";
            }

            return InstallLicenseModel.InstallLicenseFile(machine, license, licenseFilePath, installType, updateDataModel);
        }

        /// <summary>
        /// Drops from the server's configuration what only the uninstalled license needed.
        /// </summary>
        /// <param name="machine">The license server.</param>
        /// <param name="license">The uninstalled license.</param>
        public void UpdateLicenseServerConfigOnUninstallSingleLicense(Machine machine, LicenseNode license)
        {
            if (!LicenseManagerUtility.CheckNotNull(machine, license))
            {
                return;
            }

            string machineKey = LicenseManagerUtility.FetchTheMachineName(machine);
            UpdateServerConfiguration(machine, ManageDataModel.ReadLicenses().Where(a => a.MachinesList.Contains(machineKey) && !ManageDataModel.IsSameLicense(a, license)));
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Keeps the server's option and product rows of the features its licenses still hold; a
        /// server left with no license loses its configuration.
        /// </summary>
        /// <param name="machine">The license server.</param>
        /// <param name="licenses">The licenses the server keeps.</param>
        internal static void UpdateServerConfiguration(Machine machine, IEnumerable<LicenseNode> licenses)
        {
            string[] machineKeys = { LicenseManagerUtility.FetchTheMachineName(machine), machine.MachineName.ToUpperInvariant() };
            List<string> features = licenses.Where(a => a.FeaturesList != null).SelectMany(a => a.FeaturesList).Select(a => a.FeatureName).ToList();
            foreach (KeyValuePair<string, string> configurationFile in ConfigurationFiles)
            {
                XDocument document = DataFile.Load(configurationFile.Key, configurationFile.Value);
                List<XElement> entries = document.Root.Elements("Server").Where(a => machineKeys.Contains((string)a.Attribute("Name"), StringComparer.OrdinalIgnoreCase)).ToList();
                if (entries.Count == 0)
                {
                    continue;
                }

                if (features.Count == 0)
                {
                    entries.Remove();
                }
                else
                {
                    entries.Elements().Where(row =>
                    {
                        string feature = (string)row.Element("FeatureName") ?? (string)row.Element("ProductCode");
                        return feature != null && !features.Contains(feature);
                    }).Remove();
                }

                DataFile.Save(configurationFile.Key, document);
            }
        }

        #endregion
    }
}
