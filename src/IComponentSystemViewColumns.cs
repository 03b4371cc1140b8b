/*
 * Declares boolean visibility flags for the component system view's columns, each labelled through
 * DisplayName. It also declares two methods: one sets a single flag by name and one fills in flag
 * status.
 */
#region Namespace Declaration

using System;
using System.ComponentModel;

#endregion

namespace LicenseManagerViewModel
{
    #region Implement IComponentSystemViewColumns
    public interface IComponentSystemViewColumns
    {
        [DisplayName("Machine")]
        bool MachineNameVisibility { get; set; }

        [DisplayName("Serial #")]
        bool SerialNumberVisibility { get; set; }

        [DisplayName("Locked To")]
        bool LockedVisibility { get; set; }

        [DisplayName("Component Name")]
        bool ComponentVisibility { get; set; }

        [DisplayName("Part #")]
        bool PartVisibility { get; set; }

        [DisplayName("Expiry Date")]
        bool ExpiryDateVisibility { get; set; }

        [DisplayName("Type")]
        bool TypeVisibility { get; set; }

        [DisplayName("Company Name")]
        bool CompanyNameVisibility { get; set; }

        [DisplayName("Comment")]
        bool CommentVisibility { get; set; }

        [DisplayName("Date time")]
        bool DateVisibility { get; set; }

        /// <summary>
        /// Takes the column as a string rather than a typed member, so callers and implementers
        /// must agree on which names are accepted and what status means.
        /// </summary>
        void UpdateComponentVisibility(string name, bool status);
        void FillComponentColumnVisibilityStatus();
    }
    #endregion
}
