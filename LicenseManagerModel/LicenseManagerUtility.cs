namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.IO;
    using System.Linq;
    using LicenseManagerEntity;
    #endregion

    /// <summary>
    /// Process-wide settings and the helpers that read machine names, serial numbers and
    /// component names out of keys and tree captions.
    /// </summary>
    public static class LicenseManagerUtility
    {
        #region Properties

        /// <summary>
        /// Gets or sets the data root: Data\ holds the data files and Inventory\ the license files.
        /// </summary>
        public static string ApplicationRunningPath { get; set; }

        /// <summary>
        /// Gets the folder of the data files.
        /// </summary>
        public static string DataPath
        {
            get
            {
                return Path.Combine(ApplicationRunningPath, "Data");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the configuration mode is a direct install from a
        /// folder: the first installable license is installed after an import.
        /// </summary>
        public static bool IsDirectInstall
        {
            get
            {
                return LicenseModel.ReadModeType() == ConfigurationModeType.DirectInstallFromFolder;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the master data folders under the data root and loads the data the model keeps.
        /// </summary>
        public static void BuildLicenseManagerMasterDataPath()
        {
            Directory.CreateDirectory(DataPath);
            Directory.CreateDirectory(Path.Combine(ApplicationRunningPath, "Inventory", "Unassigned"));
            ManageDataModel.Refresh();
        }

        /// <summary>
        /// Checks that every argument is set.
        /// </summary>
        /// <param name="values">The values to check.</param>
        /// <returns>True when no value is null.</returns>
        public static bool CheckNotNull(params object[] values)
        {
            return values != null && values.All(value => value != null);
        }

        /// <summary>
        /// Builds the key under which a machine appears in a license's machine list: "HOST", or
        /// "HOST(SERVICE)" for a server node.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <returns>The key; empty for no machine.</returns>
        public static string FetchTheMachineName(Machine machine)
        {
            if (machine == null || string.IsNullOrEmpty(machine.MachineName))
            {
                return string.Empty;
            }

            string name = machine.MachineName;
            if (machine.NodeType == MachineOrLicenseType.Server)
            {
                name = name + "(" + machine.ServiceName + ")";
            }

            return name;
        }

        /// <summary>
        /// Gives the folder that holds a machine's license path (its single .lic file or its
        /// license folder), as this PC sees it; the caller joins the path's own name to it.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <param name="licenseFilePath">The license path of the machine.</param>
        /// <returns>The folder; empty when no path is given.</returns>
        public static string FetchLicenseInstalledDirectoryPath(string machineName, string licenseFilePath)
        {
            if (string.IsNullOrEmpty(licenseFilePath))
            {
                return string.Empty;
            }

            return Path.GetDirectoryName(licenseFilePath);
        }

        /// <summary>
        /// Takes the bare serial number from a tree caption such as "123-1 (0)".
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <returns>The serial number.</returns>
        public static string FetchTheSerialNumberValue(string caption)
        {
            if (string.IsNullOrEmpty(caption))
            {
                return string.Empty;
            }

            int index = caption.IndexOf(" (", StringComparison.Ordinal);
            return (index < 0 ? caption : caption.Substring(0, index)).Trim();
        }

        /// <summary>
        /// Takes the component name from a tree caption such as "Client (2)"; a "(Server)" part is
        /// kept.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <returns>The component name.</returns>
        public static string FetchTheComponentName(string caption)
        {
            if (string.IsNullOrEmpty(caption))
            {
                return string.Empty;
            }

            string name = caption.Trim();
            int index = name.LastIndexOf(" (", StringComparison.Ordinal);
            while (index > 0 && !name.Substring(index).StartsWith(" (Server", StringComparison.Ordinal))
            {
                name = name.Substring(0, index).TrimEnd();
                index = name.LastIndexOf(" (", StringComparison.Ordinal);
            }

            return name;
        }

        #endregion
    }
}
