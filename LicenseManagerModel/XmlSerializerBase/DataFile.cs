namespace LicenseManagerModel.XmlSerializerBase
{
    /// <summary>
    /// Reads and writes the data files.
    /// </summary>
    internal static class DataFile
    {
    }
}
