/*
 * Builds a small store of groups, machines and licenses under a data root of the test's own, then
 * checks how the purchase, machine, usage and assign-to trees caption their nodes. It also checks
 * that each caption, fed back through the LicenseManagerUtility parsers and the LicenseViewModel
 * or LicenseTreeModel queries, finds the expected licenses. BuildStore writes everything through
 * ManageDataModel, whose collections and files the tests read back, so every test that uses it
 * first opens a TestData. Node walks a tree by exact caption, and Serials reduces license lists to
 * serial numbers for comparison.
 */
namespace LicenseManager.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using LicenseManagerEntity;
    using LicenseManagerModel;
    using LicenseManagerViewModel;
    using Xunit;

    public class TreeTests
    {
        /// <summary>
        /// Groups Plant > Line1; HOST1 and the remote server LICSRV(ElleLixLM) 11.1; 100-1 Client on
        /// HOST1 (Plant), 200-1 Client (Line1), 300-1 ANY server license on LICSRV, 400-1 expired,
        /// 500-1 server license v12.0.
        /// </summary>
        private static List<LicenseNode> BuildStore(TestData data)
        {
            // Line1 names Plant as its parent, so the trees nest it under Plant and the tests
            // reach it as Plant, then Line1.
            ManageDataModel.WriteGroups(new[] { new LicenseGroup { GroupName = "Default Group" }, new LicenseGroup { GroupName = "Plant" }, new LicenseGroup { GroupName = "Line1", ParentGroupName = "Plant" } });
            // HOST1's license path is the data root itself; LICSRV is a remote server machine
            // whose service name and version 11.1 are compared with the server licenses' versions
            // in the candidate checks below.
            ManageDataModel.WriteMachines(new[]
            {
                new Machine { MachineName = "HOST1", LicenseFilePath = data.Root },
                new Machine { MachineName = "LICSRV", NodeType = MachineOrLicenseType.Server, ServiceName = "ElleLixLM", ServiceVersion = "11.1", RemoteMachine = true }
            });
            // Parse keeps the blocks in order, so licenses[0] to licenses[4] are 100-1, 200-1,
            // 300-1, 400-1 and 500-1, and the indexes used below rely on that. 400-1 expires on
            // 1-jan-2001, so it is expired and its serial node is red.
            List<LicenseNode> licenses = LicenseFile.Parse(TestData.LicenseBlock("100-1", "Client") + TestData.LicenseBlock("200-1", "Client")
                + TestData.LicenseBlock("300-1", "300-1_ANY_v11.1", "Server", extraHeaders: "# ServerVersion: v11.1\n")
                + TestData.LicenseBlock("400-1", "Runtime", expiry: "1-jan-2001")
                + TestData.LicenseBlock("500-1", "500-1_HOSTX_v12.0", "Server", extraHeaders: "# ServerVersion: v12.0\n"));
            // Each license gets an inventory path under Inventory/Unassigned named by its serial;
            // the serial-level check compares this path with the node's Description.
            licenses.ForEach(a => a.LicenseFilePathInInventory = Path.Combine(data.Root, "Inventory", "Unassigned", a.SerialNumber + ".lic"));
            // 100-1 goes to Plant and onto HOST1, and 200-1 to Line1 on no machine. 300-1 is
            // installed on the server under its key: the machine name with the service in
            // parentheses. Licenses with no group set appear under Default Group in the trees.
            licenses[0].GroupName = "Plant";
            licenses[0].MachinesList = new List<string> { "HOST1" };
            licenses[1].GroupName = "Line1";
            licenses[2].MachinesList = new List<string> { "LICSRV(ElleLixLM)" };
            ManageDataModel.WriteLicenses(licenses);
            // The tests index the list read back from PurchaseLicenses after the write, in the
            // order it holds the licenses.
            return ManageDataModel.PurchaseLicenses.ToList();
        }

        /// <summary>
        /// Single throws unless exactly one child has the caption, so a missing or repeated caption
        /// fails the test at that step.
        /// </summary>
        private static TreeViewItem Node(TreeViewItem parent, string caption)
        {
            return parent.SubNodes.Single(a => a.ItemValue == caption);
        }

        private static string[] Serials(IEnumerable<LicenseNode> licenses)
        {
            return licenses.Select(a => a.SerialNumber).ToArray();
        }

        [Fact]
        public void PurchaseTreeCaptionsLeadEachGridLevelToItsLicenses()
        {
            using (TestData data = new TestData())
            {
                List<LicenseNode> licenses = BuildStore(data);
                // The purchase tree has one root; the next assertion pins its first child as the
                // unassigned licenses and its second as the assigned ones.
                TreeViewItem root = new LicenseTreeModel().FetchPurchaseTreeViewData(LicenseGroupVisibleType.Purchase).Single();
                Assert.Equal(new[] { TreeViewItemNodeType.NonAssignedAll, TreeViewItemNodeType.AssignedAll }, root.SubNodes.Select(a => a.ItemLevelType).ToArray());
                TreeViewItem unassigned = root.SubNodes[0], assigned = root.SubNodes[1];

                // Unassigned group level (AllType), and serial level matched by serial, type and inventory path.
                TreeViewItem line1 = Node(Node(unassigned, "Plant"), "Line1");
                // At group level, the Line1 caption passed as a group name with AllType and an
                // empty string yields only 200-1.
                Assert.Equal(new[] { "200-1" }, Serials(LicenseViewModel.FetchAllNonAssignedGroupLicenses(line1.ItemValue, MachineOrLicenseType.AllType, string.Empty)));
                // Component and serial captions carry a number in parentheses, such as 'Client
                // (1)' and '200-1 (0)'. FetchTheSerialNumberValue turns the caption back into
                // 200-1, and the node's ItemType and Description hold the license type and
                // inventory path used to match it.
                TreeViewItem serial = Node(Node(line1, "Client (1)"), "200-1 (0)");
                Assert.Equal(new[] { "200-1" }, Serials(LicenseViewModel.FetchAllLicenses().Where(a => a.SerialNumber == LicenseManagerUtility.FetchTheSerialNumberValue(serial.ItemValue) && a.LicenseType == serial.ItemType && a.LicenseFilePathInInventory == serial.Description)));
                // The expired 400-1 has no group, so it sits under Default Group, and its serial
                // node is red.
                Assert.Equal("Red", Node(Node(Node(unassigned, "Default Group"), "Runtime (1)"), "400-1 (0)").ItemColor);

                // Assigned component and serial levels.
                Assert.Equal(new[] { "100-1" }, Serials(LicenseViewModel.FetchAssignedLicenses(LicenseManagerUtility.FetchTheComponentName(Node(Node(assigned, "Plant"), "Client (1)").ItemValue), MachineOrLicenseType.Local)));
                // A server license's caption puts '(Server)' after the component, so the name
                // taken from it still holds that marker; it is removed and trimmed before
                // comparing with ComponentName.
                TreeViewItem component = Node(Node(assigned, "Default Group"), "300-1_ANY_v11.1 (Server) (1)");
                string componentName = LicenseManagerUtility.FetchTheComponentName(component.ItemValue).Replace("(Server)", string.Empty).TrimEnd();
                Assert.Equal(new[] { "300-1" }, Serials(LicenseViewModel.FetchAssignedLicenseForSerialNumber(LicenseManagerUtility.FetchTheSerialNumberValue(component.SubNodes.Single().ItemValue), component.ItemType).Where(a => a.ComponentName == componentName)));

                // Specific-license level: the machine caption leads to the server and its licenses.
                TreeViewItem machine = Node(component.SubNodes.Single(), "LICSRV (1) (ElleLixLM)");
                LicenseViewModel.SelectedLicense = licenses[2];
                // UpdateSelectedLicenseRelatedMachine is private and static, so it is called by
                // reflection. Given the machine caption while SelectedLicense is 300-1, it sets
                // ManageMachineFromPurchase, which the next two assertions read.
                typeof(LicenseViewModel).GetMethod("UpdateSelectedLicenseRelatedMachine", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { machine.ItemValue });
                Assert.Equal("LICSRV", LicenseViewModel.ManageMachineFromPurchase.MachineName);
                Assert.Equal(new[] { "300-1" }, Serials(LicenseViewModel.FetchLicenseForMachine(LicenseViewModel.ManageMachineFromPurchase, machine.ItemType)));
            }
        }

        [Fact]
        public void MachineCandidatesFollowTypeVersionAndMultipleInstallation()
        {
            using (TestData data = new TestData())
            {
                BuildStore(data);
                Machine host = ManageDataModel.MachinesCollection[0], server = ManageDataModel.MachinesCollection[1];
                // With the default configuration, the host's candidates are 200-1 and the expired
                // 400-1, but not 100-1, which is already on HOST1.
                Assert.Equal(new[] { "200-1", "400-1" }, Serials(LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType(host.NodeType, host)));
                // v12.0 does not suit an 11.1 server; an ANY license stays a candidate where it is installed.
                Assert.Equal(new[] { "300-1" }, Serials(LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType(server.NodeType, server)));
                // The host gets an empty string, and the server gets 'No licenses' even though
                // 300-1 remains its candidate above.
                Assert.Equal(string.Empty, LicenseViewModel.FetchValidLicensesToInstall(host));
                Assert.Equal("No licenses", LicenseViewModel.FetchValidLicensesToInstall(server));

                // The unassigned tree of the host leaves the expired license out.
                TreeViewItem component = new LicenseTreeModel().FetchNonAssignedTreeViewData(LicenseGroupVisibleType.None, host).Single().SubNodes.Single();
                Assert.Equal("Client (1)", component.ItemValue);
                Assert.Equal(new[] { "200-1" }, Serials(LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType(host.NodeType, host).Where(a => a.ComponentName == LicenseManagerUtility.FetchTheComponentName(component.ItemValue) && !a.IsExpired)));

                // With LicenseConfigurationType set to "True", the host's candidates also include
                // 100-1, which is already installed on it.
                ManageDataModel.LicenseConfigurationType = "True";
                Assert.Equal(new[] { "100-1", "200-1", "400-1" }, Serials(LicenseTreeModel.FetchLicenseNodesBasedOnSelectedNodeType(host.NodeType, host)));
            }
        }

        [Fact]
        public void MachineUsageAndAssignTreesCaptionMachinesAsTheViewsReadThem()
        {
            using (TestData data = new TestData())
            {
                List<LicenseNode> licenses = BuildStore(data);
                // The machine tree has Servers first and Clients second; a client node holds its
                // installed licenses, and the server node holds serial-level nodes.
                TreeViewItem machines = new MachineTreeModel().FetchMachineTreeViewData().Single();
                Assert.Equal(new[] { "Servers", "Clients" }, machines.SubNodes.Select(a => a.ItemValue));
                Assert.Equal("100-1", LicenseManagerUtility.FetchTheSerialNumberValue(Node(machines.SubNodes[1], "HOST1").SubNodes.Single().ItemValue));
                TreeViewItem server = Node(machines.SubNodes[0], "LICSRV(ElleLixLM)");
                Assert.Equal(TreeViewItemNodeType.SerialNumber, server.SubNodes.Single().ItemLevelType);
                // The server node carries a status image path, here the stopped image.
                Assert.Equal("..\\Images\\License-server-stopped.png", server.ServerStatus);

                // The usage tree also lists servers first. Its machine captions add a number and,
                // for servers, the service. Server usage goes down to serial nodes, while client
                // usage stops at component nodes.
                TreeViewItem usage = new UsageTreeModel().FetchUsageTreeViewData().Single();
                Assert.Equal(TreeViewItemNodeType.SerialNumber, Node(Node(Node(usage.SubNodes[0], "LICSRV (1) (ElleLixLM)"), "300-1_ANY_v11.1 (1)"), "300-1 (1)").ItemLevelType);
                Assert.Equal(TreeViewItemNodeType.Component, Node(Node(usage.SubNodes[1], "HOST1 (1)"), "Client (1)").ItemLevelType);

                MachineTreeModel model = new MachineTreeModel();
                // 500-1 is a v12.0 server license, so the assign-to tree offers no server for it;
                // 200-1, a Client license, is offered HOST1 under the second node.
                Assert.Empty(model.FetchAssignToNodeMachineTreeViewData(licenses[4]).Single().SubNodes[0].SubNodes);
                Assert.Equal("HOST1", model.FetchAssignToNodeMachineTreeViewData(licenses[1]).Single().SubNodes[1].SubNodes.Single().ItemValue);
            }
        }

        [Fact]
        public void LegendListsEachIconOnceWithItsPath()
        {
            // No TestData is opened, since the legend reads no store; fourteen distinct icon file
            // names are expected, and Site comes first with its relative image path.
            IList<LegendViewModel> legend = new LegendViewModel().LoadLegend();
            Assert.Equal(14, legend.Select(a => a.FileName).Distinct().Count());
            Assert.Equal("..\\Images\\Site.png", legend[0].Path);
            Assert.Equal("Site", legend[0].Description);
        }
    }
}
