/*
 * Declares boolean visibility flags for a component usage view's columns, each with a DisplayName
 * label. It adds Status and In Use columns and declares no methods.
 */
#region Namespace Declaration

using System;
using System.ComponentModel;

#endregion
namespace LicenseManagerViewModel
{
    #region IComponentUsageViewColumns
    public interface IComponentUsageViewColumns
    {
        /// <summary>
        /// This property has the same name and type as in the purchase view, so one class
        /// implementing both interfaces can satisfy both with a single member.
        /// </summary>
        [DisplayName("Machine Name")]
        bool MachineNameVisibility { get; set; }

        [DisplayName("Locked To")]
        bool LockedVisibility { get; set; }

        [DisplayName("Serial #")]
        bool SerialNumberVisibility { get; set; }

        [DisplayName("Component Name")]
        bool ComponentVisibility { get; set; }

        [DisplayName("Status")]
        bool StatusVisibility { get; set; }

        [DisplayName("Expiry Date")]
        bool ExpiryDateVisibility { get; set; }

        [DisplayName("Company Name")]
        bool CompanyNameVisibility { get; set; }

        [DisplayName("Type")]
        bool TypeVisibility { get; set; }

        [DisplayName("Comment")]
        bool CommentVisibility { get; set; }

        [DisplayName("In Use")]
        bool InUseVisibility { get; set; }
    }
    #endregion
}
