namespace LicenseManagerModel
{
    /// <summary>
    /// The configuration modes of the License Manager; the names are compared with the
    /// mode strings kept in the registry and in the application properties.
    /// </summary>
    public enum ConfigurationModeType
    {
        /// <summary>No mode is configured.</summary>
        None,

        /// <summary>This PC is the master node.</summary>
        Master,

        /// <summary>This PC is a client of a master node.</summary>
        Client,

        /// <summary>Enterprise mode: the import accepts only .lic files.</summary>
        Enterprise,

        /// <summary>Online transfer: a CD import must give exactly one license.</summary>
        OnlineTransfer,

        /// <summary>Direct install: the first installable license is installed after an import.</summary>
        DirectInstallFromFolder
    }
}
