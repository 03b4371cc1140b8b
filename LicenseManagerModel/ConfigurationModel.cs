namespace LicenseManagerModel
{
    #region Using directives.
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// The configuration of this PC: its mode in the registry, its node configuration and the grid column layout in isolated storage.
    /// </summary>
    public partial class ConfigurationModel
    {
        #region Constants

        /// <summary>The file of the grid column layout in the user's isolated store.</summary>
        private const string GridColumnFile = "GridColumns.xml";

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether a grid column layout is saved.
        /// </summary>
        public bool IsColumnConfigurationExist
        {
            get
            {
                using (IsolatedStorageFile store = OpenStore())
                {
                    return store.FileExists(GridColumnFile);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the saved grid column layout of every view.
        /// </summary>
        /// <returns>The columns; none when no layout is saved.</returns>
        public IEnumerable<GridColumn> IsolatedStorageGridColumnRead()
        {
            if (!this.IsColumnConfigurationExist)
            {
                return new List<GridColumn>();
            }

            using (IsolatedStorageFile store = OpenStore())
            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(GridColumnFile, FileMode.Open, FileAccess.Read, store))
            {
                return XDocument.Load(stream).Root.Elements("GridColumn").Select(DataFile.FromElement<GridColumn>).ToList();
            }
        }

        /// <summary>
        /// Saves the grid column layout; a saved column that is not given keeps its saved state.
        /// </summary>
        /// <param name="columns">The columns (name, grid, view, visibility and order).</param>
        public void IsolatedStorageForGridColum(IEnumerable<GridColumn> columns)
        {
            List<GridColumn> layout = columns.ToList();
            layout.AddRange(this.IsolatedStorageGridColumnRead().Where(a => !layout.Any(b => b.Name == a.Name && b.GridName == a.GridName && b.ViewName == a.ViewName)));
            using (IsolatedStorageFile store = OpenStore())
            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(GridColumnFile, FileMode.Create, FileAccess.Write, store))
            {
                new XDocument(new XElement("GridColumns", layout.Select(DataFile.ToElement))).Save(stream);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens the isolated store of the user and the assembly.
        /// </summary>
        /// <returns>The store.</returns>
        private static IsolatedStorageFile OpenStore()
        {
            return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        }

        #endregion
    }
}
