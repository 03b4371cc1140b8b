/*
 * Declares boolean visibility flags for the columns of a server license usage view, each labelled
 * through DisplayName; it declares no methods.
 */
#region Namespace Declaration

using System;
using System.ComponentModel;

#endregion
namespace LicenseManagerViewModel
{
    #region IServerLicenseUsageViewColumns
    public interface IServerLicenseUsageViewColumns
    {
        [DisplayName("Component")]
        bool LicenseComponentVisibility { get; set; }

        [DisplayName("Machine/Device")]
        bool MachineDeviceVisibility { get; set; }

        [DisplayName("Type")]
        bool LicenseServerTypeVisibility { get; set; }

        [DisplayName("User")]
        bool UserVisibility { get; set; }

        [DisplayName("Application")]
        bool ApplicationVisibility { get; set; }

        [DisplayName("Last acquired")]
        bool LastAcquiredVisibility { get; set; }

        /// <summary>
        /// The label reads Return Date while the property is named WillExpireDate. Code refers to
        /// the property name, and DisplayName supplies the label text.
        /// </summary>
        [DisplayName("Return Date")]
        bool WillExpireDateVisibility { get; set; }

        [DisplayName("In Use")]
        bool InUseServerVisibility { get; set; }
    }
    #endregion
}
