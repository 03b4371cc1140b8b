namespace LicenseManagerEntity
{
    /// <summary>
    /// The kinds of machines and licenses. Where src/ names one kind in several ways (a license
    /// of a machine and the machine itself, a server license and the license server), the names
    /// share one value, so that every comparison between a license and its machine holds.
    /// </summary>
    public enum MachineOrLicenseType
    {
        /// <summary>A plain machine, or a license installed on one ("Local").</summary>
        Local = 0,

        /// <summary>A plain machine.</summary>
        Machine = Local,

        /// <summary>The node type of a plain machine.</summary>
        MachineNode = Local,

        /// <summary>The lookup type of plain machines and their licenses.</summary>
        MachineName = Local,

        /// <summary>A license of a plain machine.</summary>
        MachineLicense = Local,

        /// <summary>A plain machine, as the wizard's machine page looks it up first.</summary>
        Integration = Local,

        /// <summary>A license server, or a license installed on one ("Server").</summary>
        Server = 1,

        /// <summary>A server license.</summary>
        ServerLicense = Server,

        /// <summary>A license server.</summary>
        LicenseServer = Server,

        /// <summary>A server node, keyed as "NAME(Service)".</summary>
        Ai = Server,

        /// <summary>A server license that carries product options.</summary>
        Simsci = Server,

        /// <summary>A license server, as the wizard's machine page looks it up second.</summary>
        Reference = Server,

        /// <summary>A named-user license of a license server.</summary>
        NamedUserLicense = 2,

        /// <summary>A named-user license, whose options file lists its features.</summary>
        Feature = NamedUserLicense,

        /// <summary>A group node.</summary>
        Group = 3,

        /// <summary>All license types, at the All and Group levels of the trees.</summary>
        AllType = Group,

        /// <summary>A component license.</summary>
        Component = 4,

        /// <summary>The node type of a license.</summary>
        License = 5,

        /// <summary>A watchdog license.</summary>
        Watchdog = 6,

        /// <summary>A central licenser node.</summary>
        CentralLicenser = 7,

        /// <summary>A feature store node.</summary>
        FeatureStoreType = 8
    }

    /// <summary>
    /// How a license file is written on a machine; the wizard's names share the values of the
    /// purchase view's names.
    /// </summary>
    public enum LicenseInstallType
    {
        /// <summary>A fresh install.</summary>
        INSTALL_ACTION = 0,

        /// <summary>A fresh install (wizard).</summary>
        Normal = INSTALL_ACTION,

        /// <summary>The license is appended to the existing license file.</summary>
        UPDATE_ACTION = 1,

        /// <summary>The license is appended to the existing licenses (wizard).</summary>
        Add = UPDATE_ACTION,

        /// <summary>The existing licenses are replaced.</summary>
        OverWrite = 2,

        /// <summary>The existing licenses are replaced (wizard).</summary>
        Overwrite = OverWrite,

        /// <summary>The license is appended on import, as opposed to a reorder.</summary>
        ImportLicense = 3
    }

    /// <summary>
    /// The levels of the trees.
    /// </summary>
    public enum TreeViewItemNodeType
    {
        /// <summary>Usage tree: the root of all nodes.</summary>
        AllItems,

        /// <summary>Usage tree: the license servers.</summary>
        Server,

        /// <summary>Usage tree: the plain machines.</summary>
        Client,

        /// <summary>A machine.</summary>
        Node,

        /// <summary>A component under a machine.</summary>
        Component,

        /// <summary>A serial number under a component or machine.</summary>
        SerialNumber,

        /// <summary>Usage tree: a product.</summary>
        Product,

        /// <summary>Usage tree: a version.</summary>
        Version,

        /// <summary>Usage tree: the features of a license.</summary>
        Features,

        /// <summary>Usage tree: the features of a license, which keep the usage panel open.</summary>
        UsageFeatures = Features,

        /// <summary>Unassigned licenses: a group.</summary>
        NonAssignedGroup,

        /// <summary>Unassigned licenses: a component.</summary>
        NonAssignedFeature,

        /// <summary>Unassigned licenses: a serial number.</summary>
        NonAssignedSerial,

        /// <summary>Purchase tree: the unassigned licenses.</summary>
        NonAssignedAll,

        /// <summary>Purchase tree: all licenses.</summary>
        ProductAll,

        /// <summary>Purchase tree: the assigned licenses.</summary>
        AssignedAll,

        /// <summary>Assigned licenses: a group.</summary>
        AssignedGroup,

        /// <summary>Assigned licenses: a component.</summary>
        AssignedFeature,

        /// <summary>Assigned licenses: a serial number.</summary>
        AssignedSerial,

        /// <summary>Assigned licenses: a machine that holds the serial number.</summary>
        SpecificLicense,

        /// <summary>A purchase file.</summary>
        PurchaseFile,

        /// <summary>An unassigned purchase file.</summary>
        UnAssignedPurchasedFile,

        /// <summary>The path above the unassigned files.</summary>
        UnAssignedFilesPath,

        /// <summary>The path above the unassigned purchase files.</summary>
        UnAssignedPurchasedFilePath
    }

    /// <summary>
    /// How the license groups are shown.
    /// </summary>
    public enum LicenseGroupVisibleType
    {
        /// <summary>No grouping.</summary>
        None,

        /// <summary>Grouped by purchase.</summary>
        Purchase,

        /// <summary>Grouped, and the groups may be edited.</summary>
        Editable
    }
}
