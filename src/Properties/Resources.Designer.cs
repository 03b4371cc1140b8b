namespace LicenseManagerViewModel.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strongly typed resources of the view models (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The resource manager of Resources.resx.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>
        /// Gets the resource manager of Resources.resx.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("LicenseManagerViewModel.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceManager;
            }
        }

        /// <summary>
        /// Gets or sets the culture of the lookups.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Gets the caption of the information and error message boxes.
        /// </summary>
        internal static string Caption_Information
        {
            get
            {
                return ResourceManager.GetString("Caption_Information", Culture);
            }
        }
    }
}
