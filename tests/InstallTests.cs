/*
 * The tests share one setup. This PC is registered as two store entries: a machine whose license
 * path is a folder, and a license server whose path is one license file. Licenses are stocked into
 * Inventory\Unassigned and the purchase store. The static selections of LicenseViewModel and
 * MachineViewModel are set as the purchase tab would set them. Each test then calls model methods
 * directly or runs view model commands, and checks the license files on disk, MachineLicenses.xml
 * and the store. The selections are static, so a view model created earlier sees every later
 * Select.
 */
namespace LicenseManager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Input;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerViewModel;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// Install, append, overwrite, reorder and uninstall on this PC: a machine entry whose license
    /// path is a folder and a server entry whose license path is a single .lic file. Where src/'s
    /// path passes LicenseModel.LicenseFileCheckOnLocalMachine (import issue), the model call it
    /// makes next is made with the inventory file.
    /// </summary>
    public class InstallTests
    {
        /// <summary>
        /// Machine names are compared in upper case in the assertions below.
        /// </summary>
        private static readonly string Host = Environment.MachineName.ToUpperInvariant();
        /// <summary>
        /// The server is recorded under the host name followed by its service name in parentheses,
        /// for example PC1(LMServer), which matches the ServiceName set in Machines.
        /// </summary>
        private static readonly string ServerKey = Host + "(LMServer)";

        [Fact]
        public void InstallWritesTheFolderFileOrTheFileBlockAndRecordsTheAssignment()
        {
            using (TestData data = new TestData())
            {
                Machine pc, server;
                Machines(data, out pc, out server);
                LicenseNode local = Stock(data, "100-0", "Runtime");
                LicenseNode served = Stock(data, "S1", "S1_ANY_v11.1", "Server");
                // The server has no licenses yet, and VerifyProceedForAppend returns 0 for it.
                Assert.Equal(0, LicenseViewModel.VerifyProceedForAppend(server, served));

                // An empty string means success; the folder machine receives the inventory file as
                // 100-0.lic.
                Assert.Equal(string.Empty, InstallLicenseModel.InstallLicenseFileBasedOnMachineType(pc, local, local.LicenseFilePathInInventory, LicenseInstallType.INSTALL_ACTION, true));
                // The configured server entry is looked up by this PC's name and the license's
                // server version; a version with no server, such as v10 below, gives null and an
                // error text.
                Machine target = ManageDataModel.FetchValidConfiguredServer(Environment.MachineName, served.LicenseServerVersion, new StringBuilder());
                Assert.Equal(string.Empty, InstallLicenseModel.InstallLicenseFileBasedOnMachineType(target, served, served.LicenseFilePathInInventory, LicenseInstallType.Normal, true));

                Assert.True(File.Exists(Path.Combine(pc.LicenseFilePath, "100-0.lic")));
                Assert.Equal(new[] { "S1" }, Serials(server));
                Assert.Equal(new[] { Host }, Stored("100-0").MachinesList);
                Assert.Equal(ServerKey, Stored("S1").NodeName);
                // Both assignments appear as Machine elements: the folder machine under Host and
                // the server under ServerKey, in install order.
                Assert.Equal(new[] { Host, ServerKey }, XDocument.Load(Path.Combine(data.Root, "Data", "MachineLicenses.xml")).Root.Elements("Machine").Select(a => (string)a.Attribute("Name")));

                // What src/ asks before the next install on these machines.
                Assert.False(LicenseViewModel.FetchInstallProceedResult(server, served));
                // With S1 on the server, VerifyProceedForAppend gives 2 for S1 itself and 1 for
                // the new S2. For the folder machine, FetchFolderBasedInstallProceedResult gives 1
                // for the installed 100-0 and 0 for the new 200-0.
                Assert.Equal(2, LicenseViewModel.VerifyProceedForAppend(server, served));
                Assert.Equal(1, LicenseViewModel.VerifyProceedForAppend(server, Stock(data, "S2", "S2_ANY_v11.1", "Server")));
                Assert.Equal(1, LicenseViewModel.FetchFolderBasedInstallProceedResult(pc, local));
                Assert.Equal(0, LicenseViewModel.FetchFolderBasedInstallProceedResult(pc, Stock(data, "200-0", "Client")));
                LicenseViewModel view = TestData.WithoutConstructor<LicenseViewModel>();
                List<object> offered = new List<object>();
                view.AppendOrOverwriteDialogEventHandler += (sender, e) => offered.Add(sender);
                // Installing 100-0 again into the folder returns an empty string and offers the
                // append-or-overwrite dialog once, with false as sender.
                Assert.Equal(string.Empty, view.InstallLicensesInfolderConfiguredMode(pc, local));
                Assert.Equal(new object[] { false }, offered);

                StringBuilder errors = new StringBuilder();
                Assert.Null(ManageDataModel.FetchValidConfiguredServer(Environment.MachineName, "v10", errors));
                // The error text names the version that had no matching server.
                Assert.Contains("version v10", errors.ToString());
            }
        }

        [Fact]
        public void InstallOnTheSelectedMachineIsRefusedAsSrcSays()
        {
            using (TestData data = new TestData())
            {
                Machine pc, server;
                Machines(data, out pc, out server);
                LicenseNode license = Stock(data, "100-0", "Runtime");
                // The license is fixed here; the machine is set once for each refused case below.
                LicenseViewModel view = Select(license, null);
                List<string> messages = new List<string>();
                view.OperationResultEventHandler += (sender, e) => messages.Add((string)sender);
                // The expected messages match in order: not connected, invalid licenses, no
                // products, and a server entry with no license file path.
                Machine[] refused =
                {
                    new Machine { MachineName = Host, ConnectionState = false },
                    new Machine { MachineName = Host, HasInvalidLicense = true },
                    new Machine { MachineName = Host },
                    new Machine { MachineName = Host, NodeType = MachineOrLicenseType.Server }
                };
                foreach (Machine machine in refused)
                {
                    MachineViewModel.SelectedAssignToNodeMachine = machine;
                    view.InstallLicenseOnSelectedMachine();
                }

                using (LicenseModel model = new LicenseModel())
                {
                    // Recording 100-0 as assigned to another machine is expected to make the next
                    // install refuse it, because it does not support multiple installation.
                    model.UpdateLicenseDataModel(new Machine { MachineName = "OTHERPC" }, license, true);
                }

                MachineViewModel.SelectedAssignToNodeMachine = pc;
                view.InstallLicenseOnSelectedMachine();
                // Only the static selection matters here, so Select's return value is discarded
                // and the earlier view is reused. 500-0 expired in 2000 and is expected to be
                // refused as expired.
                Select(Stock(data, "500-0", "Client", expiry: "1-jan-2000"), pc);
                view.InstallLicenseOnSelectedMachine();
                Assert.Equal(
                    new[]
                    {
                        "InstallLicense Failed. Selected machine is not in connected state.", "Install License Failed. machine has invalid licenses.",
                        "Install License Failed. Supported Products are not installed.", "InstallLicense Failed. Selected machine is not configured with license file.",
                        "Install License failed. Selected license does not support multiple installation.", "Install License Failed. The license is expired."
                    },
                    messages);
                // None of the six refused installs wrote a file into the folder.
                Assert.Empty(Directory.GetFiles(pc.LicenseFilePath));

                // A license that passes every check is installed.
                Select(Stock(data, "600-0", "Client"), pc);
                view.InstallLicenseOnSelectedMachine();
                Assert.Equal(new[] { "600-0.lic" }, Directory.GetFiles(pc.LicenseFilePath).Select(Path.GetFileName));
                Assert.Equal(new[] { Host }, Stored("600-0").MachinesList);
                // A machine with no LicenseFilePath is refused with a message before any license
                // is considered.
                Assert.Equal("Install License Failed. License file path is not configured.", LicenseViewModel.FetchValidLicensesToInstall(new Machine { MachineName = Host }));
            }
        }

        [Fact]
        public void AppendFindsDuplicateFeaturesAndOverwriteReplacesTheMachinesLicenses()
        {
            using (TestData data = new TestData())
            {
                Machine pc, server;
                Machines(data, out pc, out server);
                LicenseNode first = Stock(data, "100-0", "Runtime");
                LicenseNode second = Stock(data, "200-0", "Client");
                LicenseNode duplicate = Stock(data, "300-0", "Runtime");
                // 100-0 (Runtime) is installed first, so the duplicate check has something to
                // match.
                InstallLicenseModel.InstallLicenseFileBasedOnMachineType(pc, first, first.LicenseFilePathInInventory, LicenseInstallType.INSTALL_ACTION, true);

                // AppendLicenseCommand appends only when no feature would be duplicated; else DuplicateFeaturesEventHandler.
                Assert.False(LicenseOrderViewModel.ValidateForDuplicateFeatures(pc, second));
                // 300-0 has the same component, Runtime, as the installed 100-0 and counts as a
                // duplicate; 200-0 (Client) does not.
                Assert.True(LicenseOrderViewModel.ValidateForDuplicateFeatures(pc, duplicate));
                // UPDATE_ACTION adds 200-0 to the folder beside 100-0.
                Assert.Equal(string.Empty, InstallLicenseModel.InstallNonServerLicenseFiles(pc, second, second.LicenseFilePathInInventory, LicenseInstallType.UPDATE_ACTION, true));
                Assert.Equal(new[] { "100-0.lic", "200-0.lic" }, Directory.GetFiles(pc.LicenseFilePath).Select(Path.GetFileName).OrderBy(a => a));

                // OverWriteLicenseCommand and the wizard's Replace.
                using (InstallLicenseModel model = new InstallLicenseModel())
                {
                    // The machine's files and assignments are removed before the overwrite install
                    // puts 300-0 in their place.
                    model.RemoveExistingFileAndUpdateDataModelOnOverwrite(pc);
                }

                Assert.Equal(string.Empty, InstallLicenseModel.UpdateTheServerConfigurationFileInOverwrite(pc, duplicate));
                Assert.Equal(string.Empty, InstallLicenseModel.InstallLicenseFileBasedOnMachineType(pc, duplicate, duplicate.LicenseFilePathInInventory, LicenseInstallType.OverWrite, true));
                Assert.Equal(new[] { "300-0.lic" }, Directory.GetFiles(pc.LicenseFilePath).Select(Path.GetFileName));
                // After the overwrite, only 300-0 is on disk and assigned.
                Assert.Equal(new[] { "300-0" }, ManageDataModel.AssignedLicenses.Select(a => a.SerialNumber));

                // AppendLicenseCommand on this PC's license server: it has this PC's products.
                LicenseNode served = Stock(data, "S1", "S1_ANY_v11.1", "Server");
                InstallLicenseModel.InstallLicenseFileBasedOnMachineType(server, served, served.LicenseFilePathInInventory, LicenseInstallType.INSTALL_ACTION, true);
                // MachinesCollection[1] is the server, because Machines registers it second.
                LicenseViewModel view = Select(Stock(data, "S2", "S2_ANY_v11.1", "Server"), ManageDataModel.MachinesCollection[1]);
                List<string> messages = new List<string>();
                view.OperationResultEventHandler += (sender, e) => messages.Add((string)sender);
                // The first append is expected to fail, because the server shows no supported
                // products.
                view.AppendLicenseCommand.Execute(null);
                // Creating the key under HKLM needs the right to write the local machine registry;
                // after Refresh the same append is expected to pass.
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ixvoto\LicenseManagerTestProduct").Close();
                try
                {
                    ManageDataModel.Refresh();
                    // After Refresh the collection holds new machine objects, so the server is
                    // selected again from it together with the same license.
                    Select(LicenseViewModel.SelectedLicense, ManageDataModel.MachinesCollection[1]);
                    view.AppendLicenseCommand.Execute(null);
                }
                finally
                {
                    // The finally block removes the key even if the append throws; false means a
                    // missing key raises no error.
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ixvoto\LicenseManagerTestProduct", false);
                }

                // The refused append reports the products message and the one that passes reports
                // an empty string; the server file then holds S1 followed by S2.
                Assert.Equal(new[] { "Install License failed. Supported products are not installed.", string.Empty }, messages);
                Assert.Equal(new[] { "S1", "S2" }, Serials(server));
            }
        }

        [Fact]
        public void ServerConfigurationFollowsItsLicenses()
        {
            using (TestData data = new TestData())
            {
                Machine pc, server;
                Machines(data, out pc, out server);
                LicenseNode first = Stock(data, "S1", "S1_ANY_v11.1", "Server");
                LicenseNode second = Stock(data, "S2", "S2_ANY_v11.1", "Server");
                InstallLicenseModel.InstallLicenseFileBasedOnMachineType(server, first, first.LicenseFilePathInInventory, LicenseInstallType.INSTALL_ACTION, true);
                // S2 is added to the server file after S1 with the Add install type.
                InstallLicenseModel.InstallLicenseFileBasedOnMachineType(server, second, second.LicenseFilePathInInventory, LicenseInstallType.Add, true);
                string options = Path.Combine(data.Root, "Data", "LicenseServerConfiguration.xml");
                Func<string, XElement> row = feature => new XElement("LicenseServerConfigurationNode", new XElement("LicenseOptionName", "INCLUDE"), new XElement("FeatureName", feature));
                // The options file is written by hand with one INCLUDE row for each feature under
                // this server.
                new XDocument(new XElement("LicenseServerConfiguration", new XElement("Server", new XAttribute("Name", Host), row("S1_ANY_v11.1"), row("S2_ANY_v11.1")))).Save(options);
                Func<IEnumerable<string>> features = () => XDocument.Load(options).Descendants("FeatureName").Select(a => a.Value);

                // The uninstall path of UninstallSingleLicenseCommand and of the wizard for a server.
                using (LicenseModel model = new LicenseModel())
                {
                    Assert.Equal(string.Empty, model.DeleteAndUpdateSelectedLicenseContent(second, server));
                }

                // Removing S2 from the server file and then updating the configuration leaves only
                // S1's INCLUDE row.
                new LicenseServerModel().UpdateLicenseServerConfigOnUninstallSingleLicense(server, second);
                Assert.Equal(new[] { "S1" }, Serials(server));
                Assert.Equal(new[] { "S1_ANY_v11.1" }, features());
                // The overwrite configuration update is expected to clear every remaining row,
                // including the one for S1.
                InstallLicenseModel.UpdateTheServerConfigurationFileInOverwrite(server, second);
                Assert.Empty(features());
                using (InstallLicenseModel model = new InstallLicenseModel())
                {
                    // Uninstalling all of the server's licenses removes its Server element and
                    // every assignment.
                    Assert.Equal(string.Empty, model.UninstallAllLicensesFromSelectedMachine(server, new ObservableCollection<LicenseNode> { first }));
                }

                Assert.Empty(XDocument.Load(options).Root.Elements());
                Assert.Empty(ManageDataModel.AssignedLicenses);

                // A feature description ending in USER_BASED is expected to mark the component as
                // named user or device; the plain server license S1 is not.
                Feature named = new Feature { Description = "INCREMENT Seat ELLELIX 1.0 permanent 5 USER_BASED" };
                Assert.True(LicenseServerModel.LicenseComponentNamedUserOrDevice(new LicenseNode { FeaturesList = new List<Feature> { named } }));
                Assert.False(LicenseServerModel.LicenseComponentNamedUserOrDevice(first));
            }
        }

        [Fact]
        public void UninstallCommandsTakeLicensesOffTheMachineAndTheStore()
        {
            using (TestData data = new TestData())
            {
                Machine pc, server;
                Machines(data, out pc, out server);
                LicenseNode local = Stock(data, "100-0", "Runtime");
                LicenseNode first = Stock(data, "S1", "S1_ANY_v11.1", "Server");
                LicenseNode second = Stock(data, "S2", "S2_ANY_v11.1", "Server");
                foreach (LicenseNode license in new[] { local, first, second })
                {
                    // 100-0 goes to the folder machine; S1 and S2 go to the server file.
                    InstallLicenseModel.InstallLicenseFileBasedOnMachineType(license == local ? pc : server, license, license.LicenseFilePathInInventory, LicenseInstallType.INSTALL_ACTION, true);
                }

                LicenseViewModel view = Select(Stored("100-0"), pc);
                List<string> messages = new List<string>();
                view.OperationResultEventHandler += (sender, e) => messages.Add((string)sender);
                // Uninstalling the selected license from the folder machine deletes its file.
                view.UninstallSingleLicenseCommand.Execute(null);
                Assert.Empty(Directory.GetFiles(pc.LicenseFilePath));

                LicenseViewModel.ManageMachineFromPurchase = server;
                // Removing from the server takes off both S1 and S2. The second call finds nothing
                // to remove and reports that no licenses are available.
                view.RemoveLicenseFromMachine();
                Assert.Empty(Serials(server));
                Assert.Empty(ManageDataModel.AssignedLicenses);
                view.RemoveLicenseFromMachine();

                // A remote machine: only the store forgets the license.
                Machine remote = new Machine { MachineName = "REMOTEPC", RemoteMachine = true, LicenseFilePath = Path.Combine(data.Root, "remote.lic") };
                // The remote machine is appended to the machines already stored, so the folder
                // machine and the server stay registered.
                ManageDataModel.WriteMachines(ManageDataModel.ReadMachines().Concat(new[] { remote }));
                using (LicenseModel model = new LicenseModel())
                {
                    model.UpdateLicenseDataModel(remote, local, true);
                }

                Select(Stored("100-0"), remote);
                view.UninstallSingleLicenseCommand.Execute(null);
                Assert.Empty(ManageDataModel.AssignedLicenses);

                // A license that has left the inventory meanwhile: the store's refusal is reported.
                Select(new LicenseNode { ComponentName = "Gone", SerialNumber = "900-0" }, remote);
                view.UninstallSingleLicenseCommand.Execute(null);
                // One message for each command in order: folder uninstall, server removal,
                // repeated removal, remote uninstall, and the license missing from the inventory.
                Assert.Equal(new[] { string.Empty, string.Empty, "UninstallLicense Failed. License(s) are not available for selected machine", string.Empty, "Update license failed. License 'Gone' is not available in the inventory." }, messages);
            }
        }

        [Fact]
        public void ReorderRewritesTheFileAndTheStoreWithExpiredLicensesLast()
        {
            using (TestData data = new TestData())
            {
                Machine pc, server;
                Machines(data, out pc, out server);
                // E1 expired in 2000; it is put in the inventory and written into the server file
                // by hand rather than installed.
                LicenseNode expired = Stock(data, "E1", "E1_ANY_v11.1", "Server", "1-jan-2000");
                foreach (string serial in new[] { "A1", "B1" })
                {
                    LicenseNode license = Stock(data, serial, serial + "_ANY_v11.1", "Server");
                    InstallLicenseModel.InstallLicenseFileBasedOnMachineType(server, license, license.LicenseFilePathInInventory, LicenseInstallType.INSTALL_ACTION, true);
                }

                // E1's block is put in front of A1 and B1, so the file starts with the expired
                // license.
                File.WriteAllText(server.LicenseFilePath, File.ReadAllText(expired.LicenseFilePathInInventory) + File.ReadAllText(server.LicenseFilePath));
                using (LicenseModel model = new LicenseModel())
                {
                    model.UpdateLicenseDataModel(server, expired, true);
                }

                LicenseOrderViewModel order = new LicenseOrderViewModel();
                Select(Stock(data, "D1", "D1_ANY_v11.1", "Server"), server);
                // In ImportLicense mode the new D1 follows the installed A1 and B1, and the
                // expired E1 is moved to the end. D1 is selected, and it cannot move down because
                // only an expired license is below it.
                Assert.Equal(string.Empty, order.PopulateLicenseData(LicenseInstallType.ImportLicense.ToString()));
                Assert.Equal("A1 B1 D1 E1", Order(order.InstalledLicenseList));
                Assert.Equal("D1", order.SelectedInstalledLicense.SerialNumber);
                Assert.False(order.CanMoveDownButtonEnable);

                order.PageUpCommand.Execute(null);
                order.LicenseMoveDownCommand.Execute(null);
                // PageUp moves D1 to the top (D1 A1 B1 E1), then MoveDown gives A1 D1 B1 E1.
                Assert.Equal("A1 D1 B1 E1", Order(order.InstalledLicenseList));
                order.SelectedInstalledLicense = order.InstalledLicenseList.First();
                // PageDown moves A1 to the bottom of the valid licenses, above E1: D1 B1 A1 E1.
                order.PageDownCommand.Execute(null);
                order.SelectedInstalledLicense = order.InstalledLicenseList.Last();
                // Moving E1 up changes nothing: the expired license stays last.
                order.LicenseMoveUpCommand.Execute(null);
                string result = null;
                order.RefreshEventHandler += (sender, e) => result = (string)sender;
                // LicenseOrderCommand writes the new order to the server file and to
                // MachineLicenses.xml, then reports an empty result through RefreshEventHandler.
                order.LicenseOrderCommand.Execute(null);

                Assert.Equal(string.Empty, result);
                Assert.Equal("D1 B1 A1 E1", string.Join(" ", Serials(server)));
                Assert.Equal("D1 B1 A1 E1", string.Join(" ", XDocument.Load(Path.Combine(data.Root, "Data", "MachineLicenses.xml")).Descendants("License").Select(a => (string)a.Attribute("SerialNumber"))));

                Select(null, new Machine { MachineName = Host, LicenseFilePath = Path.Combine(data.Root, "none.lic") });
                // A license file path that does not exist fails with the access message.
                Assert.Equal("ReOrderLicense Failed. Unable to access the license file.", order.PopulateLicenseData("ReOrder"));

                // A file of expired licenses only: the first is selected and none can move.
                string expiredOnly = Path.Combine(data.Root, "expired.lic");
                File.WriteAllText(expiredOnly, File.ReadAllText(expired.LicenseFilePathInInventory));
                Select(null, new Machine { MachineName = Host, LicenseFilePath = expiredOnly });
                Assert.Equal(string.Empty, order.PopulateLicenseData("ReOrder"));
                // With only expired licenses, the first one is selected and both move buttons stay
                // disabled.
                Assert.Equal("E1", order.SelectedInstalledLicense.SerialNumber);
                Assert.False(order.CanMoveUpButtonEnable || order.CanMoveDownButtonEnable);

                // The model clears the detail views, loaded or not.
                order.ClearAllTheValues();
                Assert.Empty(order.InstalledLicenseList);
                Assert.Empty(order.ActiveFeaturesList);
                // ClearAllTheValues is expected to run without error on a model that never loaded
                // data.
                new LicenseOrderViewModel().ClearAllTheValues();
            }
        }

        /// <summary>Registers this PC: a machine with a license folder and a license server with a single license file.</summary>
        private static void Machines(TestData data, out Machine pc, out Machine server)
        {
            Directory.CreateDirectory(Path.Combine(data.Root, "pc"));
            Directory.CreateDirectory(Path.Combine(data.Root, "server"));
            // Both entries share the host name; their order matters, because the tests take
            // MachinesCollection[0] as the folder machine and [1] as the server. ServiceVersion
            // 11.1 serves licenses of version v11.1.
            ManageDataModel.WriteMachines(new[]
            {
                new Machine { MachineName = Host, LicenseFilePath = Path.Combine(data.Root, "pc"), ProductsList = new List<Product> { new Product { ProductName = "Runtime" } } },
                new Machine { MachineName = Host, NodeType = MachineOrLicenseType.Server, ServiceName = "LMServer", ServiceVersion = "11.1", LicenseFilePath = Path.Combine(data.Root, "server", "license.lic") }
            });
            // The machines are taken back from the collection, so the tests use the store's own
            // instances.
            pc = ManageDataModel.MachinesCollection[0];
            server = ManageDataModel.MachinesCollection[1];
        }

        /// <summary>Puts a license into the inventory as the import does: its own file under Inventory\Unassigned.</summary>
        private static LicenseNode Stock(TestData data, string serial, string component, string type = "Local", string expiry = "31-dec-2099")
        {
            string path = Path.Combine(data.Root, "Inventory", "Unassigned", serial + ".lic");
            // Server licenses get the ServerName ANY and ServerVersion v11.1 headers; other
            // licenses get none, and the default expiry is 31-dec-2099.
            File.WriteAllText(path, TestData.LicenseBlock(serial, component, type, expiry, type == "Server" ? "# ServerName: ANY\n# ServerVersion: v11.1\n" : string.Empty));
            LicenseNode license = LicenseFile.Read(path)[0];
            license.LicenseFilePathInInventory = path;
            // The license is appended to the stored list, and Stored returns the store's copy
            // rather than the node read from the file.
            ManageDataModel.WriteLicenses(ManageDataModel.ReadLicenses().Concat(new[] { license }));
            return Stored(serial);
        }

        /// <summary>Sets the selections of the purchase tab, as its view would.</summary>
        private static LicenseViewModel Select(LicenseNode license, Machine machine)
        {
            LicenseViewModel.SelectedTabItem = "Purchase";
            // Resetting InstallType and IsInstallStartedForSingleNode keeps a flag left by an
            // earlier install from changing this one.
            LicenseViewModel.InstallType = false;
            LicenseViewModel.IsInstallStartedForSingleNode = false;
            LicenseViewModel.SelectedLicense = license;
            LicenseViewModel.ManageMachineFromPurchase = machine;
            // The same machine is selected both as the purchase tab's machine and as the assign-to
            // machine, because different commands read different ones.
            MachineViewModel.SelectedAssignToNodeMachine = machine;
            return TestData.WithoutConstructor<LicenseViewModel>();
        }

        private static LicenseNode Stored(string serial)
        {
            // Single throws if the serial is missing or stored twice.
            return ManageDataModel.PurchaseLicenses.Single(a => a.SerialNumber == serial);
        }

        private static IEnumerable<string> Serials(Machine machine)
        {
            // Reads the machine's license path as one license file, so it fits the server entry;
            // the folder machine's path is a directory.
            return LicenseFile.Read(machine.LicenseFilePath).Select(a => a.SerialNumber);
        }

        private static string Order(IEnumerable<LicenseNode> licenses)
        {
            return string.Join(" ", licenses.Select(a => a.SerialNumber));
        }
    }
}
