namespace LicenseManagerModel
{
    #region Using directives.
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel.XmlSerializerBase;
    #endregion

    /// <summary>
    /// The model's in-memory view of the data files: the inventory, the machines, the groups and
    /// the configuration. Every change the model makes goes through the write methods here, which
    /// write the files and read them back into these collections.
    /// </summary>
    public partial class ManageDataModel
    {
        #region Constants

        /// <summary>The inventory of purchased licenses.</summary>
        internal const string LicensesFile = "LicenseComponents.xml";

        /// <summary>The licenses installed on each machine, in their order.</summary>
        internal const string MachineLicensesFile = "MachineLicenses.xml";

        /// <summary>The machines and license servers of the site.</summary>
        internal const string MachinesFile = "Machines.xml";

        /// <summary>The license groups.</summary>
        internal const string GroupsFile = "LicenseGroups.xml";

        /// <summary>The license comments.</summary>
        internal const string CommentsFile = "Comment.xml";

        /// <summary>The license configuration.</summary>
        internal const string ConfigurationFile = "LicenseConfiguration.xml";

        /// <summary>The group that is never renamed or deleted.</summary>
        internal const string DefaultGroup = "Default Group";

        #endregion

        #region Static Properties

        /// <summary>Gets or sets every purchased license of the inventory.</summary>
        public static IEnumerable<LicenseNode> PurchaseLicenses { get; set; }

        /// <summary>Gets or sets the licenses installed on at least one machine.</summary>
        public static IEnumerable<LicenseNode> AssignedLicenses { get; set; }

        /// <summary>Gets or sets the licenses installed on no machine.</summary>
        public static IEnumerable<LicenseNode> NonAssignedLicenses { get; set; }

        /// <summary>Gets or sets the machines and license servers of the site.</summary>
        public static ObservableCollection<Machine> MachinesCollection { get; set; }

        /// <summary>Gets or sets the license groups.</summary>
        public static IEnumerable<LicenseGroup> LicenseGroups { get; set; }

        /// <summary>
        /// Gets or sets the AllowMultilpleInstallation setting: "TRUE" (any case) lets a license
        /// that is already installed be installed again.
        /// </summary>
        public static string LicenseConfigurationType { get; set; } = "False";

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the data files into the collections.
        /// </summary>
        public static void Refresh()
        {
            PurchaseLicenses = new ObservableCollection<LicenseNode>(ReadLicenses());
            NonAssignedLicenses = PurchaseLicenses.Where(a => a.MachinesList == null || a.MachinesList.Count == 0);
            AssignedLicenses = PurchaseLicenses.Where(a => a.MachinesList != null && a.MachinesList.Count > 0);
            MachinesCollection = new ObservableCollection<Machine>(ReadMachines());
            LicenseGroups = ReadGroups();
            XElement setting = DataFile.Load(ConfigurationFile, "Configuration").Root.Element("AllowMultilpleInstallation");
            LicenseConfigurationType = setting == null ? "False" : setting.Value;
        }

        /// <summary>
        /// Finds the configured license server on a machine whose version the license needs.
        /// </summary>
        /// <param name="machineName">The machine name.</param>
        /// <param name="licenseServerVersion">The license server version of the license, e.g. "v11.1".</param>
        /// <param name="errors">Gets the reason when no server is found.</param>
        /// <returns>The server, or null.</returns>
        public static Machine FetchValidConfiguredServer(string machineName, string licenseServerVersion, StringBuilder errors)
        {
            List<Machine> servers = ReadMachines().Where(a => a.NodeType == MachineOrLicenseType.Server && string.Equals(a.MachineName, machineName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (servers.Count == 0)
            {
                errors.AppendLine(string.Format(CultureInfo.InvariantCulture, "No license server is configured on {0}.", machineName));
                return null;
            }

            Machine server = servers.FirstOrDefault(a => !string.IsNullOrEmpty(a.ServiceVersion) && (licenseServerVersion ?? string.Empty).ToUpperInvariant().Contains(a.ServiceVersion.ToUpperInvariant()));
            if (server == null)
            {
                errors.AppendLine(string.Format(CultureInfo.InvariantCulture, "No license server of version {0} is configured on {1}.", licenseServerVersion, machineName));
            }

            return server;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads the stored licenses, with the machines they are installed on, their comments and
        /// their expiry against today's date.
        /// </summary>
        /// <returns>The licenses, in inventory order.</returns>
        internal static List<LicenseNode> ReadLicenses()
        {
            List<LicenseNode> licenses = DataFile.Load(LicensesFile, "License").Root.Elements("LicenseNode").Select(DataFile.FromElement<LicenseNode>).ToList();
            XElement assignments = DataFile.Load(MachineLicensesFile, "MachineLicenses").Root;
            XElement comments = DataFile.Load(CommentsFile, "Comments").Root;
            foreach (LicenseNode license in licenses)
            {
                license.MachinesList = assignments.Elements("Machine")
                    .Where(machine => machine.Elements("License").Any(entry => IsEntryOf(entry, license)))
                    .Select(machine => (string)machine.Attribute("Name")).ToList();
                XElement comment = comments.Elements("Comment").FirstOrDefault(entry => IsEntryOf(entry, license));
                license.LicenseComment = comment == null ? null : comment.Value;
                license.IsExpired = LicenseFile.IsExpired(license.ExpiryDate);
            }

            return licenses;
        }

        /// <summary>
        /// Writes the licenses and the machines they are installed on. A machine keeps the order
        /// of its licenses; a license newly installed on it comes last.
        /// </summary>
        /// <param name="licenses">Every license of the inventory.</param>
        internal static void WriteLicenses(IEnumerable<LicenseNode> licenses)
        {
            List<LicenseNode> all = licenses.ToList();
            DataFile.Save(LicensesFile, new XDocument(new XElement("License", all.Select(DataFile.ToElement))));

            XDocument assignments = DataFile.Load(MachineLicensesFile, "MachineLicenses");
            List<string> machineKeys = assignments.Root.Elements("Machine").Select(a => (string)a.Attribute("Name"))
                .Union(all.Where(a => a.MachinesList != null).SelectMany(a => a.MachinesList)).ToList();
            XElement root = new XElement("MachineLicenses");
            foreach (string machineKey in machineKeys)
            {
                XElement old = assignments.Root.Elements("Machine").FirstOrDefault(a => (string)a.Attribute("Name") == machineKey);
                List<LicenseNode> installed = all.Where(a => a.MachinesList != null && a.MachinesList.Contains(machineKey)).ToList();
                List<LicenseNode> ordered = old == null ? new List<LicenseNode>() : old.Elements("License").Select(entry => installed.FirstOrDefault(a => IsEntryOf(entry, a))).Where(a => a != null).ToList();
                ordered.AddRange(installed.Except(ordered));
                if (ordered.Count > 0)
                {
                    root.Add(new XElement("Machine", new XAttribute("Name", machineKey), ordered.Select(EntryOf)));
                }
            }

            DataFile.Save(MachineLicensesFile, new XDocument(root));
            Refresh();
        }

        /// <summary>
        /// Writes the order of the licenses installed on a machine.
        /// </summary>
        /// <param name="machineKey">The machine key ("HOST" or "HOST(SERVICE)").</param>
        /// <param name="licenses">The machine's licenses in their new order.</param>
        internal static void WriteLicenseOrder(string machineKey, IEnumerable<LicenseNode> licenses)
        {
            XDocument assignments = DataFile.Load(MachineLicensesFile, "MachineLicenses");
            XElement machine = assignments.Root.Elements("Machine").FirstOrDefault(a => (string)a.Attribute("Name") == machineKey);
            if (machine != null)
            {
                machine.ReplaceNodes(licenses.Select(EntryOf));
                DataFile.Save(MachineLicensesFile, assignments);
                Refresh();
            }
        }

        /// <summary>
        /// Reads the machines of the site. A node of this PC, whatever its type, has this PC's
        /// installed products.
        /// </summary>
        /// <returns>The machines.</returns>
        internal static List<Machine> ReadMachines()
        {
            List<Machine> machines = DataFile.Load(MachinesFile, "All").Root.Descendants("Machine").Select(DataFile.FromElement<Machine>).ToList();
            foreach (Machine machine in machines.Where(a => !a.RemoteMachine && SingleNodeModel.IsThisMachine(a.MachineName) && (a.ProductsList == null || a.ProductsList.Count == 0)))
            {
                machine.ProductsList = SingleNodeModel.FetchInstalledProducts();
            }

            return machines;
        }

        /// <summary>
        /// Writes the machines of the site into its first site.
        /// </summary>
        /// <param name="machines">Every machine of the site.</param>
        internal static void WriteMachines(IEnumerable<Machine> machines)
        {
            XDocument document = DataFile.Load(MachinesFile, "All");
            XElement site = document.Root.Element("Site");
            if (site == null)
            {
                site = new XElement("Site", new XAttribute("Name", "Site01"));
                document.Root.Add(site);
            }

            document.Root.Descendants("Machine").Remove();
            site.Add(machines.Select(DataFile.ToElement));
            DataFile.Save(MachinesFile, document);
            Refresh();
        }

        /// <summary>
        /// Reads the license groups; the default group is always there.
        /// </summary>
        /// <returns>The groups.</returns>
        internal static List<LicenseGroup> ReadGroups()
        {
            List<LicenseGroup> groups = DataFile.Load(GroupsFile, "Groups").Root.Elements("Group")
                .Select(a => new LicenseGroup { GroupName = (string)a.Attribute("Name"), ParentGroupName = (string)a.Element("ParentGroup") ?? string.Empty }).ToList();
            if (!groups.Any(a => a.GroupName == DefaultGroup))
            {
                groups.Insert(0, new LicenseGroup { GroupName = DefaultGroup });
            }

            return groups;
        }

        /// <summary>
        /// Writes the license groups.
        /// </summary>
        /// <param name="groups">Every license group.</param>
        internal static void WriteGroups(IEnumerable<LicenseGroup> groups)
        {
            DataFile.Save(GroupsFile, new XDocument(new XElement("Groups", groups.Select(a => new XElement("Group", new XAttribute("Name", a.GroupName), new XElement("ParentGroup", a.ParentGroupName ?? string.Empty))))));
            Refresh();
        }

        /// <summary>
        /// Writes the comment of a license; an empty comment removes it.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="comment">The comment.</param>
        internal static void WriteComment(LicenseNode license, string comment)
        {
            XDocument document = DataFile.Load(CommentsFile, "Comments");
            document.Root.Elements("Comment").Where(entry => IsEntryOf(entry, license)).Remove();
            if (!string.IsNullOrEmpty(comment))
            {
                XElement entry = EntryOf(license);
                entry.Name = "Comment";
                entry.Value = comment;
                document.Root.Add(entry);
            }

            DataFile.Save(CommentsFile, document);
            Refresh();
        }

        /// <summary>
        /// Tells whether a license has the same identity (serial number and component) as another.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="other">The other license.</param>
        /// <returns>True for the same license.</returns>
        internal static bool IsSameLicense(LicenseNode license, LicenseNode other)
        {
            return license != null && other != null && license.SerialNumber == other.SerialNumber && license.ComponentName == other.ComponentName;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the reference to a license that the data files keep.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>A License element with its serial number and component.</returns>
        private static XElement EntryOf(LicenseNode license)
        {
            return new XElement("License", new XAttribute("SerialNumber", license.SerialNumber ?? string.Empty), new XAttribute("ComponentName", license.ComponentName ?? string.Empty));
        }

        /// <summary>
        /// Tells whether a reference names a license.
        /// </summary>
        /// <param name="entry">The reference.</param>
        /// <param name="license">The license.</param>
        /// <returns>True when it does.</returns>
        private static bool IsEntryOf(XElement entry, LicenseNode license)
        {
            return (string)entry.Attribute("SerialNumber") == (license.SerialNumber ?? string.Empty) && (string)entry.Attribute("ComponentName") == (license.ComponentName ?? string.Empty);
        }

        #endregion
    }
}
