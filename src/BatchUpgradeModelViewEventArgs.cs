namespace LicenseManagerViewModel
{
    #region Directives 
    using System;
    #endregion
    /// <summary>
    /// BatchUpgradeModelView event args class.
    /// </summary>
    public class BatchUpgradeModelViewEventArgs : EventArgs
    {
        /// <summary>
        /// Get/Set the license upgrade progress message.
        /// </summary>     
        public string LicenseUpgradeMessage { get; set; }

        /// <summary>
        /// Get/Set the maximum value to be set for upgrade progress.
        /// </summary>     
        public int MaxValue { get; set; }

        /// <summary>
        /// Get/Set the Current Value to be set for the upgrade progress.
        /// </summary>     
        public int CurrentValue { get; set; }
    }
}
