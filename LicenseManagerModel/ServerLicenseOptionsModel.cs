namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// The options of a license server's licenses. The feature options are kept in
    /// LicenseServerConfiguration.xml per host, the product options in
    /// ZaldelinLicenseServerConfiguration.xml per "HOST(SERVICE)":
    /// &lt;Server Name="KEY"&gt; with one element per option row.
    /// </summary>
    public class ServerLicenseOptionsModel : IDisposable
    {
        #region Constants

        /// <summary>The data file of the feature options.</summary>
        internal const string FeatureOptionsFile = "LicenseServerConfiguration.xml";

        /// <summary>The data file of the product options.</summary>
        internal const string ProductOptionsFile = "ZaldelinLicenseServerConfiguration.xml";

        /// <summary>The entity type an option row starts with.</summary>
        private const string UserEntity = "USER";

        #endregion

        #region Public Methods

        /// <summary>
        /// Gives the feature options of a license server: those kept for it, and an empty row for
        /// each feature of the license that has none yet.
        /// </summary>
        /// <param name="machineName">The license server's host name.</param>
        /// <param name="license">The license whose options are edited.</param>
        /// <returns>The option rows.</returns>
        public IEnumerable<LicenseServerConfigurationNode> CreateServerLicenseOptions(string machineName, LicenseNode license)
        {
            ObservableCollection<LicenseServerConfigurationNode> options = new ObservableCollection<LicenseServerConfigurationNode>(ReadOptions<LicenseServerConfigurationNode>(FeatureOptionsFile, machineName.ToUpperInvariant()));
            foreach (string feature in FeatureNames(license).Where(name => !options.Any(a => string.Equals(a.FeatureName, name, StringComparison.OrdinalIgnoreCase))))
            {
                options.Add(new LicenseServerConfigurationNode { FeatureName = feature, EntityType = UserEntity });
            }

            return options;
        }

        /// <summary>
        /// Gives the product options of a license server: those kept for it, and an empty row for
        /// each product (feature) of the license that has none yet.
        /// </summary>
        /// <param name="machineName">The license server's host name.</param>
        /// <param name="serviceName">The license server's service name.</param>
        /// <param name="license">The license whose options are edited.</param>
        /// <returns>The product rows.</returns>
        public IEnumerable<SimsciLicenseProductNode> CreateServerLicenseProductNodeDetails(string machineName, string serviceName, LicenseNode license)
        {
            string key = LicenseManagerUtility.FetchTheMachineName(new Machine { MachineName = machineName, NodeType = MachineOrLicenseType.Server, ServiceName = serviceName });
            ObservableCollection<SimsciLicenseProductNode> products = new ObservableCollection<SimsciLicenseProductNode>(ReadOptions<SimsciLicenseProductNode>(ProductOptionsFile, key));
            foreach (string feature in FeatureNames(license).Where(name => !products.Any(a => string.Equals(a.ProductCode, name, StringComparison.OrdinalIgnoreCase))))
            {
                products.Add(new SimsciLicenseProductNode { ProductCode = feature, MemberType = UserEntity });
            }

            return products;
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
        /// Reads the option rows kept for a server.
        /// </summary>
        /// <typeparam name="T">The row type.</typeparam>
        /// <param name="fileName">The data file.</param>
        /// <param name="key">The server's key.</param>
        /// <returns>The rows.</returns>
        internal static List<T> ReadOptions<T>(string fileName, string key)
        {
            return DataFile.Load(fileName, Path.GetFileNameWithoutExtension(fileName)).Root.Elements("Server")
                .Where(a => (string)a.Attribute("Name") == key).Elements().Select(DataFile.FromElement<T>).ToList();
        }

        /// <summary>
        /// Replaces the option rows kept for a server.
        /// </summary>
        /// <typeparam name="T">The row type.</typeparam>
        /// <param name="fileName">The data file.</param>
        /// <param name="key">The server's key.</param>
        /// <param name="rows">The rows.</param>
        internal static void WriteOptions<T>(string fileName, string key, IEnumerable<T> rows)
        {
            XDocument document = DataFile.Load(fileName, Path.GetFileNameWithoutExtension(fileName));
            document.Root.Elements("Server").Where(a => (string)a.Attribute("Name") == key).Remove();
            document.Root.Add(new XElement("Server", new XAttribute("Name", key), rows.Select(DataFile.ToElement)));
            DataFile.Save(fileName, document);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives the distinct feature names of a license.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>The feature names.</returns>
        private static IEnumerable<string> FeatureNames(LicenseNode license)
        {
            return (license.FeaturesList ?? new List<Feature>()).Select(a => a.FeatureName).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        #endregion
    }
}
