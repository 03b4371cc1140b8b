/*
 * Checks how LicenseViewModel.FetchLicenseText builds text from feature descriptions. Each
 * non-empty description is trimmed and ends with a newline, an empty one is skipped, and a null
 * license or one without features gives an empty string.
 */
namespace LicenseManager.Tests
{
    using System.Collections.Generic;
    using LicenseManagerEntity;
    using LicenseManagerViewModel;
    using Xunit;

    public class LicenseTextTests
    {
        [Fact]
        public void FeatureTextListsEachDescribedFeatureOnItsOwnLine()
        {
            LicenseNode license = new LicenseNode
            {
                FeaturesList = new List<Feature>
                {
                    new Feature { Description = "INCREMENT Runtime ELLELIX 11.1 permanent 5" },
                    new Feature { Description = string.Empty },
                    new Feature { Description = "  INCREMENT Client ELLELIX 11.1 31-dec-2030 2 \\\nVENDOR_STRING=\"PN\"" }
                }
            };

            // In the third description the leading spaces are trimmed, and the line after the
            // backslash continuation gains a tab and two spaces.
            Assert.Equal(
                "INCREMENT Runtime ELLELIX 11.1 permanent 5\nINCREMENT Client ELLELIX 11.1 31-dec-2030 2 \\\n\t  VENDOR_STRING=\"PN\"\n",
                LicenseViewModel.FetchLicenseText(license));
            Assert.Equal(string.Empty, LicenseViewModel.FetchLicenseText(new LicenseNode()));
            Assert.Equal(string.Empty, LicenseViewModel.FetchLicenseText(null));
        }
    }
}
