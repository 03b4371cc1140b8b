/*
 * Runs license import and inventory handling against the data root of a TestData scope. Files are
 * unpacked into the import folder and turned into license nodes by LicenseViewModel or
 * LicenseModel. Those nodes are stored as files under Inventory\Unassigned and in the purchase
 * list, and then they are installed, skipped, refused or deleted. Non-public members are reached
 * through reflection where the public entry point involves UI. The helpers give each import a
 * fresh import folder and build zip archives in memory.
 */
namespace LicenseManager.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using ICSharpCode.SharpZipLib.Zip;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerModel.XmlSerializerBase;
    using LicenseManagerViewModel;
    using Xunit;

    public class ImportTests
    {
        [Fact]
        public void InDirectInstallModeTheImportedLicenseIsInstalledOnThisPC()
        {
            using (var data = new TestData())
            {
                string folder = Path.Combine(data.Root, "pc");
                Directory.CreateDirectory(folder);
                // This PC is registered with a folder license path and one product, and the
                // configuration is set to DirectInstallFromFolder, so the import itself is
                // expected to install the license here.
                ManageDataModel.WriteMachines(new[] { new Machine { MachineName = System.Environment.MachineName, LicenseFilePath = folder, ProductsList = new List<Product> { new Product() } } });
                DataFile.Save(ManageDataModel.ConfigurationFile, new XDocument(new XElement("Configuration", new XElement("ConfigurationMode", "DirectInstallFromFolder"))));
                Extract(NewImport(), data.WriteLicense("d.lic", "D1", "Client"));
                LicenseViewModel view = TestData.WithoutConstructor<LicenseViewModel>();
                // The four import events get no-op handlers; only the files and the store are
                // checked afterward.
                view.LicenseImported += (s, e) => { };
                view.ImportProgressStart += (s, e) => { };
                view.ImportUpdateProgressValue += (s, e) => { };
                view.ImportProgressComplete += (s, e) => { };

                view.CreateNonAssignedLicenseObjects();

                // The license lands in the machine's folder under its serial number, and the store
                // records this PC in the license's machine list.
                Assert.Equal(new[] { "D1.lic" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                Assert.Equal(new[] { System.Environment.MachineName }, ManageDataModel.PurchaseLicenses.Single().MachinesList);

                // The same license once more, as read from its file: its stored copy is installed already.
                string inventoryPath = ManageDataModel.PurchaseLicenses.Single().LicenseFilePathInInventory;
                LicenseNode copy = LicenseFile.Read(inventoryPath)[0];
                copy.LicenseFilePathInInventory = inventoryPath;
                // InstallLicenseForSingleNode is private, so it is invoked through reflection, and
                // its outcome is read from the private field installationResultInSingleNode.
                typeof(LicenseViewModel).GetMethod("InstallLicenseForSingleNode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { copy, MachineOrLicenseType.MachineLicense });
                Assert.Equal("Install license failed. License already installed.", typeof(LicenseViewModel).GetField("installationResultInSingleNode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view));
            }
        }

        [Fact]
        public void ExtractAllTakesTheLicenseFilesOfNestedArchives()
        {
            using (var data = new TestData())
            {
                string zip = Path.Combine(data.Root, "outer.zip");
                // The outer archive holds a.lic, a text file and a nested archive under sub/; the
                // nested archive holds b.LIC with an upper-case extension.
                File.WriteAllBytes(zip, Zip("a.lic", "x", "readme.txt", "x", "sub/inner.zip", Zip("b.LIC", "x")));
                string destination = Path.Combine(data.Root, "out");

                // The count of 2 covers a.lic and b.LIC, so the extension is matched without
                // regard to case. Each archive unpacks into a folder named after it without .zip,
                // as outer/ and outer/sub/inner/ show.
                Assert.Equal(2, ImportLicenseViewModel.ExtractAll(zip, destination));
                Assert.True(File.Exists(Path.Combine(destination, "outer", "a.lic")));
                Assert.True(File.Exists(Path.Combine(destination, "outer", "sub", "inner", "b.LIC")));
                Assert.False(File.Exists(Path.Combine(destination, "outer", "readme.txt")) || File.Exists(Path.Combine(destination, "outer", "sub", "inner.zip")));
            }
        }

        [Fact]
        public void ImportStoresEachLicenseOnceFlagsExpiredOnesAndReportsAFileThatIsNoLicense()
        {
            using (var data = new TestData())
            {
                ImportLicenseViewModel import = NewImport();
                string zip = Path.Combine(data.Root, "pack.zip");
                // A1 has the default expiry, while B1 expired in 2000 and is expected to be
                // flagged after the import.
                File.WriteAllBytes(zip, Zip("a.lic", TestData.LicenseBlock("A1", "Client"), "b.lic", TestData.LicenseBlock("B1", "Runtime", expiry: "1-jan-2000")));
                File.WriteAllText(Path.Combine(data.Root, "notes.txt"), "not a license");
                Extract(import, zip);
                // A server license with a lower-case serial and ServerName and ServerVersion
                // headers; the store is expected to hold it under a derived component name.
                Extract(import, data.WriteLicense("c.lic", "c1", "Server", "Server", extraHeaders: "# ServerName: ANY\n# ServerVersion: v11.1\n"));
                // A text file with no license block, which the import is expected to report as
                // corrupt.
                Extract(import, Path.Combine(data.Root, "notes.txt"));
                var log = new List<string>();
                var messages = new List<string>();
                LicenseViewModel view = TestData.WithoutConstructor<LicenseViewModel>();
                view.LicenseImported += (s, e) => log.Add("imported");
                view.ImportProgressStart += (s, e) => log.Add("start" + e.MaxValue);
                view.ImportUpdateProgressValue += (s, e) => log.Add("progress" + e.CurrentValue);
                view.ImportProgressComplete += (s, e) => log.Add("close");
                view.TreeRefreshEventHandler += (s, e) => log.Add("refresh");
                view.ImportCountResultEventHandler += (s, e) => { log.Add("count"); messages.Add((string)s); };
                view.ShowMessageForImportOnSingleNodeEventHandler += (s, e) => { log.Add("message"); messages.Add((string)s); };
                view.OperationResultEventHandler += (s, e) => log.Add("result" + s);

                view.CreateNonAssignedLicenseObjects();

                // The corrupt file is reported first, before start3 announces three licenses. Each
                // license then raises imported and then a progress step, and the expiry message
                // for B1 comes after the third imported and before progress3. Close, count, result
                // and refresh come last, in that order.
                Assert.Equal("message start3 imported progress1 imported progress2 imported message progress3 close count result refresh", string.Join(" ", log));
                Assert.Equal("License file 'notes.txt' is corrupt or has an invalid format.", messages[0]);
                Assert.EndsWith("license 'Runtime' with serial number - B1 is expired. ", messages[1]);
                Assert.StartsWith("3 of 3 license(s) imported.", messages[2]);
                // The server license's component is expected as C1_ANY_v11.1, which is its
                // upper-cased serial joined with the ANY and v11.1 header values, and not the
                // 'Server' it was written with.
                Assert.Equal(new[] { "A1", "B1", "C1_ANY_v11.1" }, ManageDataModel.PurchaseLicenses.Select(a => a.SerialNumber == "c1" ? a.ComponentName : a.SerialNumber).OrderBy(a => a));
                Assert.Equal("B1", ManageDataModel.PurchaseLicenses.Single(a => a.IsExpired).SerialNumber);
                Assert.True(ImportLicenseModel.IsContainsExpiredlicense);
                // Each stored license gets its own file in Unassigned: three licenses, three
                // files.
                Assert.Equal(3, Directory.GetFiles(Path.Combine(data.Root, "Inventory", "Unassigned")).Length);

                messages.Clear();
                Extract(import, zip);
                view.CreateNonAssignedLicenseObjects();
                // Importing the same zip again imports nothing and reports A1 and B1 as already
                // present, and the store keeps its three licenses.
                Assert.StartsWith("0 of 2 license(s) imported. 2 license(s) already exist", messages.Last());
                Assert.Equal(3, ManageDataModel.PurchaseLicenses.Count());
            }
        }

        [Fact]
        public void OfSeveralUpgradeLevelsInOneImportTheHighestIsActiveAndInstalled()
        {
            using (var data = new TestData())
            {
                data.WriteLicense("levels.lic", "L-3", "Client");
                data.WriteLicense("levels.lic", "L-1", "Client");
                data.WriteLicense("levels.lic", "L-3", "Runtime");
                // Every WriteLicense call to levels.lic adds a block, so the single import takes
                // four licenses: levels 3, 1 and 2 of Client and level 3 of Runtime.
                List<LicenseNode> imported = Import(data.WriteLicense("levels.lic", "L-2", "Client"));
                LicenseViewModel view = TestData.WithoutConstructor<LicenseViewModel>();

                // Every component of the active level is active, offered and installs.
                Assert.Equal(new[] { "Client", "Runtime" }, view.FetchToBeInstalledLicenses(imported).Select(a => a.ComponentName).OrderBy(a => a));
                // Only the highest level, 3, is active, and it covers both components; levels 1
                // and 2 stay inactive.
                Assert.Equal(new[] { "L-3", "L-3" }, ManageDataModel.PurchaseLicenses.Where(a => a.IsActive).Select(a => a.SerialNumber));
                string folder = Path.Combine(data.Root, "pc");
                Directory.CreateDirectory(folder);
                ManageDataModel.WriteMachines(new[] { new Machine { MachineName = System.Environment.MachineName, LicenseFilePath = folder, ProductsList = new List<Product> { new Product() } } });
                // The install reads its selections from the static tab, license and machine
                // properties, so they are set before each call.
                LicenseViewModel.SelectedTabItem = "Purchase";
                MachineViewModel.SelectedAssignToNodeMachine = ManageDataModel.MachinesCollection.Single();
                foreach (LicenseNode license in ManageDataModel.PurchaseLicenses.Where(a => a.IsActive).ToList())
                {
                    LicenseViewModel.SelectedLicense = license;
                    view.InstallLicenseOnSelectedMachine();
                }

                // Both active licenses share the serial L-3. The second file is expected to get
                // the _1 suffix, so it does not overwrite the first in the folder.
                Assert.Equal(new[] { "L-3.lic", "L-3_1.lic" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(a => a));
            }
        }

        [Fact]
        public void TheWizardImportTakesOneComponentAndHandsBackTheSkippedOnes()
        {
            using (var data = new TestData())
            {
                var messages = new List<object>();
                data.WriteLicense("two.lic", "W1", "Client");
                // In wizard mode a file with two components is refused as a whole: nothing is
                // imported, one message is raised, and the store stays empty.
                Assert.Empty(Import(data.WriteLicense("two.lic", "W2", "Runtime"), true, messages));
                Assert.Equal("Multiple license(s) can't be imported in wizard mode", messages.Single());
                Assert.Empty(ManageDataModel.PurchaseLicenses);

                string expired = data.WriteLicense("w3.lic", "W3", "Client", expiry: "1-jan-2000");
                // A single expired license is still imported in wizard mode and is marked IsAdded.
                Assert.True(Import(expired, true, messages).Single().IsAdded);
                var skipped = new List<LicenseNode>();
                // Importing the same file again adds nothing, returns W3 through
                // SkippedLicenseNodes, and raises no further message.
                Assert.Empty(Import(expired, true, messages, skipped));
                Assert.Equal("W3", skipped.Single().SerialNumber);
                Assert.Single(messages);
            }
        }

        [Fact]
        public void DeleteRemovesAnUnassignedLicenseWithItsLevelsAndFilesAndRefusesAnAssignedOne()
        {
            using (var data = new TestData())
            {
                data.WriteLicense("d.lic", "D-1", "Client");
                data.WriteLicense("d.lic", "D-2", "Client");
                // D-1 and D-2 are two levels of one Client license; E1 is a Runtime license that
                // is about to be marked as assigned.
                List<LicenseNode> imported = Import(data.WriteLicense("d.lic", "E1", "Runtime"));
                // MachineLicenses.xml is written by hand to assign E1/Runtime to PC1, and Refresh
                // makes the store reload it.
                File.WriteAllText(Path.Combine(data.Root, "Data", "MachineLicenses.xml"), "<MachineLicenses><Machine Name=\"PC1\"><License SerialNumber=\"E1\" ComponentName=\"Runtime\" /></Machine></MachineLicenses>");
                ManageDataModel.Refresh();
                MethodInfo remove = typeof(LicenseViewModel).GetMethod("RemoveLicenseBasedOnType", BindingFlags.NonPublic | BindingFlags.Static);

                // RemoveLicenseBasedOnType is a private static method, so it is invoked without a
                // target. Deleting D-2 is expected to take D-1 and both inventory files with it,
                // since afterward only E1 is stored and only E1.lic is left in Unassigned.
                Assert.Contains("'D-2' is deleted.", (string)remove.Invoke(null, new object[] { imported[1] }));
                // E1 is refused because the hand-written assignment to PC1 marks it as assigned.
                Assert.Equal("Can't delete the component 'Runtime' as it's already assigned.", remove.Invoke(null, new object[] { imported[2] }));
                Assert.Equal("E1", ManageDataModel.PurchaseLicenses.Single().SerialNumber);
                Assert.Equal(new[] { "E1.lic" }, Directory.GetFiles(Path.Combine(data.Root, "Inventory", "Unassigned")).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void TheWizardRefusesAPathThatIsNoLicenseFileAndThereIsNoCD()
        {
            ImportLicenseViewModel import = NewImport();
            // With no CD found, CDDirectoryPath is empty and CDDirectory is false.
            Assert.Equal(string.Empty, import.CDDirectoryPath());
            Assert.False(import.CDDirectory());

            // ImportSelectionExecute, which creates the import view model, reads MachineSelectionViewModel (WPF).
            var wizard = TestData.WithoutConstructor<WizardOperationsViewModel>();
            // The private field is set by hand so that the wizard uses this import model.
            typeof(WizardOperationsViewModel).GetField("importLicenseViewModelObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard, import);
            wizard.LicenseFilePath = "licenses.txt";
            // A path without the .lic extension is refused before any import is tried.
            Assert.Equal("The selected file/folder cannot be imported. Please select a license file.", wizard.ImportErrorMessage);
            wizard.LicenseFilePath = Path.Combine(import.ImportPath, "missing.lic");
            // A .lic path that does not exist passes the extension check but yields no licenses,
            // and the Next button stays disabled.
            Assert.Equal("No valid licenses available.", wizard.ImportErrorMessage);
            Assert.False(wizard.CanNextImportButtonEnable);
        }

        private static ImportLicenseViewModel NewImport()
        {
            // Deleting the import folder keeps files unpacked by an earlier import out of this
            // one.
            var import = new ImportLicenseViewModel();
            if (Directory.Exists(import.ImportPath))
            {
                Directory.Delete(import.ImportPath, true);
            }

            return import;
        }

        /// <summary>
        /// Puts a file into the import folder. The public ExtractLicenseFiles names MessageBox, which
        /// Mono cannot load, so its worker is called.
        /// </summary>
        private static void Extract(ImportLicenseViewModel import, string file)
        {
            // The last argument sends the extracted licenses to Inventory\Unassigned under
            // ApplicationRunningPath, the same folder the tests count files in.
            typeof(ImportLicenseViewModel).GetMethod("ExtractLicenseFiles", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(import, new object[] { file, string.Empty, null, null, Path.Combine(LicenseManagerUtility.ApplicationRunningPath, "Inventory", "Unassigned") });
        }

        /// <summary>
        /// Imports a file as the view models do: LicenseViewModel (wizard false) or BuildNewLicense.
        /// </summary>
        private static List<LicenseNode> Import(string file, bool wizard = false, List<object> messages = null, List<LicenseNode> skipped = null)
        {
            // Every Import starts from an empty import folder, so only the given file is
            // processed.
            Extract(NewImport(), file);
            using (var model = new LicenseModel())
            {
                // The handler is attached before VerifyForMultipleComponent runs, so a refusal
                // raised there, such as the multi-component one, is captured.
                model.ShowMessageForImportOnSingleNodeEventHandler += (s, e) => messages?.Add(s);
                model.VerifyForMultipleComponent(wizard);
                model.IsWizardMode = wizard;
                // ToList enumerates the nodes while the model is still open, before the using
                // block disposes it.
                List<LicenseNode> added = model.CreateNonAssignedLicenseNodes().ToList();
                // Skipped nodes are read after ToList, once every node has been processed.
                skipped?.AddRange(model.SkippedLicenseNodes);
                return added;
            }
        }

        /// <summary>
        /// Builds a zip of (name, text or bytes) pairs.
        /// </summary>
        private static byte[] Zip(params object[] entries)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(memory))
                {
                    // Entries alternate name and content, so the loop steps by two; an odd count
                    // would index past the end.
                    for (int index = 0; index < entries.Length; index += 2)
                    {
                        // Byte content, such as a nested archive, is written as it is; string
                        // content is encoded as ASCII.
                        byte[] bytes = entries[index + 1] as byte[] ?? Encoding.ASCII.GetBytes((string)entries[index + 1]);
                        zip.PutNextEntry(new ZipEntry((string)entries[index]));
                        zip.Write(bytes, 0, bytes.Length);
                    }
                }

                // The inner using disposes the ZipOutputStream, which finishes the archive before
                // its bytes are taken; ToArray still works on the closed MemoryStream.
                return memory.ToArray();
            }
        }
    }
}
