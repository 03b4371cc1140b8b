namespace LicenseManagerModel.XmlSerializerBase
{
    #region Using directives.
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    #endregion

    /// <summary>
    /// Reads and writes the data files under Data\ of the data root; an entity is kept as the
    /// element that the XML serializer makes of it.
    /// </summary>
    internal static class DataFile
    {
        #region Internal Methods

        /// <summary>
        /// Gives the full path of a data file.
        /// </summary>
        /// <param name="fileName">The file name, e.g. Machines.xml.</param>
        /// <returns>The path under the data root.</returns>
        internal static string PathOf(string fileName)
        {
            return Path.Combine(LicenseManagerUtility.DataPath, fileName);
        }

        /// <summary>
        /// Loads a data file; a file that is not there yet reads as an empty root element.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="rootName">The name of its root element.</param>
        /// <returns>The document.</returns>
        internal static XDocument Load(string fileName, string rootName)
        {
            string path = PathOf(fileName);
            if (File.Exists(path))
            {
                return XDocument.Load(path);
            }

            return new XDocument(new XElement(rootName));
        }

        /// <summary>
        /// Writes a data file, creating the Data folder when needed.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="document">The document.</param>
        internal static void Save(string fileName, XDocument document)
        {
            Directory.CreateDirectory(LicenseManagerUtility.DataPath);
            document.Save(PathOf(fileName));
        }

        /// <summary>
        /// Reads an entity from its element.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="element">The element.</param>
        /// <returns>The entity.</returns>
        internal static T FromElement<T>(XElement element)
        {
            using (XmlReader reader = element.CreateReader())
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes an entity as an element.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="item">The entity.</param>
        /// <returns>The element.</returns>
        internal static XElement ToElement<T>(T item)
        {
            XDocument document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                new XmlSerializer(typeof(T)).Serialize(writer, item, namespaces);
            }

            return document.Root;
        }

        #endregion
    }
}
