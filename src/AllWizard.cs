/*
 * Lists the wizard pages as an enum. Each member carries an explicit integer from 0 to 15, so
 * every page keeps a fixed number even if the members are reordered or new ones are inserted.
 */
#region Namespace Declaration


#endregion

namespace LicenseManagerViewModel
{
    #region AllWizard
    /// <summary>
    /// Identifies the wizard pages of the application.
    /// </summary>
    public enum AllWizard
    {
        UnlicensedWizard = 0,
        UnlicensedSelectionWizard = 1,
        LicensedWizard = 2,
        LicensedSelectionWizard = 3,
        ImportWizard = 4,
        ConfirmWizard = 5,
        ProgressWizard = 6,
        ErrorWizard = 7,
        ProcessMoreWizard = 8,
        MachineSelectionWizard = 9,
        UpdateLicenseWizard = 10,
        ProgressInstallWizard = 11,
        UpgradeLicenseWizard = 12,
        BaseSelectionWizard = 13,
        ServerLicenseOptionsWizard = 14,
        RereadLicenseWizard = 15
    }
    #endregion
}
