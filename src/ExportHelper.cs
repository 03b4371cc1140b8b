using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LicenseManagerViewModel
{
    #region NameSpaces

    #endregion

    /// <summary>
    /// class which helps in exporting the data
    /// </summary>
    public static class ExportHelper
    {
        #region Private Variables

        /// <summary>
        /// Variable holds the Selected DataGrid
        /// </summary>
        private static DataGrid selectedDataGrid;

        #endregion

        #region Properties

        /// <summary>
        /// Get/Set Property for SelectedDataGrid
        /// </summary>
        public static DataGrid SelectedDataGrid
        {
            // The backing field is also read directly by RefreshClipboard, so the property adds no
            // behaviour of its own.
            get { return selectedDataGrid; }
            set { selectedDataGrid = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the selected datagrid
        /// </summary>
        public static void Export(DataGrid dataGrid)
        {
            // A null grid is ignored, so the previously selected grid stays in place.
            if (dataGrid != null)
            {
                SelectedDataGrid = dataGrid;
            }
        }

        /// <summary>
        /// Do the pre operation work before export
        /// </summary>
        /// <returns></returns>
        public static bool ValidateBeforeExport()
        {
            bool isValid = true;
            // The checks short-circuit in order, so the clipboard is overwritten only when a grid
            // with at least one row is selected.
            if (SelectedDataGrid == null || SelectedDataGrid.Items.Count == 0 || !ValidClipBoardData())
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Clears all the data associated with the Export
        /// </summary>
        public static void ClearClipboard()
        {
            // Until Export is called again, ValidateBeforeExport returns false and
            // RefreshClipboard does nothing.
            SelectedDataGrid = null;
            if (Clipboard.ContainsText())
            {
                Clipboard.Clear();
            }
        }

        /// <summary>
        /// Update the data in clipboard.
        /// </summary>
        public static void RefreshClipboard()
        {
            if (selectedDataGrid != null)
            {
                CopyDataToClipboard();
            }
        }

        public static bool IsExcelInstalled()
        {
            bool isInstalled = true;
            // A null type means the ProgID is not registered on this machine.
            if (Type.GetTypeFromProgID("Excel.Application") == null)
            {
                isInstalled = false;
            }
            return isInstalled;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the selected Data from DataGrid and puts it to clipboard
        /// </summary>
        /// <returns>bool value which indicates wheter the data to clipboard operation is successful</returns>
        private static bool ValidClipBoardData()
        {
            bool isValid = true;
            // This replaces whatever text the clipboard held before.
            CopyDataToClipboard();
            if (!Clipboard.ContainsText())
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Copies the selected data in Grid to clipboard
        /// </summary>
        private static void CopyDataToClipboard()
        {
            if (Clipboard.ContainsText())
            {
                Clipboard.Clear();
            }


            // Including the headers makes the first pasted row the column titles, which the
            // spreadsheet export formats as the header.
            SelectedDataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            // The copy command only takes selected cells, so all rows are selected first.
            // Afterwards the grid has no selection, and any earlier selection is not restored.
            SelectedDataGrid.SelectAll();
            ApplicationCommands.Copy.Execute(null, SelectedDataGrid);
            SelectedDataGrid.UnselectAll();

        }

        #endregion
    }
}
