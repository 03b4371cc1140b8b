namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    #endregion

    /// <summary>
    /// The mode and the node configuration of this PC, kept in the registry.
    /// </summary>
    public partial class ConfigurationModel
    {
        public void CreateModeRegistryEntry(string mode) { throw new NotImplementedException("Issue 9"); }
        public void CreateNodeConfiguration(string masterNodeName, string groupStatus) { throw new NotImplementedException("Issue 9"); }
    }
}
