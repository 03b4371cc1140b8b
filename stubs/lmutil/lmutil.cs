// Stand-in for FlexNet's lmutil, the command-line utility of the license server ("ElleLix License
// Server", FlexNet-style), which can't be had here. It answers from the license files it is pointed
// at with -c (a .lic file, or a folder of them, in the README's form) and never serves a license:
//   lmutil lmstat -a -c <path>   lists every feature with its issued count and none in use;
//   lmutil lmdiag -n -c <path>   tries each feature and refuses every checkout.
// A path that holds no license file is reported as an error, with exit code 1.
namespace LmutilStandIn
{
    #region Using directives.
    using System;
    using System.IO;
    using System.Linq;
    #endregion

    /// <summary>
    /// The lmstat and lmdiag commands of lmutil, answered from license files.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Runs one command.
        /// </summary>
        /// <param name="args">The command, then its options.</param>
        /// <returns>0, or 1 when the license files can't be read or the command is unknown.</returns>
        private static int Main(string[] args)
        {
            Console.WriteLine("lmutil - stand-in for FlexNet lmutil: no license server is running here.");
            int option = Array.IndexOf(args, "-c");
            string path = option >= 0 && option + 1 < args.Length ? args[option + 1] : string.Empty;
            string[] files = Directory.Exists(path) ? Directory.GetFiles(path, "*.lic") : File.Exists(path) ? new[] { path } : new string[0];
            if (files.Length == 0)
            {
                Console.WriteLine("Error getting status: Cannot find license file. (-1,359:2 \"No such file or directory\")");
                return 1;
            }

            // INCREMENT name vendor version expiry count ...
            var features = files.SelectMany(File.ReadAllLines)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(words => words.Length > 5 && (words[0] == "INCREMENT" || words[0] == "FEATURE")).ToList();
            string command = args.Length > 0 ? args[0] : string.Empty;
            if (command == "lmstat")
            {
                Console.WriteLine("License file(s): " + string.Join(" ", files));
                Console.WriteLine("Feature usage info:");
                foreach (var feature in features.GroupBy(words => words[1]))
                {
                    int count, issued = feature.Sum(words => int.TryParse(words[5], out count) ? count : 0);
                    Console.WriteLine();
                    Console.WriteLine("Users of {0}:  (Total of {1} license{2} issued;  Total of 0 licenses in use)", feature.Key, issued, issued == 1 ? string.Empty : "s");
                }

                return 0;
            }

            if (command == "lmdiag")
            {
                foreach (string[] words in features)
                {
                    Console.WriteLine();
                    Console.WriteLine("\"{0}\" v{1}, vendor: {2}, expiry: {3}", words[1], words[3], words[2], words[4]);
                    Console.WriteLine("This license cannot be checked out because:");
                    Console.WriteLine("The license server is a stand-in and refuses every checkout.");
                }

                return 0;
            }

            Console.WriteLine("Unknown command: " + command);
            return 1;
        }
    }
}
