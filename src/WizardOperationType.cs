#region Namespace Declaration


#endregion

namespace LicenseManagerViewModel
{
    #region WizardOperationType
    /// <summary>
    /// Identifies the operation performed by the wizard.
    /// </summary>
    public enum WizardOperationType
    {
        /// <summary>
        /// None is last at 6, not zero, so a default-initialised field reads as Import.
        /// </summary>
        Import = 0,
        Install = 1,
        Append = 2,
        Replace = 3,
        Remove = 4,
        Upgrade = 5,
        None = 6
    }
    #endregion
}
