namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    #endregion

    /// <summary>
    /// The License Manager service of a master, as a client sees it.
    /// </summary>
    public partial class ManageDataModel
    {
        /// <summary>
        /// Tests whether the License Manager service of a master can be reached from this client.
        /// </summary>
        /// <param name="machineName">The master's name.</param>
        /// <returns>True when it can be reached.</returns>
        public bool TestService(string machineName)
        {
            throw new NotImplementedException("Issue 8");
        }
    }
}
