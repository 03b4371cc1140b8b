namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// This PC as master or as a client of a master.
    /// </summary>
    public class MachineModel : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the last switch of this PC found an invalid license
        /// file (one that holds no license) in its license path.
        /// </summary>
        public static bool IsContainsInvalidlicense { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Turns this PC into the master: enters it with its license path, checks its licenses
        /// and keeps the mode.
        /// </summary>
        /// <returns>The message for the user.</returns>
        public string TurnAsMaster()
        {
            return TurnThisMachine(ConfigurationModeType.Master, "License Manager is configured as Master Node.");
        }

        /// <summary>
        /// Turns this PC into a client of a master: keeps the mode.
        /// </summary>
        public void TurnAsClient()
        {
            new ConfigurationModel().CreateModeRegistryEntry(ConfigurationModeType.Client.ToString());
        }

        /// <summary>
        /// Releases the model.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Enters this PC in the machines with its license path and installed products, marks it when a license file
        /// there is invalid, tells whether one of its licenses has expired, and keeps the mode.
        /// </summary>
        /// <param name="mode">The mode of this PC.</param>
        /// <param name="message">The message for the user.</param>
        /// <returns>The message.</returns>
        internal static string TurnThisMachine(ConfigurationModeType mode, string message)
        {
            using (SingleNodeModel singleNodeModel = new SingleNodeModel())
            {
                singleNodeModel.AddMachinesOnSingleNodeConfiguration(Environment.MachineName);
            }

            List<Machine> machines = ManageDataModel.ReadMachines();
            Machine thisMachine = machines.First(a => a.NodeType == MachineOrLicenseType.Machine && SingleNodeModel.IsThisMachine(a.MachineName));
            string path = thisMachine.LicenseFilePath;
            IEnumerable<string> files = Directory.Exists(path) ? Directory.GetFiles(path) : new[] { path };
            List<List<LicenseNode>> licenseFiles = files.Where(a => a.ToUpperInvariant().EndsWith(".LIC", StringComparison.Ordinal) && File.Exists(a)).Select(LicenseFile.Read).ToList();

            IsContainsInvalidlicense = licenseFiles.Any(a => a.Count == 0);
            ImportLicenseModel.IsContainsExpiredlicense = licenseFiles.Any(a => a.Any(license => license.IsExpired));
            thisMachine.HasInvalidLicense = IsContainsInvalidlicense;
            thisMachine.ProductsList = SingleNodeModel.FetchInstalledProducts();
            ManageDataModel.WriteMachines(machines);
            new ConfigurationModel().CreateModeRegistryEntry(mode.ToString());
            return message;
        }

        #endregion
    }
}
