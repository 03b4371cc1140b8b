/*
 * Exercises the column layout held by ViewModelBase. FillGridColumnData adds a column or moves an
 * existing one, and a column is told apart by caption, grid and view. UpdateColumnList changes the
 * visibility of a column, VerifyLastItem reports when a single visible column is left, and
 * GetAttributeValue reads a named property of an attribute through reflection. The helpers build a
 * purchase view of several columns and read its captions back in order index order.
 */
namespace LicenseManager.Tests
{
    using System.ComponentModel;
    using System.Linq;
    using LicenseManagerViewModel;
    using Xunit;

    public class GridColumnLayoutTests
    {
        private const string Grid = "Component Grid";
        private const string View = "PurchaseView";

        /// <summary>
        /// Column i gets order index i in the purchase view, and one more column goes into
        /// UsageView, so a layout of four names holds five columns.
        /// </summary>
        private static ViewModelBase LayoutOf(params string[] names)
        {
            ViewModelBase layout = new ViewModelBase();
            for (int index = 0; index < names.Length; index++)
            {
                layout.FillGridColumnData(names[index], true, index, Grid, View);
            }

            // The same caption in another view is a column of its own.
            layout.FillGridColumnData(names[0], true, 0, Grid, "UsageView");
            return layout;
        }

        private static string Order(ViewModelBase layout)
        {
            // Filters to the purchase view so that the UsageView column, which shares the caption
            // of the first column, stays out of the order string.
            return string.Join(",", layout.PrimaryColumnList.Where(a => a.ViewName == View).OrderBy(a => a.OrderIndex).Select(a => a.Name));
        }

        [Fact]
        public void ColumnsMoveLeftAndRight()
        {
            ViewModelBase layout = LayoutOf("A", "B", "C", "D");
            Assert.Equal(5, layout.PrimaryColumnList.Count);

            // D moves from index 3 to 1, so B and C each shift one place right: A,B,C,D becomes
            // A,D,B,C.
            layout.FillGridColumnData("D", true, 1, Grid, View);
            Assert.Equal("A,D,B,C", Order(layout));

            // A moves from index 0 to 1 and swaps places with D: A,D,B,C becomes D,A,B,C.
            layout.FillGridColumnData("A", true, 1, Grid, View);
            Assert.Equal("D,A,B,C", Order(layout));

            // A move right past several columns shifts them left, as the grid shows them.
            layout.FillGridColumnData("D", true, 3, Grid, View);
            Assert.Equal("A,B,C,D", Order(layout));
            // After the three moves the order indexes are still dense, from 0 to 3, with no gaps
            // or repeats.
            Assert.Equal("0,1,2,3", string.Join(",", layout.PrimaryColumnList.Where(a => a.ViewName == View).OrderBy(a => a.OrderIndex).Select(a => a.OrderIndex)));
            Assert.Equal(5, layout.PrimaryColumnList.Count);
            // Moves in the purchase view leave the UsageView column at its own index 0.
            Assert.Equal(0, layout.PrimaryColumnList.Single(a => a.ViewName == "UsageView").OrderIndex);
        }

        [Fact]
        public void HidingStopsAtTheLastVisibleColumn()
        {
            ViewModelBase layout = LayoutOf("A", "B", "C");

            layout.UpdateColumnList("B", Grid, View, false);
            Assert.False(layout.PrimaryColumnList.Single(a => a.Name == "B").Visibility);
            // A and C are still visible, so VerifyLastItem is false; once C is hidden too, only A
            // is left and it turns true.
            Assert.False(layout.VerifyLastItem(Grid, View));

            layout.UpdateColumnList("C", Grid, View, false);
            Assert.True(layout.VerifyLastItem(Grid, View));

            // An unknown header changes nothing.
            layout.UpdateColumnList("Z", Grid, View, false);
            Assert.True(layout.PrimaryColumnList.Single(a => a.Name == "A" && a.ViewName == View).Visibility);
        }

        [Fact]
        public void AttributeValueIsThatOfTheAskedPropertyAlone()
        {
            ViewModelBase layout = new ViewModelBase();
            // The expected caption comes from the DisplayName attribute on the
            // MachineNameVisibility property of IComponentUsageViewColumns.
            Assert.Equal("Machine Name", layout.GetAttributeValue(typeof(IComponentUsageViewColumns), "MachineNameVisibility", typeof(DisplayNameAttribute), "DisplayName"));

            // A property without the attribute, or an attribute property that is not set, gives nothing.
            Assert.Equal(string.Empty, layout.GetAttributeValue(typeof(Captions), "Plain", typeof(DisplayNameAttribute), "DisplayName"));
            Assert.Equal(string.Empty, layout.GetAttributeValue(typeof(Captions), "Unnamed", typeof(DisplayNameAttribute), "DisplayName"));
        }

        private class Captions
        {
            public bool Plain { get; set; }

            /// <summary>
            /// A null display name leaves DisplayName unset, and GetAttributeValue is expected to
            /// return the empty string for it rather than null.
            /// </summary>
            [DisplayName(null)]
            public bool Unnamed { get; set; }
        }
    }
}
