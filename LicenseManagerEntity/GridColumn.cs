namespace LicenseManagerEntity
{
    /// <summary>
    /// One column of a grid layout: its caption, grid, view, visibility and position.
    /// </summary>
    public class GridColumn
    {
        /// <summary>
        /// Gets or sets the column caption.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the grid that holds the column.
        /// </summary>
        public string GridName { get; set; }

        /// <summary>
        /// Gets or sets the view that holds the grid.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the column is shown.
        /// </summary>
        public bool Visibility { get; set; }

        /// <summary>
        /// Gets or sets the display position of the column.
        /// </summary>
        public int OrderIndex { get; set; }
    }
}
