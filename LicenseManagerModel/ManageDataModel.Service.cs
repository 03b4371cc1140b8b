namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Globalization;
    using System.Net.Sockets;
    using System.Xml.Linq;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// The License Manager service of a master, as a client sees it.
    /// </summary>
    public partial class ManageDataModel
    {
        /// <summary>
        /// Tests whether the License Manager service of a master can be reached from this client:
        /// its port is the ServicePort setting of LicenseConfiguration.xml.
        /// </summary>
        /// <param name="machineName">The master's name.</param>
        /// <returns>True when the port is configured and the master answers on it.</returns>
        public bool TestService(string machineName)
        {
            XElement setting = DataFile.Load(ConfigurationFile, "Configuration").Root.Element("ServicePort");
            int port;
            if (setting == null || !int.TryParse(setting.Value, NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                return false;
            }

            using (TcpClient client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(machineName, port).Wait(TimeSpan.FromSeconds(5));
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }
    }
}
