#region Namespace Declaration


#endregion

namespace LicenseManagerViewModel
{
    #region FileType
    /// <summary>
    /// Identifies the kind of license file.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Explicit values; zero is the default for an unset field.
        /// </summary>
        InvalidLicense = 0,
        ExpiredLicense = 1
    }
    #endregion
}
