/*
 * Declares visibility flags for the four columns of a product system view, labelled via
 * DisplayName. It also declares methods to fill in flag status and to update one flag by column
 * name.
 */
#region Namespace Declaration

using System;
using System.ComponentModel;

#endregion

namespace LicenseManagerViewModel
{
    #region Implement IProductSystemViewColumns
    public interface IProductSystemViewColumns
    {
        [DisplayName("Machine")]
        bool MachineVisibility { get; set; }

        [DisplayName("Product Name")]
        bool ProductVisibility { get; set; }

        [DisplayName("Version")]
        bool VersionVisibility { get; set; }

        [DisplayName("Description")]
        bool DescriptionVisibility { get; set; }

        void FillProductColumnVisibilityStatus();
        void UpdateProductVisibility(string name, bool status);
    }
    #endregion
}
