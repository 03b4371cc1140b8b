/*
 * Tests of inventory queries, store lookups, license groups, comments and column layout against an
 * XML data store in a TestData folder. Store writes groups, machines, five licenses and the
 * configuration file, then ManageDataModel.Refresh reloads the collections read by the static
 * LicenseViewModel queries. Its first argument is the multiple-installation setting and the rest
 * are the machines that license 100-0 is installed on. GroupView builds a LicenseViewModel with a
 * chosen group that accepts every confirmation and collects each operation result. An empty result
 * string means success.
 */
namespace LicenseManager.Tests
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerModel.XmlSerializerBase;
    using LicenseManagerViewModel;
    using Xunit;

    public class DataStoreTests
    {
        /// <summary>
        /// Short names for the two node and license types the queries are most often asked about.
        /// </summary>
        private const MachineOrLicenseType Local = MachineOrLicenseType.Local;
        private const MachineOrLicenseType Server = MachineOrLicenseType.Server;

        /// <summary>
        /// HOST1 is stored twice: as a local node, and as a license server whose key is
        /// "HOST1(LMSVC)".
        /// </summary>
        private static readonly Machine Host1 = new Machine { MachineName = "HOST1", NodeType = Local };
        private static readonly Machine Host1Server = new Machine { MachineName = "HOST1", NodeType = Server, ServiceName = "LMSVC", ServiceVersion = "v11.1" };

        /// <summary>Two machines (HOST1 with a license server), two groups, five licenses of which two are installed.</summary>
        private static void Store(string allowMultipleInstallation, params string[] client100Machines)
        {
            // The groups Default Group and Lab are both written with no parent group.
            ManageDataModel.WriteGroups(new[] { new LicenseGroup { GroupName = "Default Group" }, new LicenseGroup { GroupName = "Lab" } });
            // HOST2 has no license server, so server license 400-0, whose component names HOST2,
            // is bound to a host without one.
            ManageDataModel.WriteMachines(new[] { Host1, Host1Server, new Machine { MachineName = "HOST2", NodeType = Local } });
            ManageDataModel.WriteLicenses(new[]
            {
                License("100-0", "Client", "Local", "Default Group", client100Machines),
                License("100-1", "Client", "Local", "Default Group"),
                License("200-0", "Runtime", "Local", "Lab"),
                License("300-0", "300-0_ANY_v11.1", "Server", "Default Group", "HOST1(LMSVC)"),
                License("400-0", "400-0_HOST2_v11.1", "Server", "Lab")
            });
            // The element name is spelled as the configuration reader looks it up. "True" lets one
            // license stay installable on several machines.
            DataFile.Save(ManageDataModel.ConfigurationFile, new XDocument(new XElement("Configuration", new XElement("AllowMultilpleInstallation", allowMultipleInstallation))));
            // Without Refresh, the cached collections would still hold the data from before these
            // writes.
            ManageDataModel.Refresh();
        }

        private static LicenseNode License(string serial, string component, string type, string group, params string[] machines)
        {
            // Server licenses get a ServerVersion header of v11.1, which the version-filtered
            // queries match. Single requires that each block parses to one license.
            LicenseNode license = LicenseFile.Parse(TestData.LicenseBlock(serial, component, type, extraHeaders: type == "Server" ? "# ServerVersion: v11.1\n" : string.Empty)).Single();
            license.GroupName = group;
            // NodeName is the first machine, or null for an unassigned license.
            license.MachinesList = machines.ToList();
            license.NodeName = machines.FirstOrDefault();
            // This inventory file name is what FetchLicenseByLicensePath matches at 742
            // ("200-0.LIC" finds "200-0.lic") and what the folder install looks for at 759.
            license.LicenseFilePathInInventory = serial + ".lic";
            return license;
        }

        private static string Serials(IEnumerable<LicenseNode> licenses)
        {
            // The serial numbers are joined in query order, so the asserts also check ordering.
            return string.Join(",", licenses.Select(a => a.SerialNumber));
        }

        private static LicenseViewModel GroupView(LicenseGroupVisibleType visibleType, string selectedGroup, List<string> messages)
        {
            LicenseViewModel view = TestData.WithoutConstructor<LicenseViewModel>();
            view.SelectedGroupVisibleType = visibleType;
            typeof(LicenseViewModel).GetField("selectedGroupName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, selectedGroup);
            view.OperationResultEventHandler += (sender, e) => messages.Add((string)sender);
            // Every confirmation is answered yes, so the delete commands proceed without a dialog.
            view.ConfirmDialogEventHandler += (sender, e) => view.Result = true;
            return view;
        }

        private static string Tree(string groupName)
        {
            ObservableCollection<LicenseGroup> groups = new ObservableCollection<LicenseGroup>();
            // The list is filled with the group's descendants, parent before child, without the
            // group itself. For example, Lab gives "Tools,Bench" at 781.
            TestData.WithoutConstructor<LicenseViewModel>().FetchGroupsWithChildGroups(groupName, groups);
            return string.Join(",", groups.Select(a => a.GroupName));
        }

        [Fact]
        public void InventoryQueriesWithoutMultipleInstallation()
        {
            using (new TestData())
            {
                Store("False", "HOST1");

                // 100-0 is installed on HOST1 and so is left out. 100-1 and 200-0 have no machine.
                Assert.Equal("100-1,200-0", Serials(LicenseViewModel.FetchAllNonAssignedLicenses(Local)));
                // 300-0 is listed though installed on HOST1(LMSVC), and it comes after 400-0.
                Assert.Equal("400-0,300-0", Serials(LicenseViewModel.FetchAllNonAssignedLicenses(Server)));
                // The Group type spans local and server licenses: all that are installed anywhere.
                Assert.Equal("100-0,300-0", Serials(LicenseViewModel.FetchAllAssignedLicenses(MachineOrLicenseType.Group)));
                // Group names are matched without regard to case.
                Assert.Equal("300-0", Serials(LicenseViewModel.FetchAllAssignedGroupLicenses("default group", Server)));
                Assert.Equal("200-0", Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Lab", Local, string.Empty)));
                // Component names are matched without regard to case.
                Assert.Equal("100-0", Serials(LicenseViewModel.FetchAssignedLicenses("CLIENT", Local)));
                Assert.Equal("100-1", Serials(LicenseViewModel.FetchNonAssignedLicenses("Client", Local)));
                // The bare serial "100" matches its levels 100-0 and 100-1, which are then split
                // by whether they are installed.
                Assert.Equal("100-0", Serials(LicenseViewModel.FetchAssignedLicenseForSerialNumber("100", Local)));
                Assert.Equal("100-1", Serials(LicenseViewModel.FetchNonAssignedLicenseForSerialNumber("100", Local)));
                Assert.Equal(5, LicenseViewModel.FetchAllLicenses().Count);
                Assert.Equal("100-0", Serials(LicenseViewModel.FetchLicenseForMachine(Host1, Local)));
                // 300-0 is already installed and 400-0 is bound to HOST2, so HOST1's server has
                // nothing to install.
                Assert.False(LicenseViewModel.VerifyServerLicensePresentToInstall(Host1Server));
                Assert.False(LicenseViewModel.IsServerLicensesAvailableInInventoryForSelectedMachine(Host1Server));

                // By service version: only the group's licenses of that server version, the bound ones unassigned, the ANY ones always.
                Assert.Equal("400-0", Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Lab", Server, "v11.1")));
                Assert.Equal("300-0", Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Default Group", Server, "v11.1")));
                // No license carries server version v12, so the result is empty.
                Assert.Equal(string.Empty, Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Lab", Server, "v12")));

                // An unassigned server license without features is one present to install.
                ManageDataModel.WriteLicenses(ManageDataModel.ReadLicenses().Concat(new[] { new LicenseNode { SerialNumber = "500-0", ComponentName = "500-0_ANY_v11.1", LicenseType = Server, GroupName = "Lab", LicenseFilePathInInventory = "500-0.lic" } }));
                Assert.True(LicenseViewModel.VerifyServerLicensePresentToInstall(Host1Server));
            }
        }

        [Fact]
        public void InventoryQueriesWithMultipleInstallation()
        {
            using (new TestData())
            {
                // 100-0 is installed on both HOST1 and HOST2.
                Store("True", "HOST1", "HOST2");

                // The stored configuration value is read back as the string "True".
                Assert.Equal("True", new MachineDataModel().FetchLicenseConfigurationType());
                // With multiple installation, the installed 100-0 still counts as available for
                // the group.
                Assert.Equal("100-0,100-1", Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Default Group", Local, string.Empty)));
                // For the Group type, the server license 300-0 joins the local ones.
                Assert.Equal("100-0,100-1,300-0", Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Default Group", MachineOrLicenseType.Group, string.Empty)));
                Assert.Equal("300-0", Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses("Default Group", Server, "v11.1")));

                // A license installed on two machines is listed for each of them.
                Assert.Equal("100-0", Serials(LicenseViewModel.FetchLicenseForMachine(Host1, Local)));
            }
        }

        [Fact]
        public void StoreLookups()
        {
            using (new TestData())
            {
                Store("False", "HOST1");

                // Every upgrade level of a serial, the exact one first; servers by their bare name and by version.
                Assert.Equal("100-1,100-0", Serials(LicenseViewModel.FetchLicense(Local, "100-1")));
                // Serial 100 has only local licenses, so a server lookup finds none.
                Assert.Equal(string.Empty, Serials(LicenseViewModel.FetchLicense(Server, "100")));
                // The host name is matched without regard to case. The Simsci type with a version
                // finds the server node whose service version matches.
                Assert.Equal("LMSVC", ServerLicenseOptionsViewModel.FetchMachineObject("host1", MachineOrLicenseType.Simsci, "v11.1").ServiceName);
                Assert.Null(ServerLicenseOptionsViewModel.FetchMachineObject("HOST1", MachineOrLicenseType.Simsci, "v12"));
                // For a local lookup the version is passed as null and the plain HOST2 node is
                // returned.
                Assert.Equal("HOST2", ServerLicenseOptionsViewModel.FetchMachineObject("host2", Local, null).MachineName);
                // An empty name returns a machine object with no name rather than null.
                Assert.Null(ServerLicenseOptionsViewModel.FetchMachineObject(string.Empty, MachineOrLicenseType.Simsci, "v11.1").MachineName);
                using (LicenseDataModel data = new LicenseDataModel())
                {
                    // Unlike LicenseViewModel.FetchLicense at 733, the model's lookup by bare
                    // serial returns null.
                    Assert.Null(data.FetchLicense(Local, "100"));
                    Assert.Equal("200-0", data.FetchLicenseByLicensePath("200-0.LIC").SerialNumber);
                    // A server license is found by the bare host name as well as by "HOST1(LMSVC)"
                    // at 744.
                    Assert.Equal("300-0", Serials(data.FetchLicenseByMachineName("host1", Server)));
                    Assert.Equal("300-0", Serials(data.FetchLicenseByMachineName("HOST1(LMSVC)", Server)));
                    Assert.Equal("LMSVC", new MachineDataModel().FetchMachineByMachineName("HOST1(LMSVC)", Server).ServiceName);
                    // The MachineName type finds the local license installed on HOST1.
                    Assert.Equal("100-0", Serials(data.FetchLicenseByMachineName("HOST1", MachineOrLicenseType.MachineName)));
                }
            }
        }

        [Fact]
        public void FolderInstallFindsTheSameLicenseFile()
        {
            using (TestData data = new TestData())
            {
                Store("False", "HOST1");
                string folder = Path.Combine(data.Root, "Licenses");
                Directory.CreateDirectory(folder);
                // An empty file is enough: the folder install looks only for a file named after
                // the license's inventory file.
                File.WriteAllText(Path.Combine(folder, "200-0.lic"), string.Empty);
                Machine host1 = new Machine { MachineName = "HOST1", NodeType = Local, LicenseFilePath = folder };
                // The result is 1 when the folder already holds that file (200-0.lic) and 0 when
                // it doesn't (100-1.lic).
                Assert.Equal(1, LicenseViewModel.FetchFolderBasedInstallProceedResult(host1, ManageDataModel.PurchaseLicenses.Single(a => a.SerialNumber == "200-0")));
                Assert.Equal(0, LicenseViewModel.FetchFolderBasedInstallProceedResult(host1, ManageDataModel.PurchaseLicenses.Single(a => a.SerialNumber == "100-1")));
            }
        }

        [Fact]
        public void LicenseGroups()
        {
            using (new TestData())
            {
                Store("False", "HOST1");
                List<string> messages = new List<string>();

                // Add "Tools" under "Lab", then "Bench" under "Tools".
                LicenseViewModel view = GroupView(LicenseGroupVisibleType.Editable, "Lab", messages);
                // The surrounding spaces are dropped, because the tree at 781 shows "Tools".
                view.LicenseGroupName = " Tools ";
                view.AddLicenseGroupCommand.Execute(null);
                view = GroupView(LicenseGroupVisibleType.Editable, "Tools", messages);
                view.LicenseGroupName = "Bench";
                view.AddLicenseGroupCommand.Execute(null);
                Assert.Equal("Tools,Bench", Tree("Lab"));
                // A successful add clears the name box for the next entry.
                Assert.Equal(string.Empty, view.LicenseGroupName);
                Assert.False(view.FetchGroupWiseGroups("Bench", "Lab"));

                // Move every level of serial 100 into "Tools", rename "Tools" to "Kit".
                Assert.Equal(string.Empty, LicenseViewModel.UpdateGroupNameInComponent(new[] { "100-1" }, Local, "Tools"));
                // The rename keeps Bench under the renamed group.
                GroupView(LicenseGroupVisibleType.Purchase, null, messages).RenameLicenseGroup("Tools", "Kit");
                Assert.Equal("Kit,Bench", Tree("Lab"));
                Assert.Equal("100-0,100-1", Serials(ManageDataModel.PurchaseLicenses.Where(a => a.GroupName == "Kit")));

                // Re-parent "Kit" to the top level; delete it: "Bench" moves up, the licenses go to "Default Group".
                Assert.Equal(string.Empty, LicenseViewModel.UpdateParentGroupName("Kit", string.Empty));
                Assert.Equal(string.Empty, Tree("Lab"));
                // Deleting Kit moves its child Bench to the top level and its licenses to Default
                // Group.
                GroupView(LicenseGroupVisibleType.Editable, "Kit", messages).DeleteLicenseGroupCommand.Execute(null);
                Assert.Equal("Default Group,Lab,Bench", string.Join(",", ManageDataModel.LicenseGroups.Select(a => a.GroupName)));
                Assert.Equal(string.Empty, ManageDataModel.LicenseGroups.Single(a => a.GroupName == "Bench").ParentGroupName);
                Assert.Equal("Default Group", ManageDataModel.PurchaseLicenses.Single(a => a.SerialNumber == "100-1").GroupName);
                // The four successes here are two adds, one rename and one delete.
                Assert.Equal(new[] { string.Empty, string.Empty, string.Empty, string.Empty }, messages);
            }
        }

        [Fact]
        public void LicenseGroupsRefused()
        {
            using (new TestData())
            {
                Store("False", "HOST1");
                List<string> messages = new List<string>();
                LicenseViewModel view = GroupView(LicenseGroupVisibleType.Editable, "Lab", messages);
                // The name differs from Default Group only in case and is refused as a duplicate.
                view.LicenseGroupName = "default GROUP";
                view.AddLicenseGroupCommand.Execute(null);
                view.LicenseGroupName = "Bench";
                view.AddLicenseGroupCommand.Execute(null);
                // The view reports an empty result for this delete, yet Default Group is still
                // listed at 831.
                GroupView(LicenseGroupVisibleType.Editable, "Default Group", messages).DeleteLicenseGroupCommand.Execute(null);
                Assert.Equal(new[] { "AddLicenseGroup failed. Group already exists.", string.Empty, string.Empty }, messages);

                using (LicenseModel model = new LicenseModel())
                {
                    Assert.Equal("RenameLicenseGroup failed. Default Group cannot be renamed.", model.RenameLicenseGroup("Default Group", "Main"));
                    // A rename onto an existing name is refused even when the case differs
                    // ("LAB").
                    Assert.Equal("RenameLicenseGroup failed. Group already exists.", model.RenameLicenseGroup("Bench", "LAB"));
                    Assert.Equal("DeleteLicenseGroup failed. Default Group cannot be deleted.", model.DeleteLicenseGroup("default group"));
                    Assert.Equal("AddLicenseGroup failed. Parent group does not exist.", model.AddLicenseGroup("Tools", "Nowhere"));
                }

                // No group goes under itself or its child; a license goes only into a group that exists.
                Assert.Equal("UpdateParentGroupName failed. A group cannot be moved under itself or its child group.", LicenseViewModel.UpdateParentGroupName("Lab", "Bench"));
                Assert.Equal("UpdateParentGroupName failed. A group cannot be moved under itself or its child group.", LicenseViewModel.UpdateParentGroupName("Lab", "Lab"));
                Assert.Equal("UpdateGroupNameInComponent failed. Group does not exist.", LicenseViewModel.UpdateGroupNameInComponent(new[] { "200-0" }, Local, "Nowhere"));
                // A serial with no matching license gives the empty-inputs message rather than a
                // not-found one.
                Assert.Equal("UpdateGroupNameInComponent failed. Inputs are empty.", LicenseViewModel.UpdateGroupNameInComponent(new[] { "999" }, Local, "Lab"));
                Assert.Equal("Bench", Tree("Lab"));
                Assert.Equal("Default Group,Lab,Bench", string.Join(",", ManageDataModel.LicenseGroups.Select(a => a.GroupName)));
            }
        }

        [Fact]
        public void LicenseComment()
        {
            using (new TestData())
            {
                Store("False", "HOST1");
                List<string> messages = new List<string>();
                LicenseViewModel view = GroupView(LicenseGroupVisibleType.None, null, messages);

                // The comment is found by component, serial and type together. With the component
                // "Client" at 846, serial 200-0 isn't found.
                Assert.Equal(string.Empty, view.UpdateLicenseComment("Runtime", "200-0", Local, "Spare seat"));
                Assert.Equal("Spare seat", ManageDataModel.PurchaseLicenses.Single(a => a.SerialNumber == "200-0").LicenseComment);
                Assert.Equal("UpdateLicenseComment failed. License does not exist.", view.UpdateLicenseComment("Client", "200-0", Local, "x"));

                // A character XML can't hold leaves the stored comment as it was.
                Assert.Equal("UpdateLicenseComment failed. The comment holds a character that can't be stored.", view.UpdateLicenseComment("Runtime", "200-0", Local, "bad\u0001"));
                // ReadLicenses reads the data file, which confirms the refused update wrote
                // nothing.
                Assert.Equal("Spare seat", ManageDataModel.ReadLicenses().Single(a => a.SerialNumber == "200-0").LicenseComment);
                // Each of the three calls raises one operation result.
                Assert.Equal(3, messages.Count);
            }
        }

        [Fact]
        public void ColumnLayout()
        {
            ConfigurationModeViewModel configuration = TestData.WithoutConstructor<ConfigurationModeViewModel>();
            // The private configuration model is set by reflection because the constructor wasn't
            // run.
            typeof(ConfigurationModeViewModel).GetField("configurationModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(configuration, new ConfigurationModel());
            configuration.IsolatedStorageForGridColum(new[]
            {
                new GridColumn { Name = "Serial #", GridName = "Component Grid", ViewName = "PurchaseView", Visibility = false, OrderIndex = 0 },
                new GridColumn { Name = "Comment", GridName = "Component Grid", ViewName = "PurchaseView", Visibility = true, OrderIndex = 1 }
            });
            // This entry belongs to UsageView, so it doesn't affect the PurchaseView visibility
            // read below.
            configuration.IsolatedStorageForGridColum(new[] { new GridColumn { Name = "Comment", GridName = "Component Grid", ViewName = "UsageView", Visibility = false } });

            LicenseViewModel view = TestData.WithoutConstructor<LicenseViewModel>();
            view.PrimaryColumnList = new ObservableCollection<GridColumn>();
            // Visibility follows the stored PurchaseView entries. Part # has no entry, so it stays
            // visible.
            view.FillComponentColumnVisibilityStatus();
            Assert.False(view.SerialNumberVisibility);
            Assert.True(view.CommentVisibility);
            Assert.True(view.PartVisibility);

            // A visibility change is stored as well as applied to the property.
            view.UpdateComponentVisibility("Part #", false);
            Assert.False(view.PartVisibility);
            Assert.Equal(3, new ConfigurationModel().IsolatedStorageGridColumnRead().Count(a => a.GridName == "Component Grid"));
        }

        [Fact]
        public void WizardMachineLicenses()
        {
            using (new TestData())
            {
                Store("False", "HOST1");
                // HOST1's licenses include the server license installed on HOST1(LMSVC) along with
                // the local 100-0.
                Assert.Equal("100-0,300-0", Serials(WizardModeViewModel.FetchAssignedLicenses("HOST1")));
                // No license is installed on HOST2, so the result is empty.
                Assert.Empty(WizardModeViewModel.FetchAssignedLicenses("HOST2"));
            }
        }
    }
}
