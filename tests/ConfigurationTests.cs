/*
 * Tests switching the License Manager's configuration mode against the real HKLM registry and
 * isolated storage. The constructor copies every value under the product key before a test runs,
 * and Dispose deletes that key and the test product key, then writes the copied values back, so
 * each test starts from what it sets itself. The tests drive the mode entry, the single-node,
 * master and client switches through their models, data-file validation reached by reflection,
 * wizard preferences, and refusing this PC as its own master.
 */
namespace LicenseManager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Reflection;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerViewModel;
    using Microsoft.Win32;
    using Xunit;

    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// The product key under HKLM that the mode and node configuration tests read and write.
        /// </summary>
        private const string Key = @"SOFTWARE\Ixvoto\LicenseManager";

        /// <summary>The License Manager's registry values before the test, put back after it.</summary>
        private readonly Dictionary<string, object> savedValues = new Dictionary<string, object>();

        public ConfigurationTests()
        {
            // A missing key gives an empty snapshot. Dispose then writes nothing back, and the key
            // stays deleted.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
            {
                foreach (string name in key == null ? new string[0] : key.GetValueNames())
                {
                    // Only the values directly under the key are kept. Its subkeys are not copied.
                    this.savedValues[name] = key.GetValue(name);
                }
            }
        }

        private static string ModeOf(string machineName)
        {
            return new DiscoveryMasterModel().ValidateMachineByRegistryReading(machineName);
        }

        public void Dispose()
        {
            // Passing false means a key that is already gone raises no exception. This matters
            // when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            // This key is created by the single-node test so that the product appears in the
            // scanned products list.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ixvoto\LicenseManagerTestProduct", false);
            if (this.savedValues.Count > 0)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
                {
                    foreach (KeyValuePair<string, object> value in this.savedValues)
                    {
                        key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }

        [Fact]
        public void ModeAndNodeConfigurationAreReadBackForThisPC()
        {
            ConfigurationModeViewModel configuration = new ConfigurationModeViewModel();
            // The key is deleted after the view model is built, so the first read sees no entry
            // whatever the constructor wrote.
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Assert.Equal(string.Empty, ModeOf(Environment.MachineName));

            configuration.CreateModeRegistryEntry(ConfigurationModeType.Master.ToString());
            configuration.CreateNodeConfiguration("MASTER1", "Purchase");
            Assert.Equal("Master", ModeOf(Environment.MachineName.ToLowerInvariant()));
            // The first argument of CreateNodeConfiguration is the one stored as the MasterNode
            // value.
            Assert.Equal("MASTER1", Registry.LocalMachine.OpenSubKey(Key).GetValue("MasterNode"));

            // Storing the persistence value resets MasterNode to empty and GroupStatus to "None",
            // as the next two asserts check.
            WizardModeViewModel.StorePersistenceValue();
            Assert.Equal(string.Empty, Registry.LocalMachine.OpenSubKey(Key).GetValue("MasterNode"));
            Assert.Equal("None", Registry.LocalMachine.OpenSubKey(Key).GetValue("GroupStatus"));
        }

        [Fact]
        public void SingleNodeSwitchEntersThisPCAndReportsItsLicenses()
        {
            using (TestData data = new TestData())
            {
                string licensePath = Path.Combine(data.Root, "License");
                Directory.CreateDirectory(licensePath);
                data.WriteLicense(Path.Combine("License", "old.lic"), "100-1", "Client", expiry: "1-jan-2000");
                File.WriteAllText(Path.Combine(licensePath, "broken.lic"), "not a license");
                // Close is called at once because only the key's existence is needed, not an open
                // handle.
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ixvoto\LicenseManagerTestProduct").Close();

                // The steps of ConfigurationModeViewModel.LoadSingleNodeCommand after the service.
                string message;
                // The model is disposed before the asserts, so they read what the switch stored
                // rather than what the live model holds.
                using (SingleNodeModel model = new SingleNodeModel())
                {
                    model.RemoveInvalidServicesRelatedServerMachines();
                    message = model.TurnAsSingleNode();
                }

                Assert.Equal("License Manager is configured as Single Node.", message);
                Assert.True(File.Exists(Path.Combine(data.Root, "Data", "Machines.xml")));
                // Single fails unless the switch left exactly one machine, this PC, in the
                // collection.
                Machine thisPC = ManageDataModel.MachinesCollection.Single();
                Assert.Equal(Environment.MachineName, thisPC.MachineName);
                Assert.Equal(licensePath, thisPC.LicenseFilePath);
                Assert.True(thisPC.HasInvalidLicense && !thisPC.RemoteMachine);
                Assert.Contains(thisPC.ProductsList, a => a.ProductName.ToUpperInvariant() == "LICENSEMANAGERTESTPRODUCT");
                Assert.True(MachineModel.IsContainsInvalidlicense && ImportLicenseModel.IsContainsExpiredlicense);
                Assert.Equal("None", ModeOf(Environment.MachineName));
                Assert.True(SingleNodeModel.CanTurnAsSingleNode());

                // A second machine is added by name, once; then this PC can't turn single node.
                using (SingleNodeModel model = new SingleNodeModel())
                {
                    model.AddMachinesOnSingleNodeConfiguration("HOST2");
                    // The lower-case repeat must add nothing. The count at 493 stays 2, so names
                    // are matched without regard to case.
                    model.AddMachinesOnSingleNodeConfiguration("host2");
                }

                Machine host2 = ManageDataModel.MachinesCollection.Single(a => a.MachineName == "HOST2");
                // A remote machine gets a UNC license path on its own host, for example
                // \\HOST2\...
                Assert.True(host2.RemoteMachine && host2.LicenseFilePath.StartsWith(@"\\HOST2\", StringComparison.Ordinal));
                Assert.Equal(2, ManageDataModel.MachinesCollection.Count);
                // Once a second machine is present, this PC can no longer turn single node.
                Assert.False(SingleNodeModel.CanTurnAsSingleNode());
            }
        }

        [Fact]
        public void MasterAndClientSwitchesKeepTheModeAndClearOldFindings()
        {
            using (TestData data = new TestData())
            {
                string broken = Path.Combine(data.Root, "License", "broken.lic");
                Directory.CreateDirectory(Path.GetDirectoryName(broken));
                File.WriteAllText(broken, "not a license");
                using (SingleNodeModel model = new SingleNodeModel())
                {
                    // This run leaves the invalid-license finding from broken.lic. The master
                    // switch below must clear it.
                    model.TurnAsSingleNode();
                }

                // The broken file is replaced by a valid one, so a fresh scan during TurnAsMaster
                // finds nothing invalid or expired.
                File.Delete(broken);
                data.WriteLicense(Path.Combine("License", "ok.lic"), "200-1", "Client");

                string message;
                using (MachineModel model = new MachineModel())
                {
                    message = model.TurnAsMaster();
                }

                Assert.Equal("License Manager is configured as Master Node.", message);
                Assert.False(MachineModel.IsContainsInvalidlicense || ImportLicenseModel.IsContainsExpiredlicense);
                Assert.False(ManageDataModel.MachinesCollection.Single().HasInvalidLicense);
                Assert.Equal("Master", ModeOf(Environment.MachineName));

                using (MachineModel model = new MachineModel())
                {
                    // The client switch is checked only through the stored mode.
                    model.TurnAsClient();
                }

                Assert.Equal("Client", ModeOf(Environment.MachineName));
            }
        }

        [Fact]
        public void ValidatingTheDataFilesMakesEachOfThemWritable()
        {
            using (TestData data = new TestData())
            {
                string dataPath = Path.Combine(data.Root, "Data");
                string machineLicenses = Path.Combine(dataPath, "MachineLicenses.xml");
                File.WriteAllText(machineLicenses, "<MachineLicenses />");
                File.SetAttributes(machineLicenses, FileAttributes.ReadOnly);
                // TestData.WithoutConstructor supplies the instance. The private data-path field
                // is set by reflection so the private validation runs against the test folder.
                ConfigurationModeViewModel configuration = TestData.WithoutConstructor<ConfigurationModeViewModel>();
                typeof(ConfigurationModeViewModel).GetField("licenseManagerDataPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configuration, dataPath);

                // The step of the mode switches after the service.
                typeof(ConfigurationModeViewModel).GetMethod("ValidateDataFilesForLicenseManager", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(configuration, null);

                // Validation leaves nine XML files in the folder, counting the MachineLicenses.xml
                // written above.
                Assert.Equal(9, Directory.GetFiles(dataPath, "*.xml").Length);
                // The read-only attribute set at 542 must be cleared, along with that of every
                // other file.
                Assert.All(Directory.GetFiles(dataPath), file => Assert.False(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly)));
            }
        }

        [Fact]
        public void WizardPreferencesAreKeptAndAdvancedModeClosesTheWizard()
        {
            WizardModeViewModel wizard = new WizardModeViewModel();
            try
            {
                wizard.IsChecked = true;
                wizard.WizardModeType = "Multiple";
                // Executing ItemChangedCommand stores the preferences. A new instance reads them
                // back, with WizardViewType following IsChecked.
                wizard.ItemChangedCommand.Execute(null);
                WizardModeViewModel again = new WizardModeViewModel();
                Assert.True(again.IsChecked && again.WizardViewType);
                Assert.Equal("Multiple", again.WizardModeType);

                object sender = null;
                again.SingleNodeWizardModeEventHandler += (s, e) => sender = s;
                // AdvancedModeCommand raises SingleNodeWizardModeEventHandler with the string
                // "Close" as its sender.
                again.AdvancedModeCommand.Execute(null);
                Assert.Equal("Close", sender);

                // A truncated file, or a Type that is no boolean, leaves the defaults and the wizard starts.
                foreach (string broken in new[] { "<LicenseManager><WizardConfig", "<LicenseManager><WizardConfig Type=\"maybe\" Mode=\"Multiple\" /></LicenseManager>" })
                {
                    // FileMode.Create truncates any earlier file, so each broken text fully
                    // replaces the stored one.
                    using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("LicenseManagerConfiguration.xml", FileMode.Create, wizard.StorageFile)))
                    {
                        writer.Write(broken);
                    }

                    // A load that fails falls back to the "Single" default.
                    Assert.Equal("Single", new WizardModeViewModel().WizardModeType);
                }
            }
            finally
            {
                // The preference file is removed even when an assert fails, so later runs start
                // with the defaults.
                wizard.StorageFile.DeleteFile("LicenseManagerConfiguration.xml");
            }
        }

        [Fact]
        public void ThisPCIsRefusedAsItsOwnMasterAndTheWaitEnds()
        {
            SelectMasterNodeViewModel selectMaster = new SelectMasterNodeViewModel();
            object error = null;
            selectMaster.ConfigurationModelErrorEventHandler += (s, e) => error = s;
            // Dns.GetHostName is this PC's own name, which must be refused as its master.
            selectMaster.SelectedMasterNode = System.Net.Dns.GetHostName();

            selectMaster.LostFocusCommand.Execute(null);

            // The refusal is reported through ConfigurationModelErrorEventHandler with
            // "masternode" as the sender.
            Assert.Equal("masternode", error);
            // IsWaiting false shows the refusal also ends the wait state.
            Assert.False(selectMaster.IsWaiting);
        }
    }
}
