/*
 * Parses a two- or three-argument command line and builds an MSIPackage from the second argument.
 * It then either prints package and installed-product details or runs install, uninstall or repair
 * through one helper, which gets both overloads of the chosen method and picks one by argument
 * count. An MSIException raised by a command is written to standard error and its error code
 * becomes the exit code; a bad command line gives usage text and 1.
 */
using System;
using torneTec.MSI;

namespace torneTec.MSI.Examples
{
    /// <summary>
    /// Shows a Windows Installer package and its installed product, or installs, uninstalls or repairs it.
    /// </summary>
    public static class Program
    {
        #region Public Methods

        /// <summary>
        /// Runs <c>info &lt;package.msi&gt;</c> or <c>install|uninstall|repair &lt;package.msi&gt; [logfile]</c>.
        /// </summary>
        /// <returns>0, the MSIException's error code, or 1 for a wrong command line.</returns>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3)
            {
                return Usage();
            }

            // The package is built before the command name is checked, and outside the try, so an
            // MSIException thrown while constructing it is not turned into an exit code here.
            MSIPackage package = new MSIPackage(args[1]);
            try
            {
                switch (args[0])
                {
                    case "info":
                        PrintInfo(package);
                        break;
                    case "install":
                        // Method group conversion binds the parameterless overload to the Action
                        // and the string overload to the Action<string>.
                        Run(args, package, package.Install, package.Install);
                        break;
                    case "uninstall":
                        Run(args, package, package.Uninstall, package.Uninstall);
                        break;
                    case "repair":
                        Run(args, package, package.Repair, package.Repair);
                        break;
                    default:
                        return Usage();
                }
            }
            catch (MSIException e)
            {
                Console.Error.WriteLine(e.Message);
                return (int)e.ErrorCode;
            }
            return 0;
        }

        #endregion

        #region Helpers

        private static void PrintInfo(MSIPackage package)
        {
            MSIProductInfo info = package.ProductInfo;

            Console.WriteLine("Package:   {0} {1} by {2}", package.ProductCode, package.ProductVersion, package.Manufacturer);
            Console.WriteLine("Installed: {0} {1} by {2}, on {3}", info.InstalledProductName, info.VersionString, info.Publisher, info.InstallDate);
            Console.WriteLine("Package compared with the installed version: {0}", package.CompareToInstalledVersion());
        }

        private static void Run(string[] args, MSIPackage package, Action action, Action<string> actionWithLog)
        {
            // Without a third argument, this combined path is only printed and never passed on;
            // for example, "MsiTool repair a.msi" calls package.Repair() and then reports
            // LogFilePath plus torneTecInstaller.log.
            string logFileName = args.Length == 3 ? args[2] : System.IO.Path.Combine(package.LogFilePath, "torneTecInstaller.log");

            if (args.Length == 3)
            {
                actionWithLog(logFileName);
            }
            else
            {
                action();
            }
            Console.WriteLine("{0} of {1} done; log: {2}", args[0], package.Path, logFileName);
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: MsiTool info <package.msi>");
            Console.Error.WriteLine("       MsiTool install|uninstall|repair <package.msi> [logfile]");
            return 1;
        }

        #endregion
    }
}
