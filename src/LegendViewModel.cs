/// <summary>
/// Defines the namespace of the current assembly
/// </summary>
namespace LicenseManagerViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.ComponentModel;
    using System.Resources;
    using System.ServiceProcess;
    using System.IO;


    using LicenseManagerEntity;
    using LicenseManagerModel;
    /// <summary>
    /// Supplies the legend for the tree icons. Each instance either loads the legend or is one
    /// legend row with Path, Description and FileName set.
    /// </summary>
    public class LegendViewModel
    {
        /// <summary>
        /// Pairs of image file name and description, kept in the order the legend rows appear.
        /// </summary>
        private List<KeyValuePair<string, string>> legendItemList = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets Path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Method to load the legend tool tips
        /// </summary>
        /// <returns>IList</returns>
        public IList<LegendViewModel> LoadLegend()
        {
            this.BuildLegendItems();
            List<LegendViewModel> legendSource = new List<LegendViewModel>();
            bool itemExist = false;
            LegendViewModel currentItem;
            foreach (KeyValuePair<string, string> legendItem in legendItemList)
            {
                // Runs before the row is built so that a repeated file name is merged into the row
                // already listed rather than added twice.
                DuplicateLegendItem(legendSource, ref itemExist, legendItem);
                // For "Site.png" this gives the relative path "..\Images\Site.png".
                currentItem = new LegendViewModel { Path = ".." + "\\Images\\" + legendItem.Key };
                currentItem.Description = legendItem.Value;
                currentItem.FileName = legendItem.Key;
                // The first occurrence of a file name keeps its position; later ones only add text
                // to its description.
                if (!itemExist)
                {
                    legendSource.Add(currentItem);
                }
            }

            return legendSource;
        }

        /// <summary>
        /// Method to compare the yellow colored image legend list which having same tool tip.
        /// 
        /// Ex : Geography root 
        ///          -Site
        ///             -System
        ///                -Machine
        ///             -Machine
        ///          -System
        ///             -Machine
        ///     So in the above hierarchy these listed are corresponding to yellow colored images. 
        ///     So the legend list required to remove duplicate entries.
        /// </summary>
        /// <param name="images">Existing image legend list</param>
        /// <param name="itemExist">Flag to know whether same item available in the list</param>
        /// <param name="legendItem">legend item</param>
        private static void DuplicateLegendItem(List<LegendViewModel> images, 
                            ref bool itemExist, KeyValuePair<string, string> legendItem)
        {
            // With an empty list the loop does not run and itemExist keeps its incoming value, so
            // the caller must start it at false.
            foreach (LegendViewModel eachItem in images)
            {
                // Match is by exact, case-sensitive file name.
                if (eachItem.FileName.Equals(legendItem.Key))
                {
                    // Each merged description goes on its own line, so one icon's tooltip lists
                    // every meaning it has.
                    eachItem.Description += Environment.NewLine + legendItem.Value;
                    itemExist = true;
                    break;
                }
                else
                {
                    // Reset on every non-matching row so a true left from an earlier item does not
                    // carry over.
                    itemExist = false;
                }
            }
        }

        /// <summary>
        /// Method to build the legend items 
        /// </summary>
        private void BuildLegendItems()
        {
            // The order here is the legend's display order. The list is built anew on each call.
            legendItemList.Clear();
            legendItemList.Add(new KeyValuePair<string, string>("Site.png", "Site"));
            legendItemList.Add(new KeyValuePair<string, string>("System.png", "System"));
            legendItemList.Add(new KeyValuePair<string, string>("Physical-Machine-licenses-installed-online.png",
                                    "Physical machine licenses installed on it and online"));
            legendItemList.Add(new KeyValuePair<string, string>("Physical-Machine-no-licenses-installed-online.png",
                                    "Physical machine no licenses installed on it and online"));
            legendItemList.Add(new KeyValuePair<string, string>("Physical-Machine-licenses-installed-offline.png",
                                    "Physical machine licenses installed on it and offline"));
            legendItemList.Add(new KeyValuePair<string, string>("Physical-Machine-no-licenses-installed-offline.png",
                                    "Physical machine no licenses installed on it and offline"));
            legendItemList.Add(new KeyValuePair<string, string>("Virtual-Machine-licenses-installed.png",
                                    "Virtual machine licenses installed on it and online"));
            legendItemList.Add(new KeyValuePair<string, string>("Virtual-Machine-no-licenses-installed.png",
                                    "Virtual machine no licenses installed on it and online"));
            legendItemList.Add(new KeyValuePair<string, string>("Virtual-Machine-licenses-installed-offline.png",
                                    "Virtual machine licenses installed on it and offline"));
            legendItemList.Add(new KeyValuePair<string, string>("Virtual-Machine-no-licenses-installed-offline.png",
                                    "Virtual machine no licenses installed on it and offline"));
            legendItemList.Add(new KeyValuePair<string, string>("Remote-Machine-licenses-installed.png",
                                    "Machine which is not available in the network but License(s) are installed in it."));
            legendItemList.Add(new KeyValuePair<string, string>("Remote-Machine-no-licenses-installed.png",
                                    "Machine which is not available in the network and License(s) are also not installed in it."));
            legendItemList.Add(new KeyValuePair<string, string>("License-server-launched.png",
                                    "License Server Started"));
            legendItemList.Add(new KeyValuePair<string, string>("License-server-stopped.png",
                                    "License Server stopped"));
        }
    }
}
