/*
 * Checks upgrades between the levels of a batch, where serials share the part before the dash
 * (123-0, 123-1, 123-2) and one level per batch is marked active. Installed seeds the store with
 * two batches and installs 123-0 and 777 on this PC, in one license file or in a folder. Each test
 * then drives ManageUpgradeViewModel, BatchUpgradeViewModel, WizardOperationsViewModel or
 * LicenseViewModel. It reads back the license file, the machine's license order in
 * MachineLicenses.xml through Order, and the active level through Active. Select and Stored set
 * the static purchase-tab selection from the license objects that ManageDataModel.PurchaseLicenses
 * holds.
 */
namespace LicenseManager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerViewModel;
    using Xunit;

    public class UpgradeTests
    {
        [Fact]
        public void ServerUpgradeInAFolderReplacesTheFileAndAsksForAReread()
        {
            using (var data = new TestData())
            {
                string folder = Path.Combine(data.Root, "licenses");
                // A folder path makes Installed write one file per installed license, and "Server"
                // gives the machine the service svc and server components named with ANY and
                // v11.1.
                Machine server = Installed(data, folder, "Server");
                // The upgrade raises the reread event with the machine as sender, then the tree
                // refresh with an empty string as sender.
                Assert.Equal(new object[] { server, string.Empty }, ManageUpgrade(server, "123-2"));
                // In the folder, 123-2.lic takes the place of 123-0.lic, and 777.lic is left
                // alone.
                Assert.Equal(new[] { "123-2.lic", "777.lic" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(a => a));
                Assert.Equal("123-2", LicenseFile.Read(Path.Combine(folder, "123-2.lic")).Single().SerialNumber);
                // The machine's key is its name with the service in parentheses; in the store,
                // 123-2 takes 123-0's place ahead of 777.
                Assert.Equal(Environment.MachineName + "(svc): 123-2 777", LicenseManagerUtility.FetchTheMachineName(server) + ": " + Order(server));
                // The upgrade also moves batch 123's active flag from 123-0 to 123-2.
                Assert.Equal("123-2", Active("123"));
            }
        }

        [Fact]
        public void UpgradeOfALevelMissingFromTheLicenseFileChangesNothing()
        {
            using (var data = new TestData())
            {
                string file = Path.Combine(data.Root, "this.lic");
                Machine machine = Installed(data, file, "Local");
                // The license file is emptied after installing, so the installed level 123-0 is no
                // longer in it when the upgrade runs.
                File.WriteAllText(file, string.Empty);
                // No event is raised, the store keeps 123-0 before 777, and 123-0 stays active.
                Assert.Empty(ManageUpgrade(machine, "123-1"));
                Assert.Equal("123-0 777", Order(machine));
                Assert.Equal("123-0", Active("123"));
            }
        }

        [Fact]
        public void BatchUpgradeFillsTheGridsAndRunsTheQueuedUninstalledBatch()
        {
            using (var data = new TestData())
            {
                Machine machine = Installed(data, Path.Combine(data.Root, "this.lic"), "Local");
                var batch = new BatchUpgradeViewModel();
                // Each batch gets one row, preset to its highest level with the Start image. The
                // uninstalled batch 456 goes into UpgradeNonAssignedLicenseCollection, and batch
                // 123, installed on this PC, goes into UpgradeAssignedLicenseCollection.
                batch.PopulateUpgradesCollection();
                ManageUpgrades uninstalled = batch.UpgradeNonAssignedLicenseCollection.Single();
                ManageUpgrades installed = batch.UpgradeAssignedLicenseCollection.Single();
                // The installed row also carries the machine key the upgrade applies to.
                Assert.Equal("456-1 Start", Row(uninstalled));
                Assert.Equal("123-2 Start " + LicenseManagerUtility.FetchTheMachineName(machine), Row(installed) + " " + installed.MachineName);

                // The combo boxes: the installed level and the active level are not upgrades.
                batch.SelectedAssignedComponent = installed.LicenseCollection.Single(a => a.SerialNumber == "123-0");
                batch.PopulateAssignedLicenseData();
                Assert.Equal("123-0 Stop", Row(installed));
                // Choosing 456-0, which is already active, also shows Stop and disables OK;
                // choosing 456-1 again brings back Start and enables OK.
                batch.SelectedNonAssignedComponent = uninstalled.LicenseCollection.Single(a => a.SerialNumber == "456-0");
                Assert.Equal("456-0 Stop False", Row(uninstalled) + " " + batch.CanOkButtonEnable);
                batch.SelectedNonAssignedComponent = uninstalled.LicenseCollection.Single(a => a.SerialNumber == "456-1");
                Assert.Equal("456-1 Start True", Row(uninstalled) + " " + batch.CanOkButtonEnable);

                var events = new List<string>();
                // All four events go into one list so their order can be checked: start reports a
                // maximum, value reports the current step, complete reports the message or null,
                // and refresh reports its sender.
                batch.UpgradeProcessStart += (s, e) => events.Add(e.MaxValue + " " + e.LicenseUpgradeMessage);
                batch.UpgradeProcessValue += (s, e) => events.Add(e.CurrentValue + " " + e.LicenseUpgradeMessage);
                batch.UpgradeProcessComplete += (s, e) => events.Add("complete " + (e == null ? null : e.LicenseUpgradeMessage));
                batch.TreeRefreshEventHandler += (s, e) => events.Add("refresh " + s);
                // The assigned row was left at Stop, so only the uninstalled batch runs. The run
                // gives a start with maximum 3, steps 1 and 2, a completion with an empty message
                // and a refresh.
                batch.ManageBatchUpgradeLicenses();
                Assert.Equal(
                    new[] { "3 Upgrade for unassigned linceses is started.", "1 Upgrade for uninstalled licenses is started.", "2 Upgrade for uninstalled licenses is completed.", "complete ", "refresh " },
                    events);
                Assert.Equal(string.Empty, batch.ErrorMessages.ToString());
                // 456-1 becomes active in its batch, while batch 123 stays at 123-0.
                Assert.Equal("456-1", Active("456"));
                Assert.Equal("123-0", Active("123"));

                // The queued level has left the inventory meanwhile.
                ManageDataModel.WriteLicenses(ManageDataModel.ReadLicenses().Where(a => a.SerialNumber != "456-1"));
                events.Clear();
                batch.ManageBatchUpgradeLicenses();
                // The first two events are skipped. The rest must be the failed step, a completion
                // carrying ERROR and the refresh, with the missing serial named in ErrorMessages.
                Assert.Equal("2 Upgrade for uninstalled licenses is failed.|complete ERROR|refresh ", string.Join("|", events.Skip(2)));
                Assert.Contains("456-1 is not in the inventory.", batch.ErrorMessages.ToString());
            }
        }

        [Fact]
        public void BatchUpgradeReportsAViewThatFailsOnAProgressValueAsAFailure()
        {
            using (var data = new TestData())
            {
                Installed(data, Path.Combine(data.Root, "this.lic"), "Local");
                var batch = new BatchUpgradeViewModel();
                batch.PopulateUpgradesCollection();
                var events = new List<string>();

                // A view that touches its controls from the upgrade's thread.
                batch.UpgradeProcessValue += (s, e) => { throw new InvalidOperationException("The calling thread cannot access this object."); };
                batch.UpgradeProcessComplete += (s, e) => events.Add("complete " + (e == null ? null : e.LicenseUpgradeMessage));
                batch.TreeRefreshEventHandler += (s, e) => events.Add("refresh " + s);
                batch.ManageBatchUpgradeLicenses();
                // The exception ends the run as a failure: the completion carries ERROR, the
                // refresh still follows, and the exception's message lands in ErrorMessages.
                Assert.Equal(new[] { "complete ERROR", "refresh " }, events);
                Assert.Contains("The calling thread cannot access this object.", batch.ErrorMessages.ToString());
            }
        }

        [Fact]
        public void BatchUpgradeKeepsTheFailureOfAnEarlierUninstalledBatch()
        {
            using (var data = new TestData())
            {
                Installed(data, Path.Combine(data.Root, "this.lic"), "Local");
                // A second uninstalled batch, 789, is added with 789-0 active and 789-1 not, so
                // one run upgrades two uninstalled rows.
                ManageDataModel.WriteLicenses(ManageDataModel.ReadLicenses().Concat(new[] { Level(data, "789-0", true), Level(data, "789-1", false) }));
                var batch = new BatchUpgradeViewModel();
                batch.PopulateUpgradesCollection();
                Assert.Equal("456-1 Start|789-1 Start", string.Join("|", batch.UpgradeNonAssignedLicenseCollection.Select(Row)));

                // The first queued level has left the inventory meanwhile; the second upgrades.
                ManageDataModel.WriteLicenses(ManageDataModel.ReadLicenses().Where(a => a.SerialNumber != "456-1"));
                var completed = new List<string>();
                batch.UpgradeProcessComplete += (s, e) => completed.Add(e == null ? null : e.LicenseUpgradeMessage);
                // 789-1 succeeds after 456-1 fails, yet the single completion still reports ERROR,
                // both failure texts stay in ErrorMessages, and 789-1 becomes active.
                batch.ManageBatchUpgradeLicenses();
                Assert.Equal(new[] { "ERROR" }, completed);
                Assert.Contains("456-1 is not in the inventory.", batch.ErrorMessages.ToString());
                Assert.Contains("Upgrade for uninstalled licenses is failed.", batch.ErrorMessages.ToString());
                Assert.Equal("789-1", Active("789"));
            }
        }

        [Fact]
        public void UpgradesKeepBatchesWhoseSerialNumbersOverlapApart()
        {
            using (var data = new TestData())
            {
                string file = Path.Combine(data.Root, "this.lic");
                Machine machine = Installed(data, file, "Local");

                // 1123-0 is installed on this PC too, before 123-0 in the inventory; batch 23 is not installed.
                LicenseNode other = Level(data, "1123-0", true, LicenseManagerUtility.FetchTheMachineName(machine));
                // other is placed first, so the store lists 1123-0 ahead of 123-0, and batch 23 is
                // appended at the end.
                ManageDataModel.WriteLicenses(new[] { other }.Concat(ManageDataModel.ReadLicenses()).Concat(new[] { Level(data, "23-0", true), Level(data, "23-1", false) }));
                // The license file now holds 123-0, 777, then 1123-0.
                File.WriteAllText(file, LicenseFile.Format(LicenseFile.Read(file).Concat(new[] { other })));

                // The single upgrade offers batch 123's levels; the wizard upgrades 123-0 to 123-1.
                Select(machine, "123-0");
                var single = new ManageUpgradeViewModel();
                single.FetchUpgradeLicenseLists();
                // Only batch 123's levels are offered, highest first, and 1123-0 is not among
                // them.
                Assert.Equal("123-2 123-1 123-0", string.Join(" ", single.UpgradeLicenseCollection.Select(a => a.SerialNumber)));
                // The wizard gets both current licenses, 1123-0 and 123-0, and replaces only 123-0
                // with 123-1, keeping its place in the file.
                var wizard = new WizardOperationsViewModel { SelectedMachine = machine, CurrentLicenses = new[] { Stored("1123-0"), Stored("123-0") }, NewLicenses = new[] { Stored("123-1") } };
                wizard.WizardLaunchEventHandler += (s, e) => { };
                wizard.UpgradeComponentCommand.Execute();
                Assert.Equal("123-1 777 1123-0", string.Join(" ", LicenseFile.Read(file).Select(a => a.SerialNumber)));

                var batch = new BatchUpgradeViewModel();
                batch.PopulateUpgradesCollection();
                Assert.Equal("456-1 Start|23-1 Start", string.Join("|", batch.UpgradeNonAssignedLicenseCollection.Select(Row)));
                ManageUpgrades installed = batch.UpgradeAssignedLicenseCollection.Single();
                // Single proves 1123-0 gets no row of its own; batch 123's row starts at 123-2 and
                // lists its three levels.
                Assert.Equal("123-2 Start: 123-2 123-1 123-0", Row(installed) + ": " + string.Join(" ", installed.LicenseCollection.Select(a => a.SerialNumber)));

                // The run upgrades 123-1 to 123-2 in both the file and the store, keeps 1123-0
                // last, and makes 456-1 and 23-1 active.
                batch.ManageBatchUpgradeLicenses();
                Assert.Equal(string.Empty, batch.ErrorMessages.ToString());
                Assert.Equal("123-2 777 1123-0", string.Join(" ", LicenseFile.Read(file).Select(a => a.SerialNumber)));
                Assert.Equal("123-2 777 1123-0", Order(machine));
                Assert.Equal("456-1 23-1", Active("456") + " " + Active("23"));
            }
        }

        [Fact]
        public void NewUserUpgradesToTheNextLevelThenBatchUpgradesToTheLast()
        {
            using (var data = new TestData())
            {
                string file = Path.Combine(data.Root, "this.lic");
                Machine machine = Installed(data, file, "Local");
                // The static FetchUpgradeLicenseLists returns true for this store.
                Assert.True(BatchUpgradeViewModel.FetchUpgradeLicenseLists());
                Select(machine, "123-0");
                var single = new ManageUpgradeViewModel();
                single.TreeRefreshEventHandler += (s, e) => { };
                single.FetchUpgradeLicenseLists();
                Assert.Equal("123-2 123-1 123-0", string.Join(" ", single.UpgradeLicenseCollection.Select(a => a.SerialNumber)));
                // Choosing the middle level 123-1 upgrades by one step, and the batch run
                // afterwards goes on to 123-2.
                single.SelectedComponentForUpgrade = single.UpgradeLicenseCollection.Single(a => a.SerialNumber == "123-1");
                single.ManageUpgradeCommand.Execute(null);
                Assert.Equal("123-1 777", string.Join(" ", LicenseFile.Read(file).Select(a => a.SerialNumber)));
                Assert.Equal("123-1 777", Order(machine));
                Assert.Equal("123-1", Active("123"));

                var batch = new BatchUpgradeViewModel();
                batch.PopulateUpgradesCollection();
                Assert.Equal("123-2 Start", Row(batch.UpgradeAssignedLicenseCollection.Single()));
                batch.ManageBatchUpgradeLicenses();
                Assert.Equal(string.Empty, batch.ErrorMessages.ToString());
                Assert.Equal("123-2 777", string.Join(" ", LicenseFile.Read(file).Select(a => a.SerialNumber)));
                Assert.Equal("123-2 777", Order(machine));
                // The batch run also upgrades the uninstalled batch 456 to 456-1.
                Assert.Equal("123-2 456-1", Active("123") + " " + Active("456"));
            }
        }

        [Fact]
        public void ImportedHigherLevelIsInstalledAsAnUpgrade()
        {
            using (var data = new TestData())
            {
                string folder = Path.Combine(data.Root, "licenses");
                Machine machine = Installed(data, folder, "Local");
                // These statics are set before the command runs: the purchase tab, the selected
                // license 123-2, the target machine and the wizard flag.
                LicenseViewModel.SelectedTabItem = "Purchase";
                LicenseViewModel.SelectedLicense = Stored("123-2");
                MachineViewModel.SelectedAssignToNodeMachine = machine;
                LicenseViewModel.WizardInstall = true;
                // The view model is made without its constructor, as TestData explains; the
                // command and its result event still run on it.
                var purchase = TestData.WithoutConstructor<LicenseViewModel>();
                var results = new List<object>();
                purchase.OperationResultEventHandler += (s, e) => results.Add(s);
                // WizardInstall is static, so finally resets it even if the command throws,
                // keeping it out of later tests.
                try
                {
                    purchase.AppendLicenseCommand.Execute(null);
                }
                finally
                {
                    LicenseViewModel.WizardInstall = false;
                }

                // Installing 123-2 while 123-0 is installed acts as an upgrade: one empty-string
                // result, 123-2.lic in place of 123-0.lic, and 123-2 active.
                Assert.Equal(new object[] { string.Empty }, results);
                Assert.Equal(new[] { "123-2.lic", "777.lic" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(a => a));
                Assert.Equal("123-2", Active("123"));
            }
        }

        [Fact]
        public void WizardUpgradesAHigherLevelAndSkipsALowerOne()
        {
            using (var data = new TestData())
            {
                string file = Path.Combine(data.Root, "this.lic");
                var wizard = new WizardOperationsViewModel { SelectedMachine = Installed(data, file, "Local") };
                var pages = new List<object>();
                // Each page the wizard launches is recorded by its sender.
                wizard.WizardLaunchEventHandler += (s, e) => pages.Add(s);
                wizard.CurrentLicenses = new[] { Stored("123-0") };
                wizard.NewLicenses = new[] { Stored("123-1") };
                // Going from 123-0 to 123-1 upgrades the license and launches ProcessMoreWizard.
                wizard.UpgradeComponentCommand.Execute();
                Assert.Equal("123-1", Active("123"));

                wizard.CurrentLicenses = new[] { Stored("123-1") };
                wizard.NewLicenses = new[] { Stored("123-0") };
                // The reverse, 123-0 over the installed 123-1, launches ErrorWizard with a skip
                // message and leaves the file as 123-1 then 777.
                wizard.UpgradeComponentCommand.Execute();
                Assert.Equal(new object[] { AllWizard.ProcessMoreWizard, AllWizard.ErrorWizard }, pages);
                Assert.Contains("'Client' with serial number - 123-0 is skipped as higher version of license is already installed.", wizard.ErrorMessageText);
                Assert.Equal("123-1 777", string.Join(" ", LicenseFile.Read(file).Select(a => a.SerialNumber)));
            }
        }

        /// <summary>
        /// Levels 123-0, 123-1 and 123-2 in the inventory, 123-0 active and installed on this PC
        /// before license 777 in its license path (a single file or a folder), and the uninstalled
        /// batch 456-0 (active), 456-1.
        /// </summary>
        private static Machine Installed(TestData data, string licensePath, string type)
        {
            // "Server" gives NodeType Server and service svc; any other type gives Local with no
            // service.
            var machine = new Machine { MachineName = Environment.MachineName, NodeType = type == "Server" ? MachineOrLicenseType.Server : MachineOrLicenseType.Local, ServiceName = type == "Server" ? "svc" : string.Empty, LicenseFilePath = licensePath };
            // The key that licenses' MachinesList and the store use for this machine; for a server
            // it includes the service.
            string key = LicenseManagerUtility.FetchTheMachineName(machine);
            // Server licenses get the ANY server name and version v11.1 headers and components
            // like 123-0_ANY_v11.1; local ones are Client. 777 is Other in both cases.
            string server = type == "Server" ? "# ServerName: ANY\n# ServerVersion: v11.1\n" : string.Empty;
            var licenses = new[] { "123-0", "123-1", "123-2", "777", "456-0", "456-1" }.Select(serial =>
            {
                string component = serial == "777" ? "Other" : type == "Server" ? serial + "_ANY_v11.1" : "Client";
                LicenseNode license = LicenseFile.Parse(TestData.LicenseBlock(serial, component, type, extraHeaders: server)).Single();
                license.LicenseFilePathInInventory = Path.Combine(data.Root, "Inventory", "Unassigned", serial + ".lic");
                // Levels ending in -1 or -2 are inactive, so 123-0, 777 and 456-0 are the active
                // ones.
                license.IsActive = !serial.EndsWith("-1", StringComparison.Ordinal) && !serial.EndsWith("-2", StringComparison.Ordinal);
                // Only 123-0 and 777 are installed, both on this machine, in that order.
                license.MachinesList = serial == "123-0" || serial == "777" ? new List<string> { key } : new List<string>();
                return license;
            }).ToList();
            ManageDataModel.WriteLicenses(licenses);
            ManageDataModel.WriteMachines(new[] { machine });
            List<LicenseNode> installed = licenses.Where(a => a.MachinesList.Count > 0).ToList();
            // A path not ending in .lic is treated as a folder that gets one file per installed
            // license, named by serial; otherwise all installed licenses go into that one file.
            if (!licensePath.EndsWith(".lic", StringComparison.Ordinal))
            {
                Directory.CreateDirectory(licensePath);
                installed.ForEach(a => File.WriteAllText(Path.Combine(licensePath, a.SerialNumber + ".lic"), LicenseFile.Format(new[] { a })));
            }
            else
            {
                File.WriteAllText(licensePath, LicenseFile.Format(installed));
            }

            return machine;
        }

        /// <summary>
        /// A level of a batch of Local "Client" licenses, installed on the given machines.
        /// </summary>
        private static LicenseNode Level(TestData data, string serialNumber, bool active, params string[] machines)
        {
            LicenseNode license = LicenseFile.Parse(TestData.LicenseBlock(serialNumber, "Client")).Single();
            license.LicenseFilePathInInventory = Path.Combine(data.Root, "Inventory", "Unassigned", serialNumber + ".lic");
            license.IsActive = active;
            license.MachinesList = machines.ToList();
            return license;
        }

        /// <summary>
        /// Upgrades the level selected on the purchase tab through ManageUpgradeViewModel and gives
        /// the senders of its reread and tree refresh events.
        /// </summary>
        private static List<object> ManageUpgrade(Machine machine, string serialNumber)
        {
            // The purchase-tab selection is the installed 123-0, and the target level is the
            // serialNumber argument.
            Select(machine, "123-0");
            var upgrade = new ManageUpgradeViewModel();
            var raised = new List<object>();
            upgrade.RereadEventHandler += (s, e) => raised.Add(s);
            upgrade.TreeRefreshEventHandler += (s, e) => raised.Add(s);
            upgrade.SelectedComponentForUpgrade = Stored(serialNumber);
            upgrade.ManageUpgradeCommand.Execute(null);
            return raised;
        }

        private static void Select(Machine machine, string serialNumber)
        {
            LicenseViewModel.SelectedTabItem = "Purchase";
            LicenseViewModel.SelectedLicense = Stored(serialNumber);
            LicenseViewModel.ManageMachineFromPurchase = machine;
        }

        private static LicenseNode Stored(string serialNumber)
        {
            // Single throws unless exactly one stored license has the serial.
            return ManageDataModel.PurchaseLicenses.Single(a => a.SerialNumber == serialNumber);
        }

        private static string Active(string batch)
        {
            // StartsWith on the batch plus a dash means Active("123") leaves out 1123-0 and
            // Active("23") leaves out 123-0; several active levels would be joined with spaces.
            return string.Join(" ", ManageDataModel.ReadLicenses().Where(a => a.IsActive && a.SerialNumber.StartsWith(batch + "-", StringComparison.Ordinal)).Select(a => a.SerialNumber));
        }

        /// <summary>The machine's licenses in the store, in its order.</summary>
        private static string Order(Machine machine)
        {
            // Reads MachineLicenses.xml in the data path directly. It takes the Machine element
            // whose Name is the machine's key, then the SerialNumber of each of its License
            // elements in document order.
            XElement assignments = XDocument.Load(Path.Combine(LicenseManagerUtility.DataPath, "MachineLicenses.xml")).Root;
            return string.Join(" ", assignments.Elements("Machine").Single(a => (string)a.Attribute("Name") == LicenseManagerUtility.FetchTheMachineName(machine)).Elements("License").Select(a => (string)a.Attribute("SerialNumber")));
        }

        private static string Row(ManageUpgrades row)
        {
            // Only the state part of the image path is kept, so a path like
            // ..\Images\Server_Start.PNG gives rows such as '456-1 Start'.
            return row.SerialNumber + " " + row.ImagePath.Replace("..\\Images\\Server_", string.Empty).Replace(".PNG", string.Empty);
        }
    }
}
