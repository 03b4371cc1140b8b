/*
 * Exercises the license server view models and data models against a temporary folder owned by
 * TestData. Server writes a license file, Machines.xml and LicenseConfiguration.xml, then calls
 * ManageDataModel.Refresh. License builds the matching LicenseNode, and OptionsOf sets static
 * selections before it builds an options view model. Selections and the grid-changed flag are
 * static, so each test keeps this order: write data, refresh, select, then
 * CreateServerLicenseOptions.
 */
namespace LicenseManager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerViewModel;
    using Xunit;

    public class LicenseServerTests
    {
        /// <summary>
        /// Passed to FetchLicenseServerUsage2 as the server's display name; it appears word for
        /// word in the error prefix asserted in AServerThatCannotBeReadGivesTheReason.
        /// </summary>
        private const string ServerName = "ElleLix License Server";

        /// <summary>
        /// A server entry of this PC whose license file holds two installed licenses (features Runtime
        /// and Client), with the LmutilPath setting pointed at the built lmutil stand-in.
        /// </summary>
        private static Machine Server(TestData data, string licenseType)
        {
            data.WriteLicense("server.lic", "100-1", "Runtime", licenseType, extraHeaders: "# ServerVersion: v11.1\n");
            // LicenseFilePath keeps only the path returned by the second WriteLicense call.
            Machine server = new Machine { MachineName = Environment.MachineName, NodeType = MachineOrLicenseType.Server, ServiceName = "ElleLix", ServiceVersion = "11.1",
                LicenseFilePath = data.WriteLicense("server.lic", "200-1", "Client", licenseType, extraHeaders: "# ServerVersion: v11.1\n") };
            // Serializing into an XDocument lets machine.Root be nested as an element under the
            // Site node of Machines.xml.
            XDocument machine = new XDocument();
            using (var writer = machine.CreateWriter())
            {
                new XmlSerializer(typeof(Machine)).Serialize(writer, server);
            }

            WriteData(data, "Machines.xml", new XElement("All", new XElement("Site", new XAttribute("Name", "Site01"), machine.Root)));
            // AServerThatCannotBeReadGivesTheReason rewrites this file without LmutilPath to reach
            // the "not configured" message.
            WriteData(data, "LicenseConfiguration.xml", new XElement("Configuration", new XElement("LmutilPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lmutil.exe"))));
            // Refresh is called after both data files are written, so whatever it loads reflects
            // them.
            ManageDataModel.Refresh();
            return server;
        }

        private static void WriteData(TestData data, string file, XElement root)
        {
            // Data files go under the Data subfolder, while data.Root itself is the expected
            // install path and the folder that receives ELLELIX.opt.
            root.Save(Path.Combine(data.Root, "Data", file));
        }

        private static LicenseNode License(MachineOrLicenseType licenseType, Machine server, params string[] features)
        {
            // Serial 100-1 and component Runtime match the first license Server writes; each
            // feature string becomes a Feature with only its name set.
            return new LicenseNode { ComponentName = "Runtime", SerialNumber = "100-1", LicenseType = licenseType, LicenseServerVersion = "v11.1", MachineName = server.MachineName,
                MachinesList = new List<string> { LicenseManagerUtility.FetchTheMachineName(server) }, FeaturesList = features.Select(a => new Feature { FeatureName = a }).ToList() };
        }

        private static ServerLicenseOptionsViewModel OptionsOf(LicenseNode license, Machine server)
        {
            // These statics are set before the view model is constructed and before
            // CreateServerLicenseOptions runs.
            LicenseViewModel.SelectedTabItem = "Purchase";
            LicenseViewModel.SelectedLicense = license;
            MachineViewModel.SelectedAssignToNodeMachine = server;
            ServerLicenseOptionsViewModel options = new ServerLicenseOptionsViewModel();
            options.CreateServerLicenseOptions();
            return options;
        }

        [Fact]
        public void TestingTheServerReportsEveryCheckoutRefusedAndTheInstallPathIsItsFolder()
        {
            using (TestData data = new TestData())
            {
                Machine server = Server(data, "Server");
                LicenseServerViewModel viewModel = new LicenseServerViewModel();

                string report = viewModel.TestLicenseServer(server);

                // Count 2 means both Runtime and Client were reported; \s+ lets the refusal follow
                // on the next line.
                Assert.Equal(2, Regex.Matches(report, "\"(Runtime|Client)\" v1.0, vendor: ELLELIX, expiry: 31-dec-2099\\s+This license cannot be checked out").Count);
                Assert.True(viewModel.IsOkEnabled);
                Assert.Equal(data.Root, LicenseServerViewModel.FetchInstallPath());
            }
        }

        [Fact]
        public void UsageThroughTheStandInHasNoneInUseAndResetsAnEarlierError()
        {
            using (TestData data = new TestData())
            {
                Machine server = Server(data, "Server");
                LicenseNode license = License(MachineOrLicenseType.Server, server, "Runtime");
                // The error starts non-empty, so the Equal below shows the call clears it through
                // the ref parameter.
                string error = "an earlier error";

                ObservableCollection<LicenseServerUsage> usage = new LicenseDataModel().FetchLicenseServerUsage2(license, ServerName, ref error);

                Assert.Empty(usage);
                Assert.Equal(string.Empty, error);
            }
        }

        [Fact]
        public void AServerThatCannotBeReadGivesTheReason()
        {
            using (TestData data = new TestData())
            {
                Machine server = Server(data, "Server");
                // Without the license file the read fails, and the message combines a fixed
                // prefix, the machine name and the tool's "Cannot find license file" text.
                File.Delete(server.LicenseFilePath);
                string error = string.Empty;
                new LicenseDataModel().FetchLicenseServerUsage2(License(MachineOrLicenseType.Server, server, "Runtime"), ServerName, ref error);
                Assert.Contains("Unable to read the usage from ElleLix License Server on " + server.MachineName + ". ", error);
                Assert.Contains("Cannot find license file", error);

                new LicenseDataModel().FetchLicenseServerUsage2(new LicenseNode(), ServerName, ref error);
                // Equal rather than Contains shows the earlier message is replaced, not appended
                // to.
                Assert.Equal("The license is not installed on a license server.", error);

                WriteData(data, "LicenseConfiguration.xml", new XElement("Configuration"));
                Assert.Equal("Test license server failed. The path of lmutil is not configured.", LicenseServerModel.TestLicenseServer(server));
            }
        }

        [Fact]
        public void FeatureOptionsAreCreatedSavedToTheServerFolderResetAndRewrittenOnCancel()
        {
            using (TestData data = new TestData())
            {
                Machine server = Server(data, "NamedUserLicense");
                ServerLicenseOptionsViewModel options = OptionsOf(License(MachineOrLicenseType.Feature, server, "Runtime", "Client"), server);
                List<LicenseServerConfigurationNode> rows = options.ServerLicenseOptionsDetails.ToList();
                // With a NamedUserLicense file each feature gets entity type USER, in FeaturesList
                // order.
                Assert.Equal(new[] { "Runtime USER", "Client USER" }, rows.Select(a => a.FeatureName + " " + a.EntityType));

                rows[0].LicenseOptionName = "alice";
                rows[1].LicenseOptionName = "ALICE";
                // The match ignores case: "alice" and "ALICE" count as two entries for "Alice", so
                // this is true.
                Assert.True(options.IsDuplicateEntriesExists("Alice"));
                rows[1].LicenseOptionName = "pc7";
                rows[1].EntityType = "HOST";
                // Once the second row is renamed, "alice" occurs in only one row, so this is
                // false.
                Assert.False(options.IsDuplicateEntriesExists("alice"));
                ServerLicenseOptionsViewModel.ServerLicenseOptionsGridCellValueChanged = true;
                options.SaveServerLicenseOptionsCommand.Execute(null);

                string file = Path.Combine(data.Root, "ELLELIX.opt");
                // Each row is saved as INCLUDE, feature, entity type and name, in row order.
                string[] saved = { "INCLUDE Runtime USER alice", "INCLUDE Client HOST pc7" };
                Assert.Equal(saved, File.ReadAllLines(file));
                Assert.False(ServerLicenseOptionsViewModel.ServerLicenseOptionsGridCellValueChanged);

                rows[0].LicenseOptionName = "carol";
                options.ResetServerLicenseOptionsCommand.Execute(null);
                // Reset drops the unsaved "carol" edit and restores the saved names.
                Assert.Equal(new[] { "alice", "pc7" }, options.ServerLicenseOptionsDetails.Select(a => a.LicenseOptionName));

                options.ServerLicenseOptionsDetails.First().LicenseOptionName = "carol";
                File.Delete(file);
                options.SaveConfigurationOnCancel();
                // After the file is deleted, the rewrite on cancel yields the saved lines again,
                // not the pending "carol" edit.
                Assert.Equal(saved, File.ReadAllLines(file));
            }
        }

        [Fact]
        public void SimsciProductOptionsAreKeptForTheServiceAndTheirDuplicatesFound()
        {
            using (TestData data = new TestData())
            {
                Machine server = Server(data, "Server");
                ServerLicenseOptionsViewModel options = OptionsOf(License(MachineOrLicenseType.Simsci, server, "Runtime"), server);
                // Cast so rows can be added and removed directly through the collection.
                var rows = (ObservableCollection<SimsciLicenseProductNode>)options.SimsciLicenseProductNodeDetails;
                rows[0].EntityName = "alice";
                rows.Add(new SimsciLicenseProductNode { EntityName = "ALICE", ProductCode = "Runtime", MemberType = "USER" });
                Assert.True(options.IsDuplicateEntriesExists("Alice", "Runtime", "USER"));
                // A duplicate must match name case-insensitively plus product code and member
                // type; the same name as HOST does not count.
                Assert.False(options.IsDuplicateEntriesExists("Alice", "Runtime", "HOST"));

                rows.RemoveAt(1);
                options.SaveServerLicenseOptionsCommand.Execute(null);

                Assert.Equal(new[] { "INCLUDE Runtime USER alice" }, File.ReadAllLines(Path.Combine(data.Root, "ELLELIX.opt")));
                // A freshly built options view model reads "alice" back, so saved Simsci options
                // persist for the service.
                Assert.Equal("alice", OptionsOf(License(MachineOrLicenseType.Simsci, server, "Runtime"), server).SimsciLicenseProductNodeDetails.Single().EntityName);
            }
        }

        [Fact]
        public void AMachineWithoutTheServiceIsUnknownAndAMasterIsReachedOnlyOnItsConfiguredPort()
        {
            using (TestData data = new TestData())
            {
                // A Machine with only a name yields "UNKNOWN" as its service status.
                Assert.Equal("UNKNOWN", LicenseViewModel.ServerServiceStatusResult(new Machine { MachineName = Environment.MachineName }));

                Assert.False(SelectMasterNodeViewModel.CheckForPort(Environment.MachineName));
                // Port 0 lets the system pick a free port, which is then written as ServicePort.
                TcpListener listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();
                WriteData(data, "LicenseConfiguration.xml", new XElement("Configuration", new XElement("ServicePort", ((IPEndPoint)listener.LocalEndpoint).Port)));
                Assert.True(SelectMasterNodeViewModel.CheckForPort(Environment.MachineName));
                listener.Stop();
                // Once the listener stops, the check fails again.
                Assert.False(SelectMasterNodeViewModel.CheckForPort(Environment.MachineName));
            }
        }
    }
}
