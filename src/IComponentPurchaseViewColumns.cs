/*
 * Declares boolean visibility flags for the columns of a purchase-related component view. Each
 * flag carries a DisplayName as its column label. It declares no methods, so implementers expose
 * only the flags.
 */
#region Namespace Declaration

using System;
using System.ComponentModel;

#endregion

namespace LicenseManagerViewModel
{
    #region Implement IComponentPurchaseViewColumns
    public interface IComponentPurchaseViewColumns
    {
        /// <summary>
        /// System.ComponentModel reports the DisplayName text as the label, so editing it changes
        /// the reported label without breaking code that refers to the property name.
        /// </summary>
        [DisplayName("Machine Name")]
        bool MachineNameVisibility { get; set; }

        [DisplayName("Locked To")]
        bool LockedVisibility { get; set; }

        [DisplayName("Serial #")]
        bool SerialNumberVisibility { get; set; }

        [DisplayName("Component Name")]
        bool ComponentVisibility { get; set; }

        [DisplayName("Part #")]
        bool PartVisibility { get; set; }

        [DisplayName("Expiry Date")]
        bool ExpiryDateVisibility { get; set; }

        [DisplayName("Company Name")]
        bool CompanyNameVisibility { get; set; }

        [DisplayName("Type")]
        bool TypeVisibility { get; set; }

        [DisplayName("Comment")]
        bool CommentVisibility { get; set; }

        [DisplayName("Date Time")]
        bool DateVisibility { get; set; }

    }
    #endregion
}
